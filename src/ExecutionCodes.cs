// ExecutionCodes: the message codes the hawala audit reports (Audit.OpeningBalHavala.cs) put in gcErrormessage through GetStringValue().
namespace Auditreports
{
    /// <summary>
    /// The numbers are set explicitly, so adding or reordering members leaves each code's value
    /// unchanged.
    /// </summary>
    public enum ExecutionCodes
    {
        NoActiveConnection = 1,
        Incompatible64Bit = 205
    }

    public static class ExecutionCodesExtensions
    {
        public static string GetStringValue(this ExecutionCodes tnCode)
        {
            switch (tnCode)
            {
                case ExecutionCodes.NoActiveConnection: return "No active Connection...";
                case ExecutionCodes.Incompatible64Bit: return "Audit Report Designed for 64Bit Operating System Environment. Please change build property to '64Bit Environment";
                // A value with no case, such as (ExecutionCodes)7, falls to Enum.ToString, which
                // gives "7" because no member has that number.
                default: return tnCode.ToString();
            }
        }
    }
}
