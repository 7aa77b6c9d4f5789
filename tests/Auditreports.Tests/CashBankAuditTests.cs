// Tests of getAuditCashBank (src/Audit.CashBank.cs).
using System;
using System.Data;
using System.Linq;
using System.Text;
using Xunit;

namespace Auditreports.Tests
{
    /// <summary>
    /// Each test seeds clients, accounts, share balances and cash/bank transactions, and Dispose
    /// deletes from every table listed in Tables.
    /// </summary>
    public class CashBankAuditTests : IDisposable
    {
        private static readonly DateTime From = new DateTime(2026, 3, 1), To = new DateTime(2026, 3, 31);
        /// <summary>
        /// The list drives Dispose. It has to name every table the constructor fills.
        /// </summary>
        private static readonly string[] Tables = { "ltcashbanktransactions", "ltsharebalances", "ldclientmaster", "ldclientmasteradditional", "ldaccountoperatormaster",
            "ldaccountmain", "ldglmaster", "ldmembershiptypes", "mst_branch", "mst_schemes", "ldbankmaster", "mst_firm_attributes" };

        // Names, PAN and SSI numbers are stored encrypted, as DecPwd reads them.
        private static string Enc(string tcValue) => Convert.ToBase64String(Encoding.UTF8.GetBytes(tcValue));

        public CashBankAuditTests()
        {
            Dispose();
            // C1 has account number AC1, and C2 has none, so its ACCOUNT_NO is expected to fall
            // back to C2. C1's inactive account row carries an IFSC code and bank BK2. V002's date
            // is text with a time, and V003 in April is outside the range.
            Db.Exec("INSERT INTO ldaccountoperatormaster VALUES ('C1', 'Op One', 'ACTIVE'), ('C2', 'Op Two', 'ACTIVE')",
                "INSERT INTO ldclientmaster VALUES ('C1', '" + Enc("Ravi Shah") + "', '" + Enc("SSI1") + "', 'AC1', 'Ravi', 'ACTIVE', 'M1', 'S1', 'B01', 'BK1'), " +
                "('C2', '" + Enc("Meera Rao") + "', '" + Enc("SSI2") + "', NULL, 'Meera', 'ACTIVE', 'M1', 'S2', 'B02', 'BK1')",
                "INSERT INTO ldclientmasteradditional (client_code, pan_number, pan_exempted, status, family_code) VALUES ('C1', '" + Enc("PAN1") + "', 'N', 'ACTIVE', 'F1'), ('C2', '" + Enc("PAN2") + "', 'N', 'ACTIVE', 'F2')",
                "INSERT INTO ldaccountmain VALUES ('C1', 'C1', 'ACTIVE', 'S1', NULL, 'BK1', 'CO1', 'B01'), ('C2', 'C2', 'ACTIVE', 'S2', NULL, 'BK1', 'CO2', 'B02'), " +
                "('C1', 'C1', 'INACTIVE', 'S1', 'HDFC00012345', 'BK2', 'CO1', 'B01')",
                "INSERT INTO ldbankmaster VALUES ('BK2', 'HDFC00012', 'HDFC Bank', 'Fort', 'ACTIVE')",
                "INSERT INTO ldglmaster VALUES ('G1', 'Shares', 'ACTIVE'), ('G2', 'Cash', 'ACTIVE')",
                "INSERT INTO ldmembershiptypes VALUES ('M1', 'Retail', 'ACTIVE')",
                "INSERT INTO mst_branch VALUES ('B01', 'Mumbai', 'S1'), ('B02', 'Pune', 'S2')",
                "INSERT INTO mst_schemes VALUES ('S1', 'North India')",
                "INSERT INTO mst_firm_attributes VALUES ('Auditor Name', 'K Auditors', 'ACTIVE')",
                "INSERT INTO ltsharebalances VALUES ('C1', 'G1', 'CO1', 'B01', 100), ('C1', 'G1', 'CO1', 'B01', -30), ('C2', 'G1', 'CO2', 'B02', -5)",
                "INSERT INTO ltcashbanktransactions (tran_date_bl, sub_acct_code, gl_code, tran_type, voucher_no, net_amount, remarks) VALUES " +
                "('2026-03-05 11:00', 'C2', 'G2', 'C', 'V002', 200, NULL), (DATE '2026-03-01', 'C1', 'G2', 'D', 'V001', 500, 'Cheque'), (DATE '2026-04-01', 'C1', 'G2', 'D', 'V003', 50, NULL)");
        }

        public void Dispose()
        {
            Db.Exec(Tables.Select(t => "DELETE FROM " + t).ToArray());
        }

        /// <summary>
        /// Wraps getAuditCashBank's positional arguments. By default every switch is 1 and the
        /// filter and voucher range are empty.
        /// </summary>
        private static DataSet Run(Ldcommon.ldclasslibrary loLdcommon, string tcOperation, string tcFilter = "", int tnOperator = 1, int tnIgnore = 1, int tnAcctorOperator = 1, int tnVoucher = 1, string tcFrom = "", string tcTo = "")
        {
            return new Audit().getAuditCashBank(loLdcommon, From, To, tnOperator, tcFilter, tnIgnore, tnAcctorOperator, tnVoucher, tcFrom, tcTo, tcOperation);
        }

        /// <summary>
        /// Reads the table named Demat, sorted on the given column.
        /// </summary>
        private static string[] Column(DataSet toSet, string tcColumn) => toSet.Tables["Demat"].Select("", tcColumn).Select(r => Convert.ToString(r[tcColumn])).ToArray();

        [Fact]
        public void OperatorListsCashBankVouchersOfThePeriod()
        {
            var loLdcommon = Db.Common();
            DataSet loSet = Run(loLdcommon, "Operator");

            // Two rows: V001 on 1 March and V002. V003 is dated after the range.
            Assert.Equal("No of Rows Fetched: 2", loLdcommon.gcErrormessage);
            DataRow loV1 = loSet.Tables["Demat"].Select("VOUCHER_NO = 'V001'")[0], loV2 = loSet.Tables["Demat"].Select("VOUCHER_NO = 'V002'")[0];
            // tran_type D puts V001's 500 into DR with CR 0. C puts V002's 200 into CR with DR 0.
            Assert.Equal((500m, 0m, "AC1", "Mumbai", "NI & EI", "Cheque"), ((decimal)loV1["DR"], (decimal)loV1["CR"], (string)loV1["ACCOUNT_NO"], (string)loV1["BRANCH_NAME"], (string)loV1["OP_SCHEME_TYPE"], (string)loV1["REMARKS"]));
            // C2's scheme S2 has no mst_schemes row, so OP_SCHEME_TYPE is DBNull. V002's null
            // remarks come back as "1".
            Assert.Equal((0m, 200m, "C2", DBNull.Value, "1"), ((decimal)loV2["DR"], (decimal)loV2["CR"], (string)loV2["ACCOUNT_NO"], loV2["OP_SCHEME_TYPE"], (string)loV2["REMARKS"]));
            // PERIOD_START carries the From date given to the call.
            Assert.Equal(new DateTime(2026, 3, 1), Convert.ToDateTime(loV1["PERIOD_START"]));
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void HoldingModesSumSharesAndDecryptNames()
        {
            DataSet loShares = Run(Db.Common(), "Share_Balance");
            DataRow loC1 = loShares.Tables[0].Select("DPINO = 'AC1'")[0], loC2 = loShares.Tables[0].Select("DPINO = 'C2'")[0];
            // QUANTITY for C1 is 100 + (-30) = 70. Name, PAN and SSI come back in the plain form
            // Enc encoded.
            Assert.Equal((70m, "Ravi Shah", "PAN1", "SSI1", "HDFC00012345"), ((decimal)loC1["QUANTITY"], (string)loC1["CLIENT_NAME"], (string)loC1["PAN_NO"], (string)loC1["SSI_NO"], (string)loC1["IFSCCODE"]));
            // C2's only balance is -5, and QUANTITY is expected as 5.
            Assert.Equal((5m, "Meera Rao", "1", "0"), ((decimal)loC2["QUANTITY"], (string)loC2["CLIENT_NAME"], (string)loC2["FIRMNUMBER"], (string)loC2["FINANCIALYEAR"]));
            Assert.False(loShares.Tables[0].Columns.Contains("SHAREHOLDERNAME"));

            DataSet loDemat = Run(Db.Common(), "Demat_Holding");
            DataRow loD1 = loDemat.Tables[0].Select("OPERATOR_CODE = 'C1'")[0];
            // Bank name and branch come from ldbankmaster row BK2, named on C1's inactive account
            // row.
            Assert.Equal((70m, "HDFC Bank", "Fort", "Ravi Shah", "PAN1"), ((decimal)loD1["QUANTITY"], (string)loD1["BANKNAME"], (string)loD1["BRANCHNAME"], (string)loD1["CLIENT_NAME"], (string)loD1["PAN_NO"]));
            // One row per client, although C1 has two ldaccountmain rows.
            Assert.Equal(2, loDemat.Tables[0].Rows.Count);
        }

        /// <summary>
        /// Operator and account lists are separated by "*". Voucher switch 0 limits Operator to the
        /// range V000 to V001. Switch 0 for ignore and for account-or-operator narrows the holding
        /// modes to the listed code.
        /// </summary>
        [Theory]
        [InlineData("Operator", 0, 1, 1, 1, "C2*C9", "VOUCHER_NO", new[] { "V002" })]
        [InlineData("Operator", 1, 1, 1, 0, "", "VOUCHER_NO", new[] { "V001" })]
        [InlineData("Share_Balance", 1, 0, 0, 1, "C1", "DPINO", new[] { "AC1" })]
        [InlineData("Demat_Holding", 1, 0, 1, 1, "C2*C9", "OPERATOR_CODE", new[] { "C2" })]
        public void OperatorAccountAndVoucherFilters(string tcOperation, int tnOperator, int tnIgnore, int tnAcctorOperator, int tnVoucher, string tcFilter, string tcColumn, string[] taExpected)
        {
            Assert.Equal(taExpected, Column(Run(Db.Common(), tcOperation, tcFilter, tnOperator, tnIgnore, tnAcctorOperator, tnVoucher, "V000", "V001"), tcColumn));
        }

        [Fact]
        public void RestrictedVariantNamesAuditorAndSortsByAccount()
        {
            var loLdcommon = Db.Common();
            loLdcommon.glRestrictAuditlogofLDBO = true;
            DataTable loTable = Run(loLdcommon, "Operator").Tables[0];
            // With the restriction on, rows come sorted by account number.
            Assert.Equal(new[] { "AC1", "C2" }, loTable.Select().Select(r => (string)r["ACCOUNT_NO"]).ToArray());
            Assert.All(loTable.Select(), r => Assert.Equal("K Auditors", r["AUDITORNAME"]));

            loLdcommon = Db.Common();
            loLdcommon.glRestrictAuditlogofLDBO = true;
            // Demat_Holding also carries the auditor name in each of its two rows.
            Assert.Equal(new[] { "K Auditors", "K Auditors" }, Column(Run(loLdcommon, "Demat_Holding"), "AUDITORNAME"));
        }

        [Fact]
        public void HoldingModesDecryptTheAccountNumber()
        {
            // An encrypted account number is expected to come back decrypted in both holding
            // modes.
            Db.Exec("UPDATE ldclientmaster SET account_no = '" + Enc("AC1") + "' WHERE client_code = 'C1'");
            Assert.Equal("AC1", Run(Db.Common(), "Share_Balance").Tables[0].Select("CLIENT_NAME = 'Ravi Shah'")[0]["ACCOUNT_NO"]);
            Assert.Equal("AC1", Run(Db.Common(), "Demat_Holding").Tables[0].Select("OPERATOR_CODE = 'C1'")[0]["ACCOUNT_NO"]);
        }

        /// <summary>
        /// With gnSubho 0, Operator keeps only gcBranchcode B01. With 1 it keeps the B01/B02 list.
        /// The holding modes return only C2, whose family F2 is the one in gaSubbranchcode.
        /// </summary>
        [Theory]
        [InlineData("Operator", 0, "B01", new[] { "AC1" })]
        [InlineData("Operator", 1, "B01", new[] { "AC1", "C2" })]
        [InlineData("Share_Balance", 1, "B0", new[] { "C2" })]
        [InlineData("Demat_Holding", 1, "B01", new[] { "C2" })]
        public void BranchFilters(string tcOperation, int tnSubho, string tcBranchcode, string[] taExpected)
        {
            var loLdcommon = Db.Common();
            loLdcommon.gcBranchid = "T01";
            loLdcommon.gcBranchcode = tcBranchcode;
            loLdcommon.gnSubho = tnSubho;
            loLdcommon.gaSubbranchho = new[] { "B01", "B02" };
            loLdcommon.gnFamilyfilter = 1;
            loLdcommon.gaSubbranchcode = new[] { "F2" };
            // Operator rows are identified by ACCOUNT_NO and holding rows by DPINO.
            Assert.Equal(taExpected, Column(Run(loLdcommon, tcOperation), tcOperation == "Operator" ? "ACCOUNT_NO" : "DPINO"));
        }

        [Fact]
        public void ClosedConnectionAndUnknownModeReturnNull()
        {
            var loLdcommon = Db.Common();
            loLdcommon.gcConn.Close();
            Assert.Null(Run(loLdcommon, "Operator"));
            // A closed connection gives null and this message.
            Assert.Equal("Oracle Connection has failed.", loLdcommon.gcErrormessage);

            loLdcommon = Db.Common();
            Assert.Null(Run(loLdcommon, "Other"));
            // A mode outside Operator, Share_Balance and Demat_Holding is expected to fail with an
            // error message.
            Assert.StartsWith("Error: ", loLdcommon.gcErrormessage);
        }
    }
}
