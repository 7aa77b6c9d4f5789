// Stand-in for the maker's Ldcommon.ldclasslibrary: the session state a caller hands each report (connection, firm, branch filters, messages).
using System;
using System.IO;
using Oracle.ManagedDataAccess.Client;

namespace Ldcommon
{
    public class ldclasslibrary
    {
        public OracleConnection gcConn;
        public OracleDataAdapter moDataadapter;
        public string gcErrormessage = string.Empty;
        public string gcFirmnumber = string.Empty;
        public string gcBranchid;
        public string gcBranchcode = string.Empty;
        public string[] gaSubbranchho = new string[0];
        public string[] gaSubbranchcode = new string[0];
        public int gnSubho;
        public int gnFamilyfilter;
        public int gnSubFamilyfilter;
        public int gnDealerfilter;
        public int gnTeamleaderfilter;
        public int gnIntroducerfilter;
        public int gnRelationshipfilter;
        public int gnCurDealerfilter;
        public bool glRestrictAuditlogofLDBO;
        public string gsSqldateformat = "MM/dd/yyyy";
        public int gnFinancialyear;
        public string gcSqlsource = string.Empty;
        public string gcUserid = string.Empty;
        public int gnCloudcomputing;
        public string gcFinancialyear = string.Empty;
        public string gcPassword = string.Empty;
        public string gcLoginipaddress = string.Empty;
        public string gcString19 = string.Empty;
        public string gcString26 = string.Empty;

        public void WriteToErrorLog(string tcMethodname, string tcStacktrace, string tcMessage, string tcFirmnumber, string tcModule, string tcSqlstatement)
        {
            File.AppendAllText(Path.Combine(AppContext.BaseDirectory, "ErrorLog.txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " | " + tcFirmnumber + " | " + tcModule + " | " + tcMethodname
                + Environment.NewLine + tcMessage + Environment.NewLine + tcStacktrace + Environment.NewLine + tcSqlstatement + Environment.NewLine + Environment.NewLine);
        }
    }
}
