// Tests of Auditmenu (src/Audit.Menu.cs).
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Auditreports.Tests
{
    /// <summary>
    /// Each test refills the five audit tables from the constructor, and Dispose empties them
    /// after.
    /// </summary>
    public class MenuAuditTests : IDisposable
    {
        private static readonly DateTime From = new DateTime(2026, 3, 1), To = new DateTime(2026, 3, 31);

        public MenuAuditTests()
        {
            Dispose();
            // Audit 4 belongs to firm 2 and audit 5 is dated after To. Audit 6 exists only in the
            // log tables. Audit 3, though in range, appears only with the restricted flag.
            Db.Exec("INSERT INTO gne_ucaudituser VALUES (1, 1, 'RAVI', 'SaveAccount'), (2, 1, 'MEERA', 'DeleteOrder'), (3, 1, 'RAVI', 'SendEMail'), " +
                "(4, 2, 'RAVI', 'SaveAccount'), (5, 1, 'RAVI', 'SaveAccount'), (6, 1, 'MEERA', 'PurgeLog')",
                "INSERT INTO gne_ucauditaddoninfo (auditid, accountnumber, ordernumber) VALUES (1, 'A001', NULL), (2, 'A002', 'O-7'), (3, 'A001', NULL), (4, 'A001', NULL), (5, 'A001', NULL)",
                "INSERT INTO gne_ucaudittab (auditid, methodname, eventdatetime) VALUES (1, 'SaveAccount', TIMESTAMP '2026-03-05 10:00:00'), " +
                "(2, 'DeleteOrder', TIMESTAMP '2026-03-10 09:00:00'), (3, 'SendEMail', TIMESTAMP '2026-03-06 09:00:00'), " +
                "(4, 'SaveAccount', TIMESTAMP '2026-03-05 10:00:00'), (5, 'SaveAccount', TIMESTAMP '2026-04-05 10:00:00')",
                "INSERT INTO gne_logauditaddoninfo (auditid, accountnumber) VALUES (6, 'A002')",
                "INSERT INTO gne_logaudittab (auditid, methodname, eventdatetime) VALUES (6, 'PurgeLog', TIMESTAMP '2026-03-07 09:00:00')");
        }

        /// <summary>
        /// Clearing here and at the start of the constructor keeps rows added by single tests, such
        /// as audits 8, 9 and 10, from reaching other tests.
        /// </summary>
        public void Dispose()
        {
            Db.Exec("DELETE FROM gne_ucaudituser", "DELETE FROM gne_ucauditaddoninfo", "DELETE FROM gne_ucaudittab", "DELETE FROM gne_logauditaddoninfo", "DELETE FROM gne_logaudittab");
        }

        [Fact]
        public void MenuAuditListsMethodCallsOfTheFirmInRange()
        {
            var loLdcommon = Db.Common();
            // Criteria 1 with an empty operator keeps every user of firm 1.
            DataTable loTable = new Audit().Auditmenu(From, To, 1, "", loLdcommon);

            Assert.Equal("Number of rows found :2", loLdcommon.gcErrormessage);
            // ORDERNUMBER is empty where gne_ucauditaddoninfo holds NULL, and DeleteOrder's row
            // comes before SaveAccount's.
            Assert.Equal(new[] { "MEERA|A002|DeleteOrder|O-7", "RAVI|A001|SaveAccount|" },
                loTable.Select().Select(r => r["LOGONID"] + "|" + r["ACCOUNTNUMBER"] + "|" + r["METHODNAME"] + "|" + r["ORDERNUMBER"]));
            // gcConn is left null after a successful call.
            Assert.Null(loLdcommon.gcConn);
        }

        /// <summary>
        /// Criteria 1 matches a logon, and 2 matches the method name against a quoted pattern with
        /// %. Criteria 3 returns both users despite the logon given, and a null operator under
        /// criteria 1 also keeps both.
        /// </summary>
        [Theory]
        [InlineData(1, "RAVI", new[] { "SaveAccount" })]
        [InlineData(2, "'Delete%'", new[] { "DeleteOrder" })]
        [InlineData(3, "RAVI", new[] { "DeleteOrder", "SaveAccount" })]
        [InlineData(1, null, new[] { "DeleteOrder", "SaveAccount" })]
        public void MenuAuditSelectionCriteria(int tnSelectioncriteria, string tcOperator, string[] taExpected)
        {
            DataTable loTable = new Audit().Auditmenu(From, To, tnSelectioncriteria, tcOperator, Db.Common());
            Assert.Equal(taExpected, loTable.Select().Select(r => (string)r["METHODNAME"]));
        }

        [Fact]
        public void MenuAuditRestrictedAddsTheLogTablesSortedByTime()
        {
            var loLdcommon = Db.Common();
            loLdcommon.glRestrictAuditlogofLDBO = true;
            DataTable loTable = new Audit().Auditmenu(From, To, 1, "", loLdcommon);

            // The restricted flag adds audit 3 and the log tables' audit 6, and the whole list
            // comes ordered by event time.
            Assert.Equal(new[] { "SaveAccount", "SendEMail", "PurgeLog", "DeleteOrder" }, loTable.Select().Select(r => (string)r["METHODNAME"]));
        }

        // The start day counts from its first second, the end day to its last.
        [Fact]
        public void MenuAuditTakesTheWholeStartAndEndDays()
        {
            // One event is early on From's day and one is mid-afternoon on To's day, later than
            // To's own midnight value.
            Db.Exec("INSERT INTO gne_ucaudituser VALUES (9, 1, 'NINA', 'OpenDay'), (10, 1, 'NINA', 'CloseDay')", "INSERT INTO gne_ucauditaddoninfo (auditid) VALUES (9), (10)",
                "INSERT INTO gne_ucaudittab (auditid, methodname, eventdatetime) VALUES (9, 'OpenDay', TIMESTAMP '2026-03-01 08:00:00'), (10, 'CloseDay', TIMESTAMP '2026-03-31 15:00:00')");
            DataTable loTable = new Audit().Auditmenu(From, To, 1, "NINA", Db.Common());
            Assert.Equal(new[] { "CloseDay", "OpenDay" }, loTable.Select().Select(r => (string)r["METHODNAME"]));
        }

        // Restricted log with a user filter: the log tables' half keeps to that user too.
        [Fact]
        public void MenuAuditRestrictedKeepsTheUserFilterInTheLogTables()
        {
            // Audit 8 exists only in the log tables; audit 6 there belongs to another user and
            // must not appear.
            Db.Exec("INSERT INTO gne_ucaudituser VALUES (8, 1, 'XHGME', 'PurgeLog')", "INSERT INTO gne_logauditaddoninfo (auditid) VALUES (8)",
                "INSERT INTO gne_logaudittab (auditid, methodname, eventdatetime) VALUES (8, 'PurgeLog', TIMESTAMP '2026-03-09 09:00:00')");
            var loLdcommon = Db.Common();
            loLdcommon.glRestrictAuditlogofLDBO = true;
            DataTable loTable = new Audit().Auditmenu(From, To, 1, "XHGME", loLdcommon);
            Assert.Equal(new[] { "XHGME" }, loTable.Select().Select(r => (string)r["LOGONID"]));
        }

        [Fact]
        public void ClosedConnectionReturnsNullWithMessage()
        {
            var loLdcommon = Db.Common();
            loLdcommon.gcConn.Close();
            Assert.Null(new Audit().Auditmenu(From, To, 1, "", loLdcommon));
            // The expected text is validation message 1.
            Assert.Equal(Ldcommon.LDResMngValidation.GetLDValidationMessageText(1), loLdcommon.gcErrormessage);
        }
    }
}
