// Tests of getAuditClientDpAccounts (src/Audit.ClientDpAccounts.cs).
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Auditreports.Tests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so the constructor seeds the tables before every
    /// test and Dispose empties them afterwards. All tests share one database, which is why Db.cs
    /// turns off parallel test runs.
    /// </summary>
    public class ClientDpAccountAuditTests : IDisposable
    {
        /// <summary>
        /// Each seeded row either falls inside this one-month window or lies after To, so the date
        /// filter has one row to drop.
        /// </summary>
        private static readonly DateTime From = new DateTime(2026, 3, 1), To = new DateTime(2026, 3, 31);

        public ClientDpAccountAuditTests()
        {
            // Clearing first means leftovers from an interrupted earlier run cannot double the
            // rows that the counts below expect.
            Dispose();
            // The v_auditreport rows are two in-range firm-1 accounts (CL1, CL2), CL1 again after
            // To, and CL1 again under firm '2'; the last two must drop out. H1 has two mobiles
            // flagged '1' and '0', and K1 has two risk rows flagged 0 and 1. The tests expect the
            // flag-1 mobile and both risk levels, one per flag. CL2's settlement bank '7' has no
            // bankbranch row but equals exchange code 7.
            Db.Exec("INSERT INTO v_auditreport (firmnumber, cacctcode, csellcode, cclicode, phandle, csettlbank, settlbank, ttdate, frmsho, cacctname) VALUES " +
                "('1', 'CL1', 'S1', 'K1', 'H1', 'BB1', 'BB1', TIMESTAMP '2026-03-05 10:00', 'B1', 'Ravi'), ('1', 'CL2', 'S2', 'K2', 'H2', '7', '7', TIMESTAMP '2026-03-06 09:00', 'B2', 'Meera'), " +
                "('1', 'CL1', 'S1', 'K1', 'H1', 'BB1', 'BB1', TIMESTAMP '2026-04-02 10:00', 'B1', 'Ravi'), ('2', 'CL1', 'S1', 'K1', 'H1', 'BB1', 'BB1', TIMESTAMP '2026-03-05 11:00', 'B1', 'Ravi')",
                "INSERT INTO v_auditreportldbo (firmnumber, cacctcode, csellcode, cclicode, phandle, ttdate, frmsho) VALUES ('1', 'CL9', 'S9', 'K9', 'H9', TIMESTAMP '2026-03-04 08:00', 'B1')",
                "INSERT INTO clientacctmobile VALUES ('H1', '9800', '1'), ('H1', '9811', '0')",
                "INSERT INTO bankbranch VALUES ('BB1', 'Anna Nagar')", "INSERT INTO exchange (cexchcode, cexchname) VALUES (7, 'NSE')",
                "INSERT INTO clientacctrisk VALUES ('K1', 'LOW', 'F-LOW', 0), ('K1', 'HIGH', 'F-HIGH', 1)",
                "INSERT INTO v_clientauthorizedperson VALUES ('K1', 'Ravi P', 'Joint A', '1', 1, 1, '1')");
        }

        public void Dispose()
        {
            // The exchange delete carries a WHERE clause, so rows with a null cexchcode are left
            // in place.
            Db.Exec("DELETE FROM v_auditreport", "DELETE FROM v_auditreportldbo", "DELETE FROM clientacctmobile", "DELETE FROM bankbranch", "DELETE FROM exchange WHERE cexchcode IS NOT NULL",
                "DELETE FROM clientacctrisk", "DELETE FROM v_clientauthorizedperson");
        }

        /// <summary>
        /// Orders rows by TTDATE so the expected arrays are in time order, whatever order the query
        /// returns. Both casts throw if the column is DBNull.
        /// </summary>
        private static string[] Codes(DataSet toSet)
        {
            return toSet.Tables[0].Rows.Cast<DataRow>().OrderBy(r => (DateTime)r["TTDATE"]).Select(r => (string)r["CACCTCODE"]).ToArray();
        }

        [Fact]
        public void AccountChangesWithJoinedAttributes()
        {
            var loLdcommon = Db.Common();
            // Passes 1 as the account-or-operator selector with an empty code and 1 as the last
            // argument, with LDBO restriction left at its default.
            DataSet loSet = new Audit().getAuditClientDpAccounts(loLdcommon, From, To, 1, "", 1);

            // Two rows, CL1 and CL2. The after-To row, the firm-2 row and the v_auditreportldbo
            // row (CL9) are all expected to be absent here.
            Assert.Equal("Load successful:2", loLdcommon.gcErrormessage);
            DataTable loTable = loSet.Tables["VF_AUDITPARAMLINE"];
            // Single() throws if CL1 came back more than once, which would happen if the after-To
            // or firm-2 copies were not filtered out.
            DataRow loFirst = loTable.Select("CACCTCODE = 'CL1'").Single(), loSecond = loTable.Select("CACCTCODE = 'CL2'").Single();
            // Comparing one tuple checks all seven joined values in a single assert. Mobile 9800
            // is the '1'-flagged one, CRISK/FRISK come from the flag-0 risk row and COMETORISK
            // from the flag-1 row.
            Assert.Equal(("9800", "Anna Nagar", "LOW", "F-LOW", "HIGH", "Ravi P", "Joint A"), ((string)loFirst["CMOBILE"], (string)loFirst["ABKBRANCH"], (string)loFirst["CRISK"],
                (string)loFirst["FRISK"], (string)loFirst["COMETORISK"], (string)loFirst["CFULLNAME"], (string)loFirst["CJOINTACCTHOLDERNAME1"]));
            // With no bankbranch row for '7', ABKBRANCH for CL2 holds the exchange name whose code
            // is 7.
            Assert.Equal("NSE", (string)loSecond["ABKBRANCH"]);
        }

        /// <summary>
        /// Selector 1 matches account codes, including a trailing '*' pattern. Selector 2 with "S1,
        /// S2" matches the csellcode list despite the space after the comma. CL9 from the LDBO view
        /// appears only in the case with restriction on and last argument 1.
        /// </summary>
        [Theory]
        [InlineData(false, 1, "CL2", 0, new[] { "CL2" })]
        [InlineData(false, 2, "S1, S2", 0, new[] { "CL1", "CL2" })]
        [InlineData(false, 1, "CL*", 0, new[] { "CL1", "CL2" })]
        [InlineData(true, 1, "CL1", 0, new[] { "CL1" })]
        [InlineData(true, 1, "", 1, new[] { "CL9", "CL1", "CL2" })]
        public void AccountOrOperatorFilterAndLdboLog(bool tlRestrict, int tnAcctorOperator, string tcAccountcode, int tnIgnore, string[] taExpected)
        {
            var loLdcommon = Db.Common();
            // The restriction flag is the one setting that changes whether CL9 from
            // v_auditreportldbo can appear.
            loLdcommon.glRestrictAuditlogofLDBO = tlRestrict;
            DataSet loSet = new Audit().getAuditClientDpAccounts(loLdcommon, From, To, tnAcctorOperator, tcAccountcode, tnIgnore);
            Assert.Equal(taExpected, Codes(loSet));
        }

        /// <summary>
        /// With gnSubho 0 only gcBranchcode B1 is expected to match (CL1). With 1 the sub-branch
        /// list B2, B3 is expected to match instead (CL2), and B1 is not in it.
        /// </summary>
        [Theory]
        [InlineData(0, new[] { "CL1" })]
        [InlineData(1, new[] { "CL2" })]
        public void BranchFilter(int tnSubho, string[] taExpected)
        {
            var loLdcommon = Db.Common();
            loLdcommon.gcBranchid = "H01";
            loLdcommon.gcBranchcode = "B1";
            loLdcommon.gnSubho = tnSubho;
            loLdcommon.gaSubbranchho = new[] { "B2", "B3" };
            Assert.Equal(taExpected, Codes(new Audit().getAuditClientDpAccounts(loLdcommon, From, To, 1, "", 1)));
        }

        [Fact]
        public void ClosedConnectionReturnsNullWithMessage()
        {
            var loLdcommon = Db.Common();
            loLdcommon.gcConn.Close();
            // A closed connection makes the method return null rather than throw, and it reports
            // the reason in gcErrormessage.
            Assert.Null(new Audit().getAuditClientDpAccounts(loLdcommon, From, To, 1, "", 1));
            Assert.Equal("Database connection is not open", loLdcommon.gcErrormessage);
        }
    }
}
