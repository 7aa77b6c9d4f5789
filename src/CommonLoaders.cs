// CommonLoaders.Messages: the message texts getAuditDemat puts in gcErrormessage.
namespace Auditreports
{
    public static class CommonLoaders
    {
        public static class Messages
        {
            public const string connClose = "Connection closed";
            public const string msgInvalidConfig = "The calling application must run as a 64-bit process";
            /// <summary>
            /// This and the next two texts end with ": ", and msgLineNoColon also starts with a
            /// space, so a count, name or line number can be appended directly.
            /// </summary>
            public const string recCount = "No of Rows Fetched: ";
            public const string msgMethodException = "Error: ";
            public const string msgMethodName = "Method name: ";
            public const string msgLineNoColon = " Line no: ";
        }
    }
}
