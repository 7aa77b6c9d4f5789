// CommonModule: the branch code that AuditBranchmismatch shows (brcd) for the rows of the rmdox (OB) half, as SQL text.
namespace Auditreports
{
    public static class CommonModule
    {
        /// <summary>
        /// Holds its own quotes, so it goes into SQL text as a string literal unchanged.
        /// </summary>
        public static string gstrOBRAC = "'OBRAC'";
    }
}
