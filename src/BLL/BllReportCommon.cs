// BLL.BllReportCommon: names the reports share, here the account-details audit tables that getAuditDemat reads.
namespace BLL
{
    public static class BllReportCommon
    {
        public const string TableNameAuditAccountDetailslog = "AuditAccountDetailslog";
        public const string TableNameAuditAccountDetails = "AuditAccountDetails";
    }
}
