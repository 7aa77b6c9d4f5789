// Tests of getHrtBlockAudit, getAuditDelBrokDevice (src/Audit.HrtBlock.cs), getAuditNoDelivery and getHrtEntryAudit (src/Audit.NoDeliveryHrtEntry.cs).
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Auditreports.Tests
{
    /// <summary>
    /// Each test gets a fresh instance, which seeds all seventeen tables, and Dispose clears them
    /// afterwards.
    /// </summary>
    public class HrtAuditTests : IDisposable
    {
        private static readonly DateTime From = new DateTime(2026, 3, 1), To = new DateTime(2026, 3, 31);

        public HrtAuditTests()
        {
            Dispose();
            // cdtmonth marks MAR26 loaded with a lowercase y and APR26 not, so pnl 12 in APR26
            // never shows. pnl 13 repeats transaction 100 under audit id 4 and is not expected,
            // which leaves pnl 10 for that transaction. Account 'AC 1' contains a blank.
            // delbrok_audit holds two audits of transaction 500, one of 501 and one in April. The
            // xv6 tables put H1 and H2 in range and date H3's block in May.
            Db.Exec("INSERT INTO currency VALUES (1, 'USD'), (2, 'EUR')",
                "INSERT INTO cdtmonth VALUES ('MAR26', '1', 'y'), ('APR26', '1', 'N')",
                "INSERT INTO firm_broker VALUES ('1', 7, 'RAVI'), ('1', 8, 'MEERA'), ('1', 9, 'JOHN')",
                "INSERT INTO firm_brok_audit VALUES (1, '1', 100, 1), (2, '1', 101, 1), (3, '1', 102, 1), (4, '1', 100, 1)",
                "INSERT INTO firm_brok_pnl (currencytype, pnlid, txnnumber, amount, auditid, hedgeroundturnflag, chargehalf, firmnumber, trademonth, accountcode, branchid, " +
                "approved, approved_user, settlementpbdate, source_usb_machineid, brokerdeviceid, vip_startdate, vip_enddate) VALUES " +
                "(1, 10, 100, 50, 1, 'F', 'N', '1', 'MAR26', 'AC 1', 'B1', 'Y', 7, '2026-03-02', NULL, '\\x0102', '2026-03-01', '2026-03-31'), " +
                "(2, 11, 101, 60, 2, 'F', 'N', '1', 'MAR26', 'AC2', 'B3', 'N', NULL, NULL, 'M1', NULL, '2026-03-01', '2026-03-31'), " +
                "(1, 12, 102, 70, 3, 'F', 'N', '1', 'APR26', 'AC3', 'B1', 'Y', 7, NULL, NULL, NULL, '2026-03-01', '2026-03-31'), " +
                "(1, 13, 100, 80, 4, 'F', 'N', '1', 'MAR26', 'AC1', 'B1', 'Y', 7, NULL, NULL, NULL, '2026-03-01', '2026-03-31')",
                "INSERT INTO account_dealer (firmnumber, accountcode, subdealbranch) VALUES ('1', 'AC 1', 'D1'), ('1', 'AC2', 'D2')",
                "INSERT INTO account_family (firmnumber, accountcode, guardianlinkcode) VALUES ('1', 'AC2', 'G2')",
                "INSERT INTO orderstatus VALUES ('O', 'Open')",
                "INSERT INTO delbrok_audit (auditid, txnnumber, firmnumber, txndate, brokernumberprod_1, brokernumberev_1, orderstatus, customerstatus, overriddenprod_1, brokerdeviceid) VALUES " +
                "(1, 500, '1', '2026-03-05 09:00:00', 7, 8, 'O', 'A', 'Y', '\\x0102'), (2, 500, '1', '2026-03-06', 7, 8, 'X', 'A', 'N', NULL), " +
                "(3, 501, '1', '2026-03-07', 9, 9, 'X', 'B', 'N', NULL), (4, 502, '1', '2026-04-07', 7, 7, 'O', 'A', 'N', NULL)",
                "INSERT INTO xv6hrtaudit (hrtno, firmnumber, operator, hrtoperator, accounttype, blocklogindate, blockdeldate) VALUES " +
                "('H1', '1', 11, 'OP1', 1, '2026-03-05', '2026-03-05'), ('H2', '1', 12, 'OP2', 1, '2026-03-06', NULL), ('H3', '1', 11, 'OP1', 1, '2026-05-01', NULL)",
                "INSERT INTO xv6sysopers VALUES ('OP1', 'RAVI')",
                "INSERT INTO xv6hrtblock (personid, personno, blocktimes, blockloginname) VALUES ('P1', 'H1', 2, 'ZED')",
                "INSERT INTO xv6hrtfirstopen (hrtno, operator) VALUES ('H1', 'OP1')",
                "INSERT INTO xv6transaction VALUES ('H1', '2026-03-05', 9, 30, 7, 1), ('H1', '2026-03-06', 10, 0, 7, 1), ('H2', '2026-03-07', 8, 15, 10, 1), ('H3', '2026-03-07', 8, 15, 3, 1)",
                "INSERT INTO xv6hrt VALUES ('H1', 'ANNA', 'Acc One', 'R', 'N1', 'BR1'), ('H2', 'BOB', 'Acc Two', 'R', 'N2', 'BR2'), ('H3', 'CARL', 'Acc Three', 'R', 'N3', 'BR1')",
                "INSERT INTO xv6nicmember (nicno, firmnumber, forename, surname) VALUES ('N1', '1', 'Jo', 'Smith'), ('N2', '1', 'Al', 'Jones'), ('N3', '1', 'Cy', 'Brown')",
                "INSERT INTO xv6branch VALUES ('BR1', 'BAL1', 'HO\\K1'), ('BR2', 'BAL2', 'HO\\K2')");
        }

        public void Dispose()
        {
            Db.Exec("DELETE FROM currency", "DELETE FROM cdtmonth", "DELETE FROM firm_broker", "DELETE FROM firm_brok_audit", "DELETE FROM firm_brok_pnl", "DELETE FROM account_dealer", "DELETE FROM account_family",
                "DELETE FROM orderstatus", "DELETE FROM delbrok_audit", "DELETE FROM xv6hrtaudit", "DELETE FROM xv6sysopers", "DELETE FROM xv6hrtblock",
                "DELETE FROM xv6hrtfirstopen", "DELETE FROM xv6transaction", "DELETE FROM xv6hrt", "DELETE FROM xv6nicmember", "DELETE FROM xv6branch");
        }

        [Fact]
        public void HrtBlockAuditListsLoadedMonthFirstAudits()
        {
            var loLdcommon = Db.Common();
            DataSet loSet = new Audit().getHrtBlockAudit(loLdcommon, From, To, 1, "", 1);

            // All matching pnl rows fold into one record, so the count is 1.
            Assert.Equal("Records retrieved:1", loLdcommon.gcErrormessage);
            DataRow loRow = loSet.Tables["Audit"].Rows[0];
            // Per-row values are joined in row order. Amounts carry their currency code and are
            // joined with '*', as in USD50*EUR60; PNL and transaction numbers are joined with '!'.
            Assert.Equal(("USD50*EUR60", "10!11", "100!101"), ((string)loRow["AMOUNT"], (string)loRow["PNL"], (string)loRow["TXNNUMBER"]));
            // Flags are mapped row by row: a settlement date gives Y and none gives N, a missing
            // USB machine id gives NONE and M1 gives USBA, and approval Y or N becomes Approved or
            // Not Approved.
            Assert.Equal(("Y!N", "NONE!USBA", "Approved!Not Approved"), ((string)loRow["CPBSETTLEDFLAG1"], (string)loRow["SOURCE_USB"], (string)loRow["APPROVED"]));
            // APPROVED_USER is the firm_broker name of broker 7, the only approver seeded, and the
            // binary device id comes back as the text shown.
            Assert.Equal(("RAVI", "AQI="), ((string)loRow["APPROVED_USER"], (string)loRow["BROKERDEVICEID"]));
        }

        /// <summary>
        /// In the first case, account filter 'AC1' still yields pnl 10, which is stored as 'AC 1'.
        /// The second case ignores the account and sets branch A1 with sub-branches B1 and B2,
        /// which leaves out pnl 11 on B3.
        /// </summary>
        [Theory]
        [InlineData(null, 0, "AC1")]
        [InlineData("A1", 1, null)]
        public void HrtBlockAuditAccountAndBranchFilters(string tcBranchid, int tnIgnore, string tcAccount)
        {
            var loLdcommon = Db.Common();
            loLdcommon.gcBranchid = tcBranchid;
            loLdcommon.gnSubho = 1;
            loLdcommon.gaSubbranchho = new[] { "B1", "B2" };
            DataSet loSet = new Audit().getHrtBlockAudit(loLdcommon, From, To, 1, tcAccount, tnIgnore);

            Assert.Equal("10", loSet.Tables[0].Rows[0]["PNL"]);
        }

        // Sub-branch path with a dealer or family filter: the accounts of that code only.
        [Theory]
        [InlineData(true, "D1", "10")]
        [InlineData(false, "G2", "11")]
        public void HrtBlockAuditDealerAndFamilyFilters(bool tlDealer, string tcCode, string tcExpected)
        {
            // Sub-branches B1 and B3 admit both pnl rows, so only the dealer or family code
            // narrows them: D1 is the dealer of 'AC 1' (pnl 10), and G2 is the family link of AC2
            // (pnl 11).
            var loLdcommon = Db.Common();
            loLdcommon.gcBranchid = "A1";
            loLdcommon.gnSubho = 1;
            loLdcommon.gaSubbranchho = new[] { "B1", "B3" };
            loLdcommon.gnDealerfilter = tlDealer ? 1 : 0;
            loLdcommon.gnFamilyfilter = tlDealer ? 0 : 1;
            loLdcommon.gaSubbranchcode = new[] { tcCode };
            DataSet loSet = new Audit().getHrtBlockAudit(loLdcommon, From, To, 1, "", 1);

            Assert.Equal(tcExpected, loSet.Tables[0].Rows[0]["PNL"]);
        }

        // Operator mode filters on the user who modified the row; a validity period inside the range counts.
        [Theory]
        [InlineData("UPDATE firm_brok_pnl SET modified_user = 'RAVI' WHERE pnlid = 11", 0, "RAVI", 0, "11")]
        [InlineData("UPDATE firm_brok_pnl SET vip_startdate = '2026-03-10', vip_enddate = '2026-03-20' WHERE pnlid = 11", 1, "", 1, "10!11")]
        public void HrtBlockAuditOperatorModeAndPeriodInsideRange(string tcUpdate, int tnAcctorOperator, string tcAccount, int tnIgnore, string tcExpected)
        {
            // Each case edits pnl 11 before the call. The first sets the modifying user so that
            // only 11 matches. The second narrows its validity to 10–20 March and still expects
            // 10!11.
            Db.Exec(tcUpdate);
            DataSet loSet = new Audit().getHrtBlockAudit(Db.Common(), From, To, tnAcctorOperator, tcAccount, tnIgnore);

            Assert.Equal(tcExpected, loSet.Tables[0].Rows[0]["PNL"]);
        }

        /// <summary>
        /// Transaction 500 has audits 1 and 2 but yields one row, and the April audit of 502 lies
        /// outside the range. Operator 8 keeps only 500, whose ev broker is 8; 501 uses broker 9 on
        /// both sides.
        /// </summary>
        [Theory]
        [InlineData("", new[] { "500", "501" })]
        [InlineData("8", new[] { "500" })]
        public void DelBrokDeviceTakesFirstAuditPerTransaction(string tcOperator, string[] taExpected)
        {
            var loLdcommon = Db.Common();
            DataTable loTable = new Audit().getAuditDelBrokDevice(From, To, 0, tcOperator, loLdcommon);

            Assert.Equal("Records retrieved:" + taExpected.Length, loLdcommon.gcErrormessage);
            Assert.Equal(taExpected, loTable.Select("", "TXNNUMBER").Select(r => (string)r["TXNNUMBER"]));
            DataRow loFirst = loTable.Select("TXNNUMBER = '500'")[0];
            // The first audit's status code O is shown through orderstatus as Open; audit 2
            // carries X.
            Assert.Equal(("Open", "AQI="), ((string)loFirst["ORDERSTATUS"], (string)loFirst["BROKERDEVICEID"]));
        }

        [Fact]
        public void DelBrokDeviceKeepsEndDayTimesAndShowsMinutes()
        {
            // A 14:30 time on the last day of the range must still be included.
            Db.Exec("INSERT INTO delbrok_audit (auditid, txnnumber, firmnumber, txndate, formsubmittedtime, brokernumberprod_1, brokernumberev_1) VALUES " +
                "(5, 503, '1', '2026-03-31 14:30:00', '2026-03-31 14:30:00', 9, 9)");
            DataTable loTable = new Audit().getAuditDelBrokDevice(From, To, 0, "", Db.Common());

            // The form time is expected as day-month-year on a 12-hour clock, minutes shown,
            // without AM or PM.
            Assert.Equal("31-MAR-2026 02:30", (string)loTable.Select("TXNNUMBER = '503'")[0]["FORMSUBMITTEDTIME"]);
        }

        /// <summary>
        /// Blocks dated in March come out newest first: H2 (6 March) before H1 (5 March), and H3 in
        /// May is excluded. Operator 11 keeps only H1, since H2 has operator 12.
        /// </summary>
        [Theory]
        [InlineData("", new[] { "H2", "H1" })]
        [InlineData("11", new[] { "H1" })]
        public void NoDeliveryListsBlocksInRangeNewestFirst(string tcOperator, string[] taExpected)
        {
            var loLdcommon = Db.Common();
            DataTable loTable = new Audit().getAuditNoDelivery(From, To, tcOperator, loLdcommon);

            Assert.Equal("No of Records: " + taExpected.Length, loLdcommon.gcErrormessage);
            Assert.Equal(taExpected, loTable.Select().Select(r => (string)r["HRTNO"]));
            DataRow loH1 = loTable.Select("HRTNO = 'H1'")[0];
            // For H1, operator OP1 resolves through xv6sysopers, and the block count and entered
            // name come from the xv6hrtblock row whose personno is H1. CABLOCKED is expected to be
            // Y.
            Assert.Equal(("RAVI", 2m, "ZED", "Y"), ((string)loH1["O_USERNAME"], (decimal)loH1["I_H_BLOCKTIMES"], (string)loH1["I_H_BLOCKED_ENTEREDNAME"], (string)loH1["CABLOCKED"]));
        }

        [Fact]
        public void HrtEntryAuditTakesLatestFormGeneration()
        {
            var loLdcommon = Db.Common();
            DataSet loSet = new Audit().getHrtEntryAudit(loLdcommon, From, To, 1, "", 1);

            // H1 has two transactions, and GENERATED_DATE is taken from the later one: 6 March,
            // hour 10, minute 0, not 5 March at 9:30.
            Assert.Equal("No of Records: 2", loLdcommon.gcErrormessage);
            DataRow loH1 = loSet.Tables["Table"].Select("HRTNO = 'H1'")[0];
            // OPERATOR comes from xv6hrt; the forename comes from xv6nicmember by nic number, and
            // the balance code from xv6branch by branch code.
            Assert.Equal((new DateTime(2026, 3, 6, 10, 0, 0), "ANNA", "Jo", "BAL1"), ((DateTime)loH1["GENERATED_DATE"], (string)loH1["OPERATOR"], (string)loH1["NAME1"], (string)loH1["BALCODE"]));
        }

        /// <summary>
        /// Mode 0 matches the operator column of xv6hrt, where H2's operator gives H2. Mode 1
        /// matches the account name, where Acc One gives H1. The third case ignores the account and
        /// sets branch X1 with one sub-branch entry, which selects only H1's branch BR1. Distinct
        /// allows several rows per HRT number.
        /// </summary>
        [Theory]
        [InlineData(null, 0, 0, "BOB", "H2")]
        [InlineData(null, 0, 1, "Acc One", "H1")]
        [InlineData("X1", 1, 1, "", "H1")]
        public void HrtEntryAuditAccountOperatorAndBranchFilters(string tcBranchid, int tnIgnore, int tnAcctorOperator, string tcAccount, string tcExpected)
        {
            var loLdcommon = Db.Common();
            loLdcommon.gcBranchid = tcBranchid;
            loLdcommon.gnSubho = 1;
            loLdcommon.gaSubbranchho = new[] { "HO\\K1\\" };
            DataSet loSet = new Audit().getHrtEntryAudit(loLdcommon, From, To, tnAcctorOperator, tcAccount, tnIgnore);

            Assert.Equal(new[] { tcExpected }, loSet.Tables[0].Select().Select(r => (string)r["HRTNO"]).Distinct());
        }

        [Fact]
        public void ClosedConnectionReturnsNullWithMessage()
        {
            var loLdcommon = Db.Common();
            // The block and delivery-device reports answer a closed connection with Database not
            // connected; the no-delivery and entry reports answer with Database connection
            // failed!.
            loLdcommon.gcConn.Close();
            Assert.Null(new Audit().getHrtBlockAudit(loLdcommon, From, To, 1, "", 1));
            Assert.Equal("Database not connected", loLdcommon.gcErrormessage);

            loLdcommon = Db.Common();
            loLdcommon.gcConn.Close();
            Assert.Null(new Audit().getAuditDelBrokDevice(From, To, 0, "", loLdcommon));
            Assert.Equal("Database not connected", loLdcommon.gcErrormessage);

            loLdcommon = Db.Common();
            loLdcommon.gcConn.Close();
            Assert.Null(new Audit().getAuditNoDelivery(From, To, "", loLdcommon));
            Assert.Equal("Database connection failed!.", loLdcommon.gcErrormessage);

            loLdcommon = Db.Common();
            loLdcommon.gcConn.Close();
            Assert.Null(new Audit().getHrtEntryAudit(loLdcommon, From, To, 1, "", 1));
            Assert.Equal("Database connection failed!.", loLdcommon.gcErrormessage);
        }
    }
}
