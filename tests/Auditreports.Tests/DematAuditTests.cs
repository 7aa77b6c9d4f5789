// Tests of getAuditDemat (src/Audit.Demat.cs).
using System;
using System.Data;
using Xunit;

namespace Auditreports.Tests
{
    /// <summary>
    /// xUnit builds a new instance for every test and calls Dispose after it. Each test therefore
    /// starts from the rows the constructor seeds and leaves the four tables empty.
    /// </summary>
    public class DematAuditTests : IDisposable
    {
        /// <summary>
        /// The range covers all of March 2026. A002, stamped 31 March at 10:30, is expected inside
        /// it, so the end date counts as the whole day, while A004 on 1 April is not.
        /// </summary>
        private static readonly DateTime From = new DateTime(2026, 3, 1), To = new DateTime(2026, 3, 31);
        /// <summary>
        /// One column list serves both the log table and the current-details table, so the two
        /// inserts stay aligned column for column.
        /// </summary>
        private const string Columns = "(accountnumber, firmnumber, name1, deptype, depaccountnumber, deptypeandname, clb1code, clb2code, con_a, con_b, operation, cdt)";

        public DematAuditTests()
        {
            // Clearing first removes rows left by a run that stopped before its Dispose; those
            // rows would otherwise add accounts to every expected list.
            Dispose();
            // Each log row exercises one rule: A001 and A002 are in range, A003 is a delete, A004
            // falls after the range and A005 has firm number 2, and none of the last three appears
            // in the AuditReport results. A000 exists only in auditaccountdetails, which the old
            // mode and the restricted LDBO path read.
            Db.Exec("INSERT INTO gentable VALUES ('GR5', 'C1', 'E1', 'Equity', 1), ('GR4', 'C1', 'E1', 'Cash', 1), ('GR3', 'C1', 'E1', 'Old', 0)",
                "INSERT INTO irep_customeraccountdetails (accountnumber, ucc_familycode, finconsubcode) VALUES ('A001', 'F1', 'S1')",
                "INSERT INTO auditaccountdetailslog " + Columns + " VALUES ('A001', '1', 'Alpha', 'NSDL', '123', NULL, 'B1', 'B1', 'C1', 'E1', 'I', DATE '2026-03-05'), " +
                "('A002', '1', 'Beta', NULL, NULL, NULL, 'B2', 'B2', 'C1', 'E1', 'U', '2026-03-31 10:30'), ('A003', '1', 'Gamma', NULL, NULL, NULL, 'B1', 'B1', 'C1', 'E1', 'D', DATE '2026-03-06'), " +
                "('A004', '1', 'Delta', NULL, NULL, NULL, 'B1', 'B1', 'C1', 'E1', 'I', DATE '2026-04-01'), ('A005', '2', 'Eps', NULL, NULL, NULL, 'B1', 'B1', 'C1', 'E1', 'I', DATE '2026-03-05')",
                "INSERT INTO auditaccountdetails " + Columns + " VALUES ('A000', '1', 'Zero', 'CDSL', '9', 'CDSL - 9', 'B1', 'B1', 'C1', 'E1', 'U', DATE '2026-03-02')");
        }

        public void Dispose()
        {
            Db.Exec("DELETE FROM auditaccountdetailslog", "DELETE FROM auditaccountdetails", "DELETE FROM gentable", "DELETE FROM irep_customeraccountdetails");
        }

        /// <summary>
        /// Reads ACCOUNTNUMBER from the first table in row order, so each assertion also fixes the
        /// order in which the method returns rows.
        /// </summary>
        private static string[] Accounts(DataSet toSet) => Array.ConvertAll(toSet.Tables[0].Select(), r => (string)r["ACCOUNTNUMBER"]);

        [Fact]
        public void AuditReportListsChangedAccountsWithGroupsAndUcc()
        {
            var loLdcommon = Db.Common();
            DataSet loSet = new Audit().getAuditDemat(loLdcommon, From, To, 0, "", 1, 1, "", "", "", Crystal_Report.AuditReport);

            // The row count comes back in gcErrormessage, not in the DataSet.
            Assert.Equal("No of Rows Fetched: 2", loLdcommon.gcErrormessage);
            DataTable loTable = loSet.Tables["AuditAccountDetailslog"];
            Assert.Equal(new[] { "A001", "A002" }, Accounts(loSet));
            DataRow loAlpha = loTable.Rows[0], loBeta = loTable.Rows[1];
            // A001 stores DEPTYPEANDNAME as NULL, yet the result is deptype, ' - ', account
            // number. UCC_BRANCHCODE joins the family code and subcode from
            // irep_customeraccountdetails with a hyphen, so F1 and S1 give F1-S1.
            Assert.Equal(("Equity", "Cash", "NSDL - 123", "F1-S1"), ((string)loAlpha["GDEPPUT"], (string)loAlpha["GDEPNAME"], (string)loAlpha["DEPTYPEANDNAME"], (string)loAlpha["UCC_BRANCHCODE"]));
            Assert.Equal(DBNull.Value, loAlpha["GTYPNAME"]);
            Assert.Equal(new DateTime(9999, 3, 31), Convert.ToDateTime(loAlpha["INACTIVEFROM"]));
            // A002 has no depository fields and no irep row, so the joined text shrinks to ' - '
            // and the family code stays DBNull.
            Assert.Equal((" - ", DBNull.Value), ((string)loBeta["DEPTYPEANDNAME"], loBeta["UCC_FAMILYCODE"]));
            // The method is expected to release the connection held in gcConn once it is done.
            Assert.Null(loLdcommon.gcConn);
        }

        /// <summary>
        /// The account list is a quoted, comma-separated string. With 0 in the ignore argument the
        /// list filters, and the next argument picks the sense: 1 keeps A002 out of A001 and A002,
        /// and 0 drops it, leaving A001. The old mode returns A000 when the list is ignored, and
        /// nothing when the list is excluded.
        /// </summary>
        [Theory]
        [InlineData("AuditReport", 0, 1, new[] { "A002" })]
        [InlineData("AuditReport", 0, 0, new[] { "A001" })]
        [InlineData("AuditReportOld", 1, 1, new[] { "A000" })]
        [InlineData("AuditReportOld", 0, 0, new string[0])]
        public void ModesAndAccountFilter(string tcOperation, int tnIgnoreacctopname, int tnAcctorOperator, string[] taExpected)
        {
            DataSet loSet = new Audit().getAuditDemat(Db.Common(), From, To, 0, "'A002','A000'", tnIgnoreacctopname, tnAcctorOperator, "", "", "", tcOperation);
            Assert.Equal(taExpected, Accounts(loSet));
        }

        [Fact]
        public void RestrictedLdboReadsBothTablesSorted()
        {
            var loLdcommon = Db.Common();
            loLdcommon.glRestrictAuditlogofLDBO = true;
            // Only with both the common flag and IsLdboDatabase set are the log and current tables
            // read together, with the merged rows sorted by account.
            DataSet loSet = new Audit { IsLdboDatabase = true }.getAuditDemat(loLdcommon, From, To, 0, "", 1, 1, "", "", "", Crystal_Report.AuditReport);
            Assert.Equal(new[] { "A000", "A001", "A002" }, Accounts(loSet));
        }

        // A sub-branch head office with the family filter sees only the accounts of its families (UCC family-subcode).
        [Theory]
        [InlineData(0, 0, new[] { "A002" })]
        [InlineData(1, 0, new[] { "A001", "A002" })]
        [InlineData(1, 1, new[] { "A001" })]
        public void BranchFilters(int tnSubho, int tnFamilyfilter, string[] taExpected)
        {
            // Branch H01 with own code B2. With gnSubho 0 only B2 accounts come back; with 1 the
            // sub-branch list B1, B2 applies.
            var loLdcommon = Db.Common();
            loLdcommon.gcBranchid = "H01";
            loLdcommon.gcBranchcode = "B2";
            loLdcommon.gnSubho = tnSubho;
            loLdcommon.gaSubbranchho = new[] { "B1", "B2" };
            loLdcommon.gnFamilyfilter = tnFamilyfilter;
            loLdcommon.gaSubbranchcode = new[] { "F1-S1" };
            Assert.Equal(taExpected, Accounts(new Audit().getAuditDemat(loLdcommon, From, To, 0, "", 1, 1, "", "", "", Crystal_Report.AuditReport)));
        }

        [Fact]
        public void UnknownModeAndClosedConnectionReturnNull()
        {
            var loLdcommon = Db.Common();
            // An unrecognised mode yields null and an Error-prefixed message instead of an
            // exception.
            Assert.Null(new Audit().getAuditDemat(loLdcommon, From, To, 0, "", 1, 1, "", "", "", "Other"));
            Assert.StartsWith("Error: ", loLdcommon.gcErrormessage);

            loLdcommon = Db.Common();
            // Closing the connection before the call exercises the guard that reports Connection
            // closed.
            loLdcommon.gcConn.Close();
            Assert.Null(new Audit().getAuditDemat(loLdcommon, From, To, 0, "", 1, 1, "", "", "", Crystal_Report.AuditReport));
            Assert.Equal("Connection closed", loLdcommon.gcErrormessage);
        }
    }
}
