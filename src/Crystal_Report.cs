// Crystal_Report: the report names a caller passes as tcOperation to getAuditDemat.
namespace Auditreports
{
    public static class Crystal_Report
    {
        /// <summary>
        /// Same text as BLL.Constants.NonSqlstatement.
        /// </summary>
        public const string AuditReport = "AuditReport";
        public const string AuditReportOld = "AuditReportOld";
    }
}
