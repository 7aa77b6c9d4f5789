// Tests of getAuditDelivery, getAuditTerminalBrok, getAuditPhyCertificate and getAuditFirmBehaviour (src/Audit.DeliveryTerminalBrok.cs, Audit.PhyCertificate.cs, Audit.FirmBehaviour.cs).
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Auditreports.Tests
{
    /// <summary>
    /// Every test starts from the rows the constructor inserts, and Dispose clears all eighteen
    /// tables.
    /// </summary>
    public class DeliveryCertificateFirmAuditTests : IDisposable
    {
        /// <summary>
        /// Every table also has a row dated after To, so each report has one row to leave out.
        /// </summary>
        private static readonly DateTime From = new DateTime(2026, 3, 1), To = new DateTime(2026, 3, 31);

        public DeliveryCertificateFirmAuditTests()
        {
            // Clearing first drops rows left behind by an interrupted run.
            Dispose();
            // Access AC1 of firm 1 reaches projects P1 and P2, both on exchange E1. TB2's second
            // column holds TBOLD, the code used on sale 101. Sale 102 and its packet, account C3
            // and Visit C lie after To. Packet 100's shape and colour values come back as DBNull
            // in the report. Account C2 has no rank, and invaccount links INV1 to shift account
            // SH1.
            Db.Exec("INSERT INTO access VALUES ('AC1', '1')", "INSERT INTO access_table VALUES ('AC1', 'P1'), ('AC1', 'P2')",
                "INSERT INTO project (proj_code, prato_name, creditstamp, prdep_name) VALUES ('P1', 'Buyer One', 'CS1', 'SALES'), ('P2', 'Buyer Two', 'CS2', 'SALES')",
                "INSERT INTO opit_item VALUES ('P1', 'E1'), ('P2', 'E1')", "INSERT INTO exchange VALUES ('E1')",
                "INSERT INTO terminal_broker VALUES ('TB1', NULL, 'Broker One', 'NLC1', 'CTRA123'), ('TB2', 'TBOLD', 'Broker Two', 'NLC2', NULL)",
                "INSERT INTO t_log_match_bill VALUES ('S1', '100', '2026030501', 'TB1', 'P1', 'Q1', 'T1', NULL), ('S1', '101', '2026030601', 'TBOLD', 'P2', 'Q2', 'T2', NULL), " +
                "('S1', '102', '2026050101', 'TB1', 'P1', 'Q3', 'T3', NULL)",
                "INSERT INTO t_packet_detail (sight_code, sale_nbr, cert_nbr, returned, seller_code, shape_code, shape_color, final_wt, final_value, workdesk_price, av_date) VALUES " +
                "('S1', '100', 'C1', ' ', 'Buyer One', 'XXXXXXXX', 999, '1.5', '100', '90', '20260305'), ('S1', '101', 'C2', ' ', 'Buyer One', 'RND', 3, '2.5', '200', '180', '20260306'), " +
                "('S1', '102', 'C3', ' ', 'Buyer One', 'RND', 3, '9', '900', '900', '20260501')",
                "INSERT INTO st_t_log_match_bill VALUES ('S1', '100', 'WD1')",
                "INSERT INTO ldg_namcod (fcg_sakcod, fbr_code, fcg_codnum, fcg_oprnum, flg_phymtc, fcg_accopf, fdt_accopn) VALUES ('01', 'B1', 'C1', 'O1', 'Y', 'PF1', DATE '2026-03-05'), " +
                "('01', 'B2', 'C2', 'O2', 'N', 'PF1', DATE '2026-03-06'), ('01', 'B1', 'C3', 'O3', 'N', 'PF1', DATE '2026-05-01')",
                "INSERT INTO generalmaster VALUES ('01', 'B1', 'C1', 'O1', 'OP', 'PF1', 'C1', 'D1'), ('01', 'B2', 'C2', 'O2', 'OP', 'PF1', 'C2', 'D2'), ('01', 'B1', 'C3', 'O3', 'OP', 'PF1', 'C3', 'D1')",
                "INSERT INTO tbl_operational (fcg_sakcod, fcg_codnum, fcg_oprnum, fcg_oprcod, fcg_oprnam, fcn_rnknbr) VALUES ('01', 'C1', 'O1', 'OP', 'Ravi', 1), " +
                "('01', 'C2', 'O2', 'OP', 'Meera', NULL), ('01', 'C3', 'O3', 'OP', 'Asha', 3)",
                "INSERT INTO tbl_category VALUES ('OP', 'Operator')", "INSERT INTO dealer VALUES ('01', 'B1', 'D1', 'Dealer One'), ('01', 'B2', 'D2', 'Dealer Two')",
                "INSERT INTO branchmaster VALUES ('B1', 'Branch One'), ('B2', 'Branch Two')",
                "INSERT INTO audit (firmnumber, auditfirmname, auditdate) VALUES ('1', 'Visit A', DATE '2026-03-05'), ('1', 'Visit B', DATE '2026-03-10'), ('1', 'Visit C', DATE '2026-05-01')",
                "INSERT INTO invaccount VALUES ('1', 'SH1', 'INV1', 'Invoice One'), ('1', NULL, 'SH1', 'Shift Account')",
                "INSERT INTO adb.mergedfirm VALUES ('1', 'Merged Firm')");
        }

        public void Dispose()
        {
            // Every seeded table is emptied, including adb.mergedfirm.
            Db.Exec("DELETE FROM access", "DELETE FROM access_table", "DELETE FROM project", "DELETE FROM opit_item", "DELETE FROM exchange", "DELETE FROM terminal_broker",
                "DELETE FROM t_log_match_bill", "DELETE FROM t_packet_detail", "DELETE FROM st_t_log_match_bill", "DELETE FROM ldg_namcod", "DELETE FROM generalmaster",
                "DELETE FROM tbl_operational", "DELETE FROM tbl_category", "DELETE FROM dealer", "DELETE FROM branchmaster", "DELETE FROM audit", "DELETE FROM invaccount",
                "DELETE FROM adb.mergedfirm");
        }

        [Fact]
        public void DeliveryListsSoldPacketsWithBrokerAndBillTo()
        {
            var loLdcommon = Db.Common();
            // Passes 0 and an empty operator, so only the date window and access filters apply.
            DataTable loTable = new Audit().getAuditDelivery(From, To, 0, "", loLdcommon);

            // Sales 100 and 101; sale 102 lies after To.
            Assert.Equal("Total No. of Rows retrieved : 2", loLdcommon.gcErrormessage);
            DataRow loFirst = loTable.Select("SALE_NBR = '100'")[0];
            // Packet 100's shape and colour come back as DBNull. WORKDESK comes from
            // st_t_log_match_bill. BILLTO values come from project P1, and DBROK_CTRA holds the
            // first three characters of 'CTRA123'.
            Assert.Equal(("Broker One", DBNull.Value, DBNull.Value, "WD1", "Buyer One", "CS1", "CTR"), ((string)loFirst["DBROK_NAME"], loFirst["SHAPE_CODE"], loFirst["SHAPE_COLOR"],
                (string)loFirst["WORKDESK"], (string)loFirst["BILLTO_NAME"], (string)loFirst["BILLTO_CREDIT"], (string)loFirst["DBROK_CTRA"]));
            // Sale 101 names TBOLD, which is TB2's second code, so it still shows Broker Two.
            Assert.Equal("Broker Two", loTable.Select("SALE_NBR = '101'")[0]["DBROK_NAME"]);
        }

        /// <summary>
        /// The operator filter matches a broker by its own code (TB1) or by the second code
        /// (TBOLD).
        /// </summary>
        [Theory]
        [InlineData("TB1", "100")]
        [InlineData("TBOLD", "101")]
        public void DeliveryOperatorFilterSelectsTheTerminalBroker(string tcOperator, string tcSale)
        {
            DataTable loTable = new Audit().getAuditDelivery(From, To, 0, tcOperator, Db.Common());
            Assert.Equal(tcSale, Assert.Single(loTable.Select())["SALE_NBR"]);
        }

        [Fact]
        public void TerminalBrokTotalsPerBrokerWithRollup()
        {
            DataTable loTable = new Audit().getAuditTerminalBrok(From, To, 0, "", Db.Common());

            // One row per broker, then a Totals row.
            Assert.Equal(new[] { "Broker One", "Broker Two", "Totals" }, Array.ConvertAll(loTable.Select(), r => (string)r["DBROK_NAME"]));
            // Worked totals: weight 1.5 + 2.5 = 4.0, value 100 + 200 = 300, and 2 sales. Sale 102
            // lies outside the window.
            Assert.Equal((4.0m, 300m, 2L), ((decimal)loTable.Rows[2]["FINAL_WT"], (decimal)loTable.Rows[2]["FINAL_VALUE"], (long)loTable.Rows[2]["COUNT_OF_SALES"]));
        }

        [Fact]
        public void PhyCertificateListsAccountsOpenedWithDealerAndOperator()
        {
            // Firm "01" matches the fcg_sakcod of the seeded accounts.
            var loLdcommon = Db.Common("01");
            DataTable loTable = new Audit().getAuditPhyCertificate(loLdcommon, From, To, 1, "", 1).Tables["LdCommonStatement"];

            // C1 and C2; C3 was opened after To.
            Assert.Equal("Record Count:2", loLdcommon.gcErrormessage);
            DataRow loRow = loTable.Rows[0];
            // The row joins dealer D1, branch B1, operator O1's name and the OP category
            // description. FLG_PHYMTC is taken from ldg_namcod.
            Assert.Equal(("C1", "D1", "Dealer One", "Branch One", "Ravi", "Operator", "Y"), ((string)loRow["FCG_CODNUM"], (string)loRow["FGR_DLRCOD"], (string)loRow["FCG_DLRNAM"],
                (string)loRow["FCG_BRACHNM"], (string)loRow["FCG_OPRNAM"], (string)loRow["FCG_CTGDES"], (string)loRow["FLG_PHYMTC"]));
        }

        [Fact]
        public void PhyCertificateUnderAnotherCultureWithAFamilyHeadOfSeveralOperatorsAndFirms()
        {
            // Gives C1 a second operator under firm '01' and a same-numbered operator under firm
            // '02'; neither may change C1's single row.
            Db.Exec("INSERT INTO tbl_operational (fcg_sakcod, fcg_codnum, fcg_oprnum, fcg_oprcod, fcg_oprnam) VALUES ('01', 'C1', 'O9', 'OP', 'Ravi Joint'), ('02', 'C1', 'O1', 'OP', 'Other Firm')");
            var loCulture = System.Globalization.CultureInfo.CurrentCulture;
            // fr-FR uses a comma as the decimal mark and other month names, so this checks the
            // method under another culture.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("fr-FR");
            try
            {
                var loLdcommon = Db.Common("01");
                DataTable loTable = new Audit().getAuditPhyCertificate(loLdcommon, From, To, 1, "", 1).Tables[0];
                Assert.Equal("Record Count:2", loLdcommon.gcErrormessage);
                // Single() confirms C1 is not repeated for its extra operators, and O1's name is
                // kept.
                Assert.Equal("Ravi", loTable.Select("FCG_CODNUM = 'C1'").Single()["FCG_OPRNAM"]);
            }
            finally
            {
                // Restoring in finally keeps the French culture from leaking into later tests on
                // this thread, even when an assert fails.
                System.Globalization.CultureInfo.CurrentCulture = loCulture;
            }
        }

        /// <summary>
        /// Selector 1 with the quoted "'C2'" still matches C2. Selector 2 with "C2" yields C1. With
        /// a sub-branch list of B2, "C1,C2" narrows to C2.
        /// </summary>
        [Theory]
        [InlineData(1, "'C2'", null, "C2")]
        [InlineData(2, "C2", null, "C1")]
        [InlineData(1, "C1,C2", "B2", "C2")]
        public void PhyCertificateAccountAndBranchFilters(int tnAcctorOperator, string tcAccounts, string tcSubbranch, string tcExpected)
        {
            var loLdcommon = Db.Common("01");
            // The branch settings are set only for the case that gives a sub-branch, so the other
            // cases run without a branch filter.
            if (tcSubbranch != null) { loLdcommon.gcBranchid = "H1"; loLdcommon.gnSubho = 1; loLdcommon.gaSubbranchho = new[] { tcSubbranch }; }
            DataTable loTable = new Audit().getAuditPhyCertificate(loLdcommon, From, To, tnAcctorOperator, tcAccounts, 0).Tables[0];
            Assert.Equal(tcExpected, Assert.Single(loTable.Select())["FCG_CODNUM"]);
        }

        [Fact]
        public void FirmBehaviourListsVisitsOfTheInvoiceAccount()
        {
            var loLdcommon = Db.Common();
            // Selector 1 with "INV1" limits the visits to that invoice account's firm.
            DataTable loTable = new Audit().getAuditFirmBehaviour(loLdcommon, From, To, 1, "INV1").Tables["AuditFirm"];

            // Visits A and B; Visit C lies after To.
            Assert.Equal("Record Count = 2", loLdcommon.gcErrormessage);
            Assert.Equal(new[] { "Visit A", "Visit B" }, Array.ConvertAll(loTable.Select("", "AUDITFIRMNAME"), r => (string)r["AUDITFIRMNAME"]));
            // LDCNAME comes from adb.mergedfirm, and the shift account's name from the invaccount
            // row whose code is SH1.
            Assert.Equal(("Merged Firm", "Shift Account", "Invoice One"), ((string)loTable.Rows[0]["LDCNAME"], (string)loTable.Rows[0]["SHIFTACCOUNTNAME"], (string)loTable.Rows[0]["INVACCOUNTNAME"]));
        }

        [Fact]
        public void FirmBehaviourTakesTheFirstAndLastDayOfThePeriod()
        {
            // Local helper that returns the visit names for a window, joined with commas in name
            // order.
            string Names(DateTime tdStart, DateTime tdEnd) => string.Join(",", Array.ConvertAll(new Audit().getAuditFirmBehaviour(Db.Common(), tdStart, tdEnd, 1, "INV1")
                .Tables["AuditFirm"].Select("", "AUDITFIRMNAME"), r => (string)r["AUDITFIRMNAME"]));

            // The window starts on Visit A's day and ends on Visit B's day, and both visits count.
            Assert.Equal("Visit A,Visit B", Names(new DateTime(2026, 3, 5), new DateTime(2026, 3, 10)));
            // A one-day window on Visit B's day returns that visit, so the end day itself is
            // included.
            Assert.Equal("Visit B", Names(new DateTime(2026, 3, 10), new DateTime(2026, 3, 10)));
        }

        [Fact]
        public void FirmBehaviourRestrictedModeListsEachRowOnceSortedByDate()
        {
            var loLdcommon = Db.Common();
            loLdcommon.glRestrictAuditlogofLDBO = true;
            // Restricted mode with selector 0 and no invoice account.
            DataTable loTable = new Audit().getAuditFirmBehaviour(loLdcommon, From, To, 0, "").Tables[0];

            // Four rows, one per row of the result, with none repeated.
            Assert.Equal(4, loTable.Rows.Count);
            // The first row carries the later in-window visit day.
            Assert.Equal(new DateTime(2026, 3, 10), loTable.Rows[0]["AUDITDATE"]);
        }

        [Fact]
        public void ClosedConnectionReturnsNullWithMessage()
        {
            // Each report method is paired with its own closed-connection message.
            var laCalls = new (Func<Ldcommon.ldclasslibrary, object> Call, string Message)[]
            {
                (l => new Audit().getAuditDelivery(From, To, 0, "", l), "Connection to server not open"),
                (l => new Audit().getAuditTerminalBrok(From, To, 0, "", l), "Connection to server not open"),
                (l => new Audit().getAuditPhyCertificate(l, From, To, 1, "", 1), "Server Connection Fail."),
                (l => new Audit().getAuditFirmBehaviour(l, From, To, 1, "INV1"), "No active Connection...")
            };
            foreach (var loCall in laCalls)
            {
                // Every call gets a fresh context, because each one's connection is closed below.
                var loLdcommon = Db.Common();
                loLdcommon.gcConn.Close();
                // Each method returns null instead of throwing when the connection is closed.
                Assert.Null(loCall.Call(loLdcommon));
                Assert.Equal(loCall.Message, loLdcommon.gcErrormessage);
            }
        }
    }
}
