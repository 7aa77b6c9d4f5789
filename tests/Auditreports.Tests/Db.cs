// Test helper: connections from the settings (AUDIT_DATA_SOURCE, AUDIT_USER, AUDIT_PASSWORD) and statements that put rows in the stand-in.
using System;
using Oracle.ManagedDataAccess.Client;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Auditreports.Tests
{
    internal static class Db
    {
        /// <summary>
        /// Each setting falls back to a local default when its environment variable is unset.
        /// </summary>
        public static string DataSource => Environment.GetEnvironmentVariable("AUDIT_DATA_SOURCE") ?? "localhost:5432/auditdb";
        public static string User => Environment.GetEnvironmentVariable("AUDIT_USER") ?? "audit";
        public static string Password => Environment.GetEnvironmentVariable("AUDIT_PASSWORD") ?? "audit";

        /// <summary>
        /// Every call opens a new connection, which the caller owns and must close.
        /// </summary>
        public static OracleConnection Open()
        {
            var loConn = new OracleConnection("Data Source=" + DataSource + ";User Id=" + User + ";Password=" + Password + ";");
            loConn.Open();
            return loConn;
        }

        // An ldclasslibrary as the back-office program hands it to a report: an open connection and the firm.
        public static Ldcommon.ldclasslibrary Common(string tcFirm = "1")
        {
            // Each ldclasslibrary gets its own connection, so a test that closes it affects no
            // other.
            return new Ldcommon.ldclasslibrary { gcConn = Open(), gcFirmnumber = tcFirm };
        }

        public static void Exec(params string[] taSql)
        {
            // Statements run in the given order on one connection. One that throws stops the rest,
            // and the ones before it stay executed.
            using (OracleConnection loConn = Open())
                foreach (string lcSql in taSql)
                    using (var loCommand = new OracleCommand(lcSql, loConn)) loCommand.ExecuteNonQuery();
        }
    }
}
