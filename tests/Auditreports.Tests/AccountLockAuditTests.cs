// Tests of getAuditLockTable and getAuditMFNotional (src/Audit.LockTable.cs).
using System;
using System.Data;
using System.Globalization;
using Xunit;

namespace Auditreports.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test and calls Dispose after it, so every test starts
    /// from the same fixture rows.
    /// </summary>
    public class AccountLockAuditTests : IDisposable
    {
        private static readonly DateTime From = new DateTime(2026, 3, 1), To = new DateTime(2026, 3, 31);

        public AccountLockAuditTests()
        {
            // Clearing first lets a test start clean even when an earlier run stopped before
            // Dispose, so the inserts below meet no leftover rows.
            Dispose();
            // Rows 100 and 101 are firm 1 changes inside March. Row 102 is dated May and row 103
            // belongs to firm 2, and the branch test expects both to be left out. Row 100 is
            // locked (lckacc 1), has a padded contract number and a fax that differs from its
            // account's. tauditdetails gives A001 the tool AE2 and A002 the tool JV.
            Db.Exec("INSERT INTO superuser VALUES (1, 'RAVI'), (2, 'MEERA')",
                "INSERT INTO caccount (nfirm_id, naccntid, cacccode, caccname, defunct, cfax, nuniqrec) VALUES (1, 10, 'A001', 'Alpha', 'N', '022-1', 7), (1, 11, 'A002', 'Beta', 'N', '022-2', 8)",
                "INSERT INTO cmacnthist (nuniqrec, nfirm_id, naccntid, nbranch_id, nlastupd_userid, lckacc, defunct, dmodified, cidacctcode, ctractno, cfax_no) VALUES " +
                "(100, 1, 10, 5, 1, 1, 'N', TIMESTAMP '2026-03-05 10:30:00', 'A001', 'T1  ', '022-9'), (101, 1, 11, 6, 2, 0, 'N', DATE '2026-03-06', 'A002', 'T2', NULL), " +
                "(102, 1, 10, 5, 1, 0, 'N', DATE '2026-05-01', 'A001', 'T3', NULL), (103, 2, 10, 5, 1, 0, 'N', DATE '2026-03-07', 'A001', 'T4', NULL)",
                "INSERT INTO tauditdetails VALUES ('A001', 'AE2', '0'), ('A002', 'JV', '0')");
        }

        public void Dispose()
        {
            Db.Exec("DELETE FROM cmacnthist", "DELETE FROM caccount", "DELETE FROM superuser", "DELETE FROM tauditdetails");
        }

        [Fact]
        public void LockTableShowsLockAndAuditToolsPerAccount()
        {
            // The session object is kept so that its message and connection fields can be checked
            // after the call.
            var loLdcommon = Db.Common();
            DataTable loTable = new Audit().getAuditLockTable(From, To, "", loLdcommon);

            Assert.Equal("Query Status 2", loLdcommon.gcErrormessage);
            DataRow loAlpha = loTable.Select("CACCCODE = 'A001'")[0], loBeta = loTable.Select("CACCCODE = 'A002'")[0];
            // Alpha's AE2 entry yields LOCKTOOL Y and AUCTOOL N, lckacc 1 reads as Y, user id 1 is
            // resolved to its superuser name, and 'T1  ' comes back trimmed to T1.
            Assert.Equal(("Y", "N", "Y", "RAVI", "T1"), ((string)loAlpha["LOCKTOOL"], (string)loAlpha["AUCTOOL"], (string)loAlpha["LCKACC"], (string)loAlpha["USERNAME"], (string)loAlpha["CTRACTNO"]));
            // Beta's JV entry gives the opposite tool flags, and its lckacc 0 reads as N.
            Assert.Equal(("N", "Y", "N", "MEERA"), ((string)loBeta["LOCKTOOL"], (string)loBeta["AUCTOOL"], (string)loBeta["LCKACC"], (string)loBeta["USERNAME"]));
            // After a successful query the method is expected to leave gcConn null.
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void LockTableOperatorListSelects()
        {
            // The operator filter is a pipe-separated list of user names; a name with no superuser
            // row matches nothing, so only user 2's row 101 remains.
            DataTable loTable = new Audit().getAuditLockTable(From, To, "MEERA|NOBODY", Db.Common());
            // Comparing as object arrays also checks the boxed type, so NUNIQREC must come back as
            // decimal, not int.
            Assert.Equal(new object[] { 101m }, new object[] { loTable.Rows[0]["NUNIQREC"] });
            Assert.Single(loTable.Rows);
        }

        [Fact]
        public void MFNotionalSetsNewValuesBesideOld()
        {
            // Firm 1 and account A001 narrow the rows to 100 and 102, and 102 lies after the
            // range, which leaves one row.
            DataSet loSet = new Audit().getAuditMFNotional(Db.Common(), From, To, 1, "A001", 0);

            DataRow loRow = (DataRow)Assert.Single(loSet.Tables["Table"].Rows);
            // Each history value sits beside an OLD-prefixed value taken from caccount: history
            // fax 022-9 against the account's 022-1, and history uniq 100 against caccount's
            // nuniqrec 7.
            Assert.Equal((100m, "022-9", "022-1", 7m), ((decimal)loRow["NUNIQREC"], (string)loRow["CFAX_NO"], (string)loRow["OLDCFAX_NO"], (decimal)loRow["OLDNUNIQREC"]));
        }

        [Theory]
        [InlineData("en-US")]
        [InlineData("de-DE")]
        public void BothReportsTakeChangesOfTheEndDayInAnyCulture(string tcCulture)
        {
            // CurrentCulture is saved here and restored in finally, so later tests on this thread
            // keep their culture.
            CultureInfo loCulture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo(tcCulture);
            try
            {
                // The end date has a midnight time while row 100 is stamped 10:30 that day, so
                // getting row 100 proves the whole end day counts; running under en-US and de-DE
                // checks that the result does not depend on culture date formats.
                DataTable loTable = new Audit().getAuditLockTable(From, new DateTime(2026, 3, 5), "", Db.Common());
                Assert.Equal(100m, ((DataRow)Assert.Single(loTable.Rows))["NUNIQREC"]);
                // With an empty account code, both firm 1 accounts are candidates, yet row 101
                // (March 6) still falls after the end day.
                DataSet loSet = new Audit().getAuditMFNotional(Db.Common(), From, new DateTime(2026, 3, 5), 1, "", 1);
                Assert.Equal(100m, ((DataRow)Assert.Single(loSet.Tables[0].Rows))["NUNIQREC"]);
            }
            finally
            {
                CultureInfo.CurrentCulture = loCulture;
            }
        }

        /// <summary>
        /// Branch id "01" with sub-HO 0 keeps only branch 5, which is row 100. With sub-HO 1 both
        /// branches 5 and 6 from gaSubbranchho count. Branch id "0" returns both rows.
        /// </summary>
        [Theory]
        [InlineData("01", 0, new[] { 100 })]
        [InlineData("01", 1, new[] { 101, 100 })]
        [InlineData("0", 0, new[] { 101, 100 })]
        public void MFNotionalBranchFilters(string tcBranchid, int tnSubho, int[] taExpected)
        {
            var loLdcommon = Db.Common();
            loLdcommon.gcBranchid = tcBranchid;
            loLdcommon.gcBranchcode = "5";
            loLdcommon.gnSubho = tnSubho;
            loLdcommon.gaSubbranchho = new[] { "5", "6" };
            DataSet loSet = new Audit().getAuditMFNotional(loLdcommon, From, To, 1, "", 1);

            // Select() with no filter keeps the table's row order, so the expected arrays also fix
            // 101 before 100.
            Assert.Equal(taExpected, Array.ConvertAll(loSet.Tables[0].Select(), r => (int)(decimal)r["NUNIQREC"]));
        }

        [Fact]
        public void ClosedConnectionReturnsNullWithMessage()
        {
            var loLdcommon = Db.Common();
            // Closing the session's connection before the call drives the no-connection path.
            loLdcommon.gcConn.Close();
            // The method returns null instead of throwing, and reports through gcErrormessage.
            Assert.Null(new Audit().getAuditLockTable(From, To, "", loLdcommon));
            Assert.Equal("No active Connection...", loLdcommon.gcErrormessage);

            // A fresh session is needed because the previous one's connection is closed.
            loLdcommon = Db.Common();
            loLdcommon.gcConn.Close();
            Assert.Null(new Audit().getAuditMFNotional(loLdcommon, From, To, 1, "A001", 0));
            Assert.Equal("No active Connection...", loLdcommon.gcErrormessage);
        }
    }
}
