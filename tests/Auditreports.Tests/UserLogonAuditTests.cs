// Tests of AuditUserLogon and AuditUserModification (src/Audit.cs).
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Auditreports.Tests
{
    /// <summary>
    /// A new instance per test seeds users, logons and parameter changes, and Dispose removes them.
    /// </summary>
    public class UserLogonAuditTests : IDisposable
    {
        private static readonly DateTime From = new DateTime(2026, 3, 1), To = new DateTime(2026, 3, 31);

        public UserLogonAuditTests()
        {
            Dispose();
            // Each of the three tables holds one row at the start of the range or inside it, one
            // late on the last day, and one after the range. The tests expect the late rows kept
            // and the later ones dropped, so the upper bound covers the whole last day.
            Db.Exec("INSERT INTO gssusers VALUES (1, 10, 'RAVI', 'RAVI', 'Ravi', 'K', 'Rao', 'Ravi Rao'), (1, 11, 'LDBO', 'LDBO', 'Back', NULL, 'Office', 'LD Back Office')",
                "INSERT INTO gssuserlog VALUES (1, 10, 'RAVI', TIMESTAMP '2026-03-05 00:00:00', '10.0.0.5', 'PC-RAVI'), " +
                "(1, 11, 'LDBO', TIMESTAMP '2026-03-31 23:30:00', '10.0.0.6', 'PC-LD'), (1, 10, 'RAVI', TIMESTAMP '2026-04-01 00:00:00', '10.0.0.5', 'PC-RAVI')",
                "INSERT INTO gssappl_params VALUES (1, 10, 'CACCOUNT', 'CFAX', 'A001', '022-1', '022-9', 'UPDATE', TIMESTAMP '2026-03-05 10:00:00'), " +
                "(1, 11, 'SUPERUSER', 'CUSERNAME', '2', 'MEERA', 'MEERA K', 'UPDATE', TIMESTAMP '2026-03-31 23:59:00'), " +
                "(1, 10, 'CACCOUNT', 'CFAX', 'A002', NULL, '022-3', 'INSERT', TIMESTAMP '2026-04-02 09:00:00')");
        }

        public void Dispose()
        {
            Db.Exec("DELETE FROM gssusers", "DELETE FROM gssuserlog", "DELETE FROM gssappl_params");
        }

        [Fact]
        public void UserLogonListsLogonsOfTheRangeWithTheirUser()
        {
            var loLdcommon = Db.Common();
            // An empty operator string lists the logons of every operator.
            DataTable loTable = new Audit().AuditUserLogon(From, To, "", loLdcommon);

            Assert.Equal("Rows returned: 2", loLdcommon.gcErrormessage);
            // Rows come back oldest logon first, matched to gssusers for the display name.
            Assert.Equal(new[] { "Ravi Rao", "LD Back Office" }, loTable.Select().Select(r => (string)r["DISPLAYNAME"]));
            // LOGONTIMESTAMP is read back as a DateTime, not as a string.
            Assert.Equal(("PC-RAVI", new DateTime(2026, 3, 5)), ((string)loTable.Rows[0]["CLIENTCOMPUTERNAME"], (DateTime)loTable.Rows[0]["LOGONTIMESTAMP"]));
            Assert.Null(loLdcommon.gcConn);
        }

        /// <summary>
        /// The operator argument is a comma-separated list. The LDBO restriction removes LDBO
        /// wherever it sits in the list, and a name containing an apostrophe still matches.
        /// </summary>
        [Theory]
        [InlineData("RAVI", false, new[] { "RAVI" })]
        [InlineData("RAVI,LDBO", false, new[] { "RAVI", "LDBO" })]
        [InlineData("RAVI,LDBO", true, new[] { "RAVI" })]
        [InlineData("LDBO,RAVI", true, new[] { "RAVI" })]
        [InlineData("RAVI,O'NEIL", false, new[] { "RAVI", "O'NEIL" })]
        [InlineData("O'NEIL,LDBO", true, new[] { "O'NEIL" })]
        public void UserLogonOperatorListAndLdboRestriction(string tcOperator, bool tlRestrict, string[] taExpected)
        {
            // The doubled quote is SQL escaping; the stored name has a single apostrophe.
            Db.Exec("INSERT INTO gssusers VALUES (1, 12, 'O''NEIL', 'O''NEIL', 'Sean', NULL, 'Oneil', 'Sean Oneil')",
                "INSERT INTO gssuserlog VALUES (1, 12, 'O''NEIL', TIMESTAMP '2026-03-10 09:00:00', '10.0.0.7', 'PC-SEAN')");
            var loLdcommon = Db.Common();
            loLdcommon.glRestrictAuditlogofLDBO = tlRestrict;
            DataTable loTable = new Audit().AuditUserLogon(From, To, tcOperator, loLdcommon);

            Assert.Equal(taExpected, loTable.Select().Select(r => (string)r["USERNAME"]));
        }

        [Theory]
        [InlineData(false, new[] { "SUPERUSER", "CACCOUNT" })]
        [InlineData(true, new[] { "CACCOUNT" })]
        public void UserModificationListsChangesWithTheUser(bool tlRestrict, string[] taExpected)
        {
            var loLdcommon = Db.Common();
            loLdcommon.glRestrictAuditlogofLDBO = tlRestrict;
            // Only the two changes inside the range are candidates. The one made under the LDBO
            // user is expected to go when the restriction is set.
            DataTable loTable = new Audit().AuditUserModification(From, To, loLdcommon);

            // The count in the message follows the restriction: 2 rows without it, 1 with it.
            Assert.Equal("Rows returned: " + taExpected.Length, loLdcommon.gcErrormessage);
            Assert.Equal(taExpected, loTable.Select().Select(r => (string)r["TABLE_NAME"]));
            // TYPE joins the operation and the changing user's display name with ';'.
            Assert.Equal("UPDATE;Ravi Rao", loTable.Select("TABLE_NAME = 'CACCOUNT'")[0]["TYPE"]);
        }

        [Fact]
        public void ClosedConnectionReturnsNullWithMessage()
        {
            var loLdcommon = Db.Common();
            loLdcommon.gcConn.Close();
            // Both methods return null with the same message when the connection is closed. Each
            // check takes a fresh gcConn because the first one is closed.
            Assert.Null(new Audit().AuditUserLogon(From, To, "", loLdcommon));
            Assert.Equal("Invalid connection!", loLdcommon.gcErrormessage);

            loLdcommon = Db.Common();
            loLdcommon.gcConn.Close();
            Assert.Null(new Audit().AuditUserModification(From, To, loLdcommon));
            Assert.Equal("Invalid connection!", loLdcommon.gcErrormessage);
        }
    }
}
