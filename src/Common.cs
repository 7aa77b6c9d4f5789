// Common: the branch code that AuditBranchmismatch shows (brcd) for the rows of the rmhub (HB) half, as SQL text.
namespace Auditreports
{
    public static class Common
    {
        /// <summary>
        /// Holds its own quotes, so it goes into SQL text as a string literal unchanged.
        /// </summary>
        public static string gstrHBRAC = "'HBRAC'";
    }
}
