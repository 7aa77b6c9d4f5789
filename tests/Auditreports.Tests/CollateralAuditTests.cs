// Tests of getAuditCollateralDtls (src/Audit.CollateralDtls.cs).
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Auditreports.Tests
{
    /// <summary>
    /// Each test gets fresh rows from the constructor, and Dispose removes them afterwards.
    /// </summary>
    public class CollateralAuditTests : IDisposable
    {
        private static readonly DateTime From = new DateTime(2026, 3, 1), To = new DateTime(2026, 3, 31);

        public CollateralAuditTests()
        {
            // Clearing first drops rows left behind by an interrupted run.
            Dispose();
            // F1 to F4 are all firm 1 and opened inside the window. ldacctco gives F1 and F2
            // collateral type 1 and F3 type 2, and gives F4 none, so F4 never qualifies. F2 alone
            // has a filled last column, and only F2 is under operator OP2 and branch B2. The
            // sa_log rows give AC100 a DOC_SENT_DATE entry and an ACCOUNTNUMBER entry, each dated
            // in the window.
            Db.Exec("INSERT INTO ldacct VALUES ('1', 'F1', 'AC100', 'P1', 'OP1', NULL, 'OPEN', 'Kumar', 'B1', DATE '2026-03-05', NULL), " +
                "('1', 'F2', 'AC200', 'P2', 'OP2', 'L2', 'OPEN', 'System 3 conversion 7', 'B2', DATE '2026-03-10', DATE '2026-03-20'), " +
                "('1', 'F3', 'AC300', 'P3', 'OP1', NULL, 'OPEN', 'Other type', 'B1', DATE '2026-03-11', NULL), ('1', 'F4', 'AC400', 'P4', 'OP1', NULL, 'OPEN', 'No collateral', 'B1', DATE '2026-03-12', NULL)",
                "INSERT INTO ldacctco VALUES ('F1', 1), ('F2', 1), ('F3', 2)",
                "INSERT INTO ldacctdoc VALUES ('F1', DATE '2026-04-01')",
                "INSERT INTO lddomain VALUES ('F1', 'dom', 'sub')",
                "INSERT INTO pt_pays VALUES ('1', 'AC100', '1', 1, '00', 500), ('1', 'AC100', '0', 2, '00', 100), ('1', 'AC100', '1', 2, '99', 900)",
                "INSERT INTO sa_log VALUES ('LD_ACCT_DOC1', 'DOC_SENT_DATE', '06-Mar-2026', 'AC100', 'LD_ACCT', 'N', DATE '2026-03-06'), " +
                "('LD_ACCT', 'ACCOUNTNUMBER', 'AC100', 'AC100', 'LD_ACCT', 'Y', DATE '2026-03-04')");
        }

        public void Dispose()
        {
            // Every table the constructor fills is emptied here.
            Db.Exec("DELETE FROM ldacct", "DELETE FROM ldacctco", "DELETE FROM ldacctdoc", "DELETE FROM lddomain", "DELETE FROM pt_pays", "DELETE FROM sa_log");
        }

        [Fact]
        public void CollateralAccountsOfTheTypeWithDomainPledgeAndEntry()
        {
            var loLdcommon = Db.Common();
            // The last argument selects collateral type 1, so only F1 (AC100) and F2 (AC200) can
            // qualify.
            DataSet loSet = new Audit().getAuditCollateralDtls(loLdcommon, From, To, 1, "", 1, 1);

            // The count shows F3 (type 2) and F4 (no ldacctco row) are excluded.
            Assert.Equal("Records Found : 2", loLdcommon.gcErrormessage);
            DataTable loTable = loSet.Tables["AuditCollateral"];
            // Reading by position relies on the method returning AC100 before AC200.
            DataRow loFirst = loTable.Rows[0], loSecond = loTable.Rows[1];
            // DOMAIN joins lddomain's two parts as "-dom.sub.". FIRST_NOTE_DATE is the opening
            // date as dd-MMM-yyyy text, and DATA_ENTRY_USER holds the date of the ACCOUNTNUMBER
            // sa_log entry in the same format.
            Assert.Equal(("AC100", "-dom.sub.", "Pledged", 1, "05-Mar-2026", "04-Mar-2026"), ((string)loFirst["ACCOUNTNUMBER"], (string)loFirst["DOMAIN"],
                (string)loFirst["PLEDGESTATUS"], Convert.ToInt32(loFirst["DECISION"]), (string)loFirst["FIRST_NOTE_DATE"], (string)loFirst["DATA_ENTRY_USER"]));
            // INITIAL_DOC_DATE is the day of the DOC_SENT_DATE log entry, not the ldacctdoc date,
            // which lies after To.
            Assert.Equal(new DateTime(2026, 3, 6), (DateTime)loFirst["INITIAL_DOC_DATE"]);
            // F1's last column is NULL, so LAST_ACT_DATE falls back to its opening date.
            Assert.Equal(new DateTime(2026, 3, 5), (DateTime)loFirst["LAST_ACT_DATE"]);
            // AC200 has no sa_log entry, and the expected DATA_ENTRY_USER is "Import".
            Assert.Equal(("AC200", "Active", 2, "Import"), ((string)loSecond["ACCOUNTNUMBER"], (string)loSecond["PLEDGESTATUS"], Convert.ToInt32(loSecond["DECISION"]), (string)loSecond["DATA_ENTRY_USER"]));
            // F2's last column is filled, so LAST_ACT_DATE takes that value over the opening date.
            Assert.Equal(new DateTime(2026, 3, 20), (DateTime)loSecond["LAST_ACT_DATE"]);
        }

        // Of two logged document dates the later day is taken, not the later text.
        [Fact]
        public void InitialDocumentDateIsTheLatestDay()
        {
            // As text, the new entry's "28-..." sorts after the existing "06-...", so taking the
            // larger string would pick the wrong, earlier day.
            Db.Exec("INSERT INTO sa_log VALUES ('LD_ACCT_DOC1', 'DOC_SENT_DATE', '28-Feb-2026', 'AC100', 'LD_ACCT', 'N', DATE '2026-02-28')");
            // Selector 1 with "AC1" is expected to match AC100 only.
            DataSet loSet = new Audit().getAuditCollateralDtls(Db.Common(), From, To, 1, "AC1", 0, 1);
            Assert.Equal(new DateTime(2026, 3, 6), (DateTime)loSet.Tables[0].Rows[0]["INITIAL_DOC_DATE"]);
        }

        /// <summary>
        /// Selector 1 filters by account code, and selector 2 by operator code ("OP2" is only on
        /// F2). Each case also narrows by collateral type, so AC300 can show only when type 2 is
        /// asked for.
        /// </summary>
        [Theory]
        [InlineData(1, "AC3", 2, new[] { "AC300" })]
        [InlineData(2, "OP2", 1, new[] { "AC200" })]
        public void AccountOrOperatorAndCollateralTypeFilter(int tnAcctorOperator, string tcAccountcode, int tnCollType, string[] taExpected)
        {
            DataSet loSet = new Audit().getAuditCollateralDtls(Db.Common(), From, To, tnAcctorOperator, tcAccountcode, 0, tnCollType);
            Assert.Equal(taExpected, loSet.Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["ACCOUNTNUMBER"]));
        }

        /// <summary>
        /// With gnSubho 0 the branch code B2 alone applies, giving AC200. With 1 the sub-branch
        /// list B1, B2 applies, and AC300 and AC400 stay out because of collateral type.
        /// </summary>
        [Theory]
        [InlineData(0, new[] { "AC200" })]
        [InlineData(1, new[] { "AC100", "AC200" })]
        public void BranchFilter(int tnSubho, string[] taExpected)
        {
            var loLdcommon = Db.Common();
            loLdcommon.gcBranchid = "*01";
            loLdcommon.gcBranchcode = "B2";
            loLdcommon.gnSubho = tnSubho;
            loLdcommon.gaSubbranchho = new[] { "B1", "B2" };
            DataSet loSet = new Audit().getAuditCollateralDtls(loLdcommon, From, To, 1, "", 1, 1);
            Assert.Equal(taExpected, loSet.Tables[0].Rows.Cast<DataRow>().Select(r => (string)r["ACCOUNTNUMBER"]));
        }

        [Fact]
        public void ClosedConnectionReturnsNullWithMessage()
        {
            var loLdcommon = Db.Common();
            loLdcommon.gcConn.Close();
            Assert.Null(new Audit().getAuditCollateralDtls(loLdcommon, From, To, 1, "", 1, 1));
            // Contains, not Equal, so the message may carry more text around the expected phrase.
            Assert.Contains("Database Connection Not Open", loLdcommon.gcErrormessage);
        }
    }
}
