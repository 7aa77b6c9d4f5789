// The project's constants used by Auditdatabase (src/Audit.Database.cs): messages, audit table names and the date format.
namespace BLL
{
    public static class Constants
    {
        public const string Dbconnecterror = "Database connection is not open!";
        public const string Incompatibleprocess = "In order to run the audit the application must be set to run in 64BIT mode. Process will now abort!";
        public const string IsAdminUser = "LDBO";
        public const string SingleQuote = "'";
        public const string EmptyString = "";
        /// <summary>
        /// This and the next name carry their schema before the dot, so they resolve there whatever
        /// the session's default schema is.
        /// </summary>
        public const string m_VisitModuleLocatorAccessed = "LDAUDIT.VISITMODULELOCATORACCESSED";
        public const string m_MethodBlobAccessed = "LDAUDIT.METHODBLOBACCESSED";
        /// <summary>
        /// dd and yyyy give a two-digit day and a four-digit year, and MMM gives the abbreviated
        /// month name of the formatting culture (the current culture unless one is passed), so the
        /// text differs between cultures.
        /// </summary>
        public const string DateFormatString = "dd-MMM-yyyy";
        public const string AuditGeneratemsg = "Audit rows generated: ";
        /// <summary>
        /// Holds the same text as StackTraceLine, so either gives ":line ".
        /// </summary>
        public const string ReportGeneratemod = ":line ";
        public const string StackTraceLine = ":line ";
        public const string ErrorOccured = "Error: ";
        public const string Reportmodule = "Method: ";
        public const string AtLine = " Line: ";
        public const string NonSqlstatement = "AuditReport";
    }
}
