// Tests of BaseAuditsave, BaseAuditInsert (src/Audit.BaseAudit.cs) and ProcessTaskAsync (src/Audit.HrtBlock.cs): the writes to genaudit and gendashes.
using System;
using System.Data;
using System.Diagnostics;
using System.Threading;
using Oracle.ManagedDataAccess.Client;
using Xunit;

namespace Auditreports.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so the constructor and Dispose give every test
    /// the same three tables.
    /// </summary>
    public class BaseAuditTests : IDisposable
    {
        public BaseAuditTests()
        {
            // Clearing first removes rows left by a run that stopped before Dispose.
            Dispose();
            // geoareas maps P001 to E1/NRTH and P002 to E2/STH. The gendashes row U2 carries the
            // stale area OLD. genaudit already holds U2, so the tests see both an existing upload
            // and missing ones.
            Db.Exec("INSERT INTO geoareas VALUES ('E1', 'NRTH', 'P001'), ('E2', 'STH', 'P002')",
                "INSERT INTO gendashes (pcode, urloaduniq, gareaname, gdate, digital, label) VALUES ('P001', 'U1', 'NRTH', '2026-03-05 10:20:30', 'D1', 'L1'), ('P002', 'U2', 'OLD', '2026-03-06 11:00:00', 'D2', 'L2')",
                "INSERT INTO genaudit (urloaduniq, gareaname, pcode, audited) VALUES ('U2', 'OLD', 'P002', 0)");
        }

        public void Dispose()
        {
            Db.Exec("DELETE FROM genaudit", "DELETE FROM gendashes", "DELETE FROM geoareas");
        }

        // The caller's session: BaseAuditsave/BaseAuditInsert open their own connection from these.
        private static Ldcommon.ldclasslibrary Common()
        {
            var loLdcommon = Db.Common();
            loLdcommon.gcSqlsource = Db.DataSource;
            loLdcommon.gcUserid = Db.User;
            loLdcommon.gcPassword = Db.Password;
            return loLdcommon;
        }

        private static string Value(string tcSql)
        {
            // Each read opens its own connection, so it sees only what the methods committed on
            // their separate connections.
            using (OracleConnection loConn = Db.Open())
            using (var loCommand = new OracleCommand(tcSql, loConn)) return Convert.ToString(loCommand.ExecuteScalar());
        }

        [Fact]
        public void BaseAuditsaveUpdatesMatchedUploadAndInsertsNewOne()
        {
            var loTable = new DataTable();
            loTable.Columns.Add("pcode");
            loTable.Columns.Add("urloaduniq");
            loTable.Columns.Add("eareaname");
            loTable.Rows.Add("P002", "U2", "WEST");
            loTable.Rows.Add("P009", "U9", "EAST");
            var loLdcommon = Common();

            // U2 already exists in genaudit and takes WEST as its gareaname from eareaname; U9 is
            // new and is inserted with P009 and EAST.
            new Audit().BaseAuditsave(loLdcommon, loTable, "genaudit", "audited");

            Assert.Equal("Audit Log Saved for 2", loLdcommon.gcErrormessage);
            Assert.Equal("WEST", Value("SELECT gareaname FROM genaudit WHERE urloaduniq = 'U2'"));
            Assert.Equal("P009|EAST", Value("SELECT pcode || '|' || gareaname FROM genaudit WHERE urloaduniq = 'U9'"));
            // A count of 2 shows that U2 was updated in place, not inserted a second time.
            Assert.Equal("2", Value("SELECT count(*) FROM genaudit"));
        }

        [Fact]
        public void BaseAuditsaveRefusesInvalidTableName()
        {
            var loTable = new DataTable();
            loTable.Columns.Add("pcode");
            loTable.Columns.Add("urloaduniq");
            loTable.Columns.Add("eareaname");
            loTable.Rows.Add("P009", "U9", "EAST");
            var loLdcommon = Common();

            // A table name carrying a statement separator must be refused before any row is
            // written.
            new Audit().BaseAuditsave(loLdcommon, loTable, "genaudit;drop table genaudit", "audited");

            Assert.StartsWith("Error Message : Invalid table name.", loLdcommon.gcErrormessage);
            // Only the fixture's U2 row remains, so neither the insert nor the appended statement
            // ran.
            Assert.Equal("1", Value("SELECT count(*) FROM genaudit"));
        }

        /// <summary>
        /// Indicator 1 brings U1 into genaudit with areaid E1. Indicator 3 fills U2's areaid,
        /// areaname and gareaname from geoarea E2. Indicator 4 corrects gendashes so U2 changes
        /// from OLD to STH. Indicator 5 copies U1's dash date 2026-03-05 10:20:30 as gtime
        /// 05/03/2026 and as actualtime 05/03/2026 10:20:30, along with digital.
        /// </summary>
        [Theory]
        [InlineData(1, "SELECT areaid || '|' || gareaname FROM genaudit WHERE urloaduniq = 'U1'", "E1|NRTH")]
        [InlineData(3, "SELECT areaid || '|' || areaname || '|' || gareaname FROM genaudit WHERE urloaduniq = 'U2'", "E2|STH|STH")]
        [InlineData(4, "SELECT string_agg(urloaduniq || '=' || gareaname, ',' ORDER BY urloaduniq) FROM gendashes", "U1=NRTH,U2=STH")]
        [InlineData(5, "SELECT areaid || '|' || gtime || '|' || digital || '|' || actualtime FROM genaudit WHERE urloaduniq = 'U1'", "E1|05/03/2026|D1|05/03/2026 10:20:30")]
        public void BaseAuditInsertSyncsWithGeoareas(int tnIndicator, string tcCheck, string tcExpected)
        {
            var loLdcommon = Common();
            new Audit().BaseAuditInsert(loLdcommon, tnIndicator);

            // Unlike BaseAuditsave, this path reports no count after the text.
            Assert.Equal("Audit Log Saved for ", loLdcommon.gcErrormessage);
            Assert.Equal(tcExpected, Value(tcCheck));
        }

        [Fact]
        public void ProcessTaskAsyncWritesInTheBackground()
        {
            // The call returns before its background writes finish, so the rows are polled for
            // below.
            new Audit().ProcessTaskAsync(Common());

            // The four inserts run on their own tasks: wait (at most 20 s) for their rows.
            var loClock = Stopwatch.StartNew();
            string lcSeen = string.Empty;
            while (loClock.Elapsed < TimeSpan.FromSeconds(20))
            {
                // Joining three scalar subqueries into one string lets a single query check the
                // genaudit insert, the genaudit update and the gendashes update together.
                lcSeen = Value("SELECT (SELECT areaid FROM genaudit WHERE urloaduniq = 'U1') || '|' || (SELECT areaname FROM genaudit WHERE urloaduniq = 'U2')"
                    + " || '|' || (SELECT gareaname FROM gendashes WHERE urloaduniq = 'U2')");
                if (lcSeen == "E1|STH|STH") break;
                Thread.Sleep(100);
            }
            // If the wait ran out, this assert shows the last combined value seen.
            Assert.Equal("E1|STH|STH", lcSeen);
        }
    }
}
