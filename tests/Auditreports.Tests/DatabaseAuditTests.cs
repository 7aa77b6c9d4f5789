// Tests of Auditdatabase (src/Audit.Database.cs).
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Auditreports.Tests
{
    /// <summary>
    /// The constructor seeds the rows before each test and Dispose removes them after it.
    /// </summary>
    public class DatabaseAuditTests : IDisposable
    {
        private static readonly DateTime From = new DateTime(2026, 3, 1), To = new DateTime(2026, 3, 31);

        public DatabaseAuditTests()
        {
            // Clearing first drops rows left behind by an interrupted run.
            Dispose();
            // MAIN.LOC is listed twice in userlocator. Of the visit rows, one MAIN.LOC row and one
            // OTHER.LOC row lie in the window; NOTLISTED.LOC is not a user locator, and the last
            // MAIN.LOC row lies after To. The methodblobaccessed row belongs to operator LDBO.
            Db.Exec("INSERT INTO userlocator VALUES ('MAIN.LOC'), ('MAIN.LOC'), ('OTHER.LOC')",
                "INSERT INTO ldaudit.visitmodulelocatoraccessed (adtimestamp, adfileno, adp1component, isaudit, operator, machine, locatorfilename) VALUES " +
                "(TIMESTAMP '2026-03-05 10:00:00', 7, 'ACCOUNTS', 1, 'RAVI', 'PC-RAVI', 'MAIN.LOC'), (DATE '2026-03-10', 8, 'ORDERS', 2, 'MEERA', 'PC-MEERA', 'OTHER.LOC'), " +
                "(DATE '2026-03-06', 9, 'ACCOUNTS', 3, 'RAVI', 'PC-RAVI', 'NOTLISTED.LOC'), (DATE '2026-04-02', 10, 'ACCOUNTS', 4, 'RAVI', 'PC-RAVI', 'MAIN.LOC')",
                "INSERT INTO ldaudit.methodblobaccessed (adtimestamp, adfileno, adp1component, isaudit, operator, locatorfilename) VALUES (DATE '2026-03-07', 11, 'BLOB', 0, 'LDBO', 'MAIN.LOC')");
        }

        public void Dispose()
        {
            Db.Exec("DELETE FROM userlocator", "DELETE FROM ldaudit.visitmodulelocatoraccessed", "DELETE FROM ldaudit.methodblobaccessed");
        }

        [Fact]
        public void DatabaseAuditListsAccessToUserLocatorsInRange()
        {
            var loLdcommon = Db.Common();
            // An empty operator applies no operator filter.
            DataTable loTable = new Audit().Auditdatabase(From, To, "", loLdcommon);

            // Two rows, even though MAIN.LOC is listed twice in userlocator, and the LDBO blob row
            // does not appear with restriction off.
            Assert.Equal("Audit rows generated: 2", loLdcommon.gcErrormessage);
            // Select() keeps the returned order, so MEERA is expected before RAVI.
            Assert.Equal(new[] { "MEERA|ORDERS|8", "RAVI|ACCOUNTS|7" }, loTable.Select().Select(r => r["OPERATOR"] + "|" + r["ADP1COMPONENT"] + "|" + r["ADFILENO"]));
            // On success the method sets gcConn to null.
            Assert.Null(loLdcommon.gcConn);
        }

        /// <summary>
        /// "RAV" and "rav" both match RAVI, so the match works on a prefix and ignores case. With
        /// restriction on, a null or empty operator brings in the LDBO blob row. "RAVI" alone gives
        /// RAVI, while "RAVI,LDBO" gives only LDBO.
        /// </summary>
        [Theory]
        [InlineData("RAV", false, new[] { "RAVI" })]
        [InlineData("rav", false, new[] { "RAVI" })]
        [InlineData(null, true, new[] { "MEERA", "LDBO", "RAVI" })]
        [InlineData("", true, new[] { "MEERA", "LDBO", "RAVI" })]
        [InlineData("RAVI", true, new[] { "RAVI" })]
        [InlineData("RAVI,LDBO", true, new[] { "LDBO" })]
        public void DatabaseAuditOperatorAndRestrictedMode(string tcOperator, bool tlRestrict, string[] taExpected)
        {
            var loLdcommon = Db.Common();
            loLdcommon.glRestrictAuditlogofLDBO = tlRestrict;
            DataTable loTable = new Audit().Auditdatabase(From, To, tcOperator, loLdcommon);

            Assert.Equal(taExpected, loTable.Select().Select(r => (string)r["OPERATOR"]));
        }

        [Fact]
        public void ClosedConnectionReturnsNullWithMessage()
        {
            var loLdcommon = Db.Common();
            loLdcommon.gcConn.Close();
            Assert.Null(new Audit().Auditdatabase(From, To, "", loLdcommon));
            // The message is the shared BLL.Constants.Dbconnecterror constant rather than text of
            // its own.
            Assert.Equal(BLL.Constants.Dbconnecterror, loLdcommon.gcErrormessage);
        }
    }
}
