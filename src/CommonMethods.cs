// The message texts that getDailhit (Audit.Dailhit.cs) sets by number.
namespace Auditreports
{
    public static class CommonMethods
    {
        public static string Message(int tnMessageno)
        {
            switch (tnMessageno)
            {
                case 2: return "Connection is not open";
                case 206: return "Audit Report Designed for 64Bit Operating System Environment. Please change build property to '64Bit Environment'";
                case 323837: return "End date should not be earlier than start date";
                // Any number without its own case gives "Message " plus the number (5 gives
                // "Message 5"), so the result is never null.
                default: return "Message " + tnMessageno;
            }
        }
    }
}
