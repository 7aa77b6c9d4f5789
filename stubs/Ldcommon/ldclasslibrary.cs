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

        // The five steps AuditBranchmismatchsave runs once the mismatch tables are written: each records itself in TBMPROCESS
        // on the open connection (inside the caller's transaction); the last gives the run its process id.
        public void SaveProcessThStartbranchmision() { SaveProcessThstep("STARTBRANCHMISMATCH"); }
        public void SaveProcessThstatus() { SaveProcessThstep("STATUS"); }
        public void SaveProcessThSchStatusdesrcpt() { SaveProcessThstep("SCHSTATUSDESCRIPTION"); }
        public void SaveProcessThSchStatusWrkngenrlldgr() { SaveProcessThstep("SCHSTATUSWORKINGLEDGER"); }
        public void SaveProcessThCreateProcessID()
        {
            SaveProcessThstep("CREATEPROCESSID");
            SaveProcessThexecute("UPDATE TBMPROCESS SET NPROCESSID = (SELECT NVL(MAX(NPROCESSID), 0) + 1 FROM TBMPROCESS) WHERE NPROCESSID IS NULL");
        }

        private void SaveProcessThstep(string tcStep)
        {
            SaveProcessThexecute("INSERT INTO TBMPROCESS (CFIRMNUMBER, NFINANCIALYEAR, CSTEP, DSTEP) VALUES ('" + gcFirmnumber + "', " + gnFinancialyear + ", '" + tcStep + "', SYSDATE)");
        }

        private void SaveProcessThexecute(string tcSql)
        {
            try
            {
                using (OracleCommand loCommand = gcConn.CreateCommand())
                {
                    loCommand.CommandText = tcSql;
                    loCommand.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                gcErrormessage = ex.Message;
            }
        }

        public void WriteToErrorLog(string tcMethodname, string tcStacktrace, string tcMessage, string tcFirmnumber, string tcModule, string tcSqlstatement)
        {
            File.AppendAllText(Path.Combine(AppContext.BaseDirectory, "ErrorLog.txt"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " | " + tcFirmnumber + " | " + tcModule + " | " + tcMethodname
                + Environment.NewLine + tcMessage + Environment.NewLine + tcStacktrace + Environment.NewLine + tcSqlstatement + Environment.NewLine + Environment.NewLine);
        }
    }
}
