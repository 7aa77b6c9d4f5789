// The project's resource file (Properties.Resources): the message texts the reports use.
namespace Auditreports.Properties
{
    /// <summary>
    /// Every field is a const string, so each caller gets the text compiled into it, and the text
    /// is the same for every culture rather than looked up at run time.
    /// </summary>
    internal static class Resources
    {
        internal const string ERRCONNNOTOPEN = "Database connection is not open.";
        internal const string ERROR_64_32_BIT_MISMATCH = "64-bit/32-bit mismatch: the report must run in a 64-bit process.";
        internal const string SUCESSFUL = "Successful. Rows returned : ";
        internal const string ERROR = "Error : ";
        internal const string METHODNAME = "Method Name : ";
        internal const string LINENUMBER = " Line Number : ";
    }
}
