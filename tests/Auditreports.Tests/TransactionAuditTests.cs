// Tests of getAuditTransaction (src/Audit.Transaction.cs).
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Auditreports.Tests
{
    /// <summary>
    /// Each test gets a new instance: the constructor seeds the ten ldbo tables and Dispose clears
    /// them.
    /// </summary>
    public class TransactionAuditTests : IDisposable
    {
        private static readonly DateTime From = new DateTime(2026, 3, 1), To = new DateTime(2026, 3, 31);

        public TransactionAuditTests()
        {
            Dispose();
            // Only transactions 11 and 12 fall in the default run. Transaction 13 is outside the
            // period and 14 belongs to firm 2. Transaction 12 is an OTC, agency trade whose two
            // brokers are both BK1. Product data exists only for 11, the XML extend field only for
            // 12, and open-account and transit-link rows only for A001. beusersecurity ties H1 to
            // the test user.
            Db.Exec("INSERT INTO ldbo.vwbereportjournal (account1, account2, product1, product2, exchange, firmnumber, broker1, broker2, transactionno, tradedate, lvnseq, statementtype, statementno, qty1, qty2, direction, open_qty1, open_qty2, open_amt, accountname, agencytrade) VALUES " +
                "('A001', 'S1', 'P1', 'P1B', 'XNSE', '1', 'BK1', 'BK2', 11, DATE '2026-03-05', 1, 'ST', '7', 10, 0, 'Q', 5, 0, 0, 'Alpha account', 'N'), " +
                "('A002', 'S2', 'P2', 'P2B', 'OTC1', '1', 'BK1', 'BK1', 12, DATE '2026-03-06', 2, 'OT', '9', 0, 3, 'R', 0, 0, 0, 'Beta account', 'Y'), " +
                "('A001', 'S1', 'P1', 'P1B', 'XNSE', '1', 'BK1', 'BK2', 13, DATE '2026-04-10', 3, 'ST', '7', 1, 0, 'Q', 5, 0, 0, 'Alpha account', 'N'), " +
                "('A001', 'S1', 'P1', 'P1B', 'XNSE', '2', 'BK1', 'BK2', 14, DATE '2026-03-07', 4, 'ST', '7', 1, 0, 'Q', 5, 0, 0, 'Alpha account', 'N')",
                "INSERT INTO ldbo.cebroker VALUES ('BK1', 'Broker One'), ('BK2', 'Link Broker Two')",
                "INSERT INTO ldbo.beprodinfotrn (transactionno, tradeext1fill, actualprodcode, bourseprodcode) VALUES (11, 'E1', 501, 601)",
                "INSERT INTO ldbo.beprodinfo VALUES ('P1', 'Product one')",
                "INSERT INTO ldbo.beaccountopen VALUES ('A001', 'ST', '7')",
                "INSERT INTO ldbo.censgeneraldatatrn VALUES (12, 'TRN', 'TRANSACTION.DAT', '<VUTRN_XMLDATA><VUTRN_EXTENDFIELD2>OTC-X</VUTRN_EXTENDFIELD2></VUTRN_XMLDATA>')",
                "INSERT INTO ldbo.vwbetransitlink VALUES ('XNSE', 'P1', 'A001', 'S1', 'ST', '7', 0, 'Q', 4, 0), ('XNSE', 'P1', 'A001', 'S1', 'ST', '7', 0, 'R', 0, 3), ('XNSE', 'P1', 'A001', 'S1', 'ST', '7', 11, 'Q', 10, 0)",
                "INSERT INTO ldbo.cecontrol VALUES ('SPC')",
                "INSERT INTO ldbo.beaccountreport VALUES ('A001', 'E', 'H', '1'), ('A002', 'E', 'H', '2'), ('A001', 'P', 'H', '1')",
                "INSERT INTO ldbo.beusersecurity VALUES ('H1', '" + Db.User + "')");
        }

        public void Dispose()
        {
            Db.Exec("DELETE FROM ldbo.vwbereportjournal", "DELETE FROM ldbo.cebroker", "DELETE FROM ldbo.beprodinfotrn", "DELETE FROM ldbo.beprodinfo", "DELETE FROM ldbo.beaccountopen",
                "DELETE FROM ldbo.censgeneraldatatrn", "DELETE FROM ldbo.vwbetransitlink", "DELETE FROM ldbo.cecontrol", "DELETE FROM ldbo.beaccountreport", "DELETE FROM ldbo.beusersecurity");
        }

        /// <summary>
        /// This wraps getAuditTransaction with the fixed period, 0 as the fourth argument and empty
        /// trailing strings. The defaults mean no account fragment, ignore flag 1 and mode 1.
        /// </summary>
        private static DataSet Run(Ldcommon.ldclasslibrary toLdcommon, string tcAccountFilter = "", int tnIgnoreacctopname = 1, int tnAcctorOperator = 1)
        {
            return new Audit().getAuditTransaction(toLdcommon, From, To, 0, tcAccountFilter, tnIgnoreacctopname, tnAcctorOperator, "", "", "", "");
        }

        /// <summary>
        /// PARTIES are read in returned order without sorting, so these assertions also check row
        /// order.
        /// </summary>
        private static string[] Parties(DataSet toSet) => toSet.Tables["vwReportJournal"].Rows.Cast<DataRow>().Select(r => (string)r["PARTIES"]).ToArray();

        [Fact]
        public void JournalOfFirmAndPeriodWithBrokersProductsAndBalance()
        {
            var loLdcommon = Db.Common();
            DataSet loSet = Run(loLdcommon);

            // Each audit method words its count message differently; this one is "No.of Records:
            // n".
            Assert.Equal("No.of Records: 2", loLdcommon.gcErrormessage);
            Assert.Equal(new[] { "A001", "A002" }, Parties(loSet));
            DataRow loTrade = loSet.Tables[0].Rows[0], loOtc = loSet.Tables[0].Rows[1];
            // For the exchange trade, NAME is broker1's name, while ACCOUNTNAME holds the link
            // broker's name rather than the account name. OPENTRAN joins statementtype and
            // statementno with ';'. ACTUALPRODCODE comes back as the string "501", although it was
            // seeded as a number.
            Assert.Equal(("Broker One", "Link Broker Two", "ST;7", "E1", "501", "Product one", "SPC"), ((string)loTrade["NAME"], (string)loTrade["ACCOUNTNAME"], (string)loTrade["OPENTRAN"],
                (string)loTrade["TRADEEXT1FILL"], (string)loTrade["ACTUALPRODCODE"], (string)loTrade["PRODUCTDESC2"], (string)loTrade["DEFSET"]));
            // The expected -7 depends on the vwbetransitlink rows, which are seeded only for this
            // account.
            Assert.Equal(-7m, (decimal)loTrade["PORTFOLIOBAL"]);
            // For the OTC trade, ACCOUNTNAME is the account's own name. TRADEEXT1FILL comes from
            // the XML extend field, and BOURSEPRODCODE is statementtype followed by statementno
            // with no separator. With no beprodinfotrn row, ACTUALPRODCODE is DBNull.
            Assert.Equal(("Beta account", "OTC-X", "OT9", DBNull.Value), ((string)loOtc["ACCOUNTNAME"], (string)loOtc["TRADEEXT1FILL"], (string)loOtc["BOURSEPRODCODE"], loOtc["ACTUALPRODCODE"]));
            Assert.Null(loLdcommon.gcConn);
        }

        [Theory]
        [InlineData(1, new[] { "A001" })]
        [InlineData(2, new[] { "A001", "A002" })]
        public void AccountFilterFragmentOnOpenPositionsOrReportAccounts(int tnAcctorOperator, string[] taExpected)
        {
            // The fragment is passed as SQL text with ignore flag 0. Mode 1 keeps only A001, the
            // one account with open-position rows. Mode 2 keeps both, since both have
            // beaccountreport rows.
            Assert.Equal(taExpected, Parties(Run(Db.Common(), "account1 like 'A00%'", 0, tnAcctorOperator)));
        }

        [Fact]
        public void RestrictedLogKeepsUserAndAgencyTradesSortedByTradeDate()
        {
            // A003 is in period and firm 1, not an agency trade, and has no beaccountreport row.
            // With the restriction set it is expected to drop out while A001 and A002 stay in
            // trade-date order.
            Db.Exec("INSERT INTO ldbo.vwbereportjournal (account1, account2, exchange, firmnumber, broker1, broker2, transactionno, tradedate, lvnseq, agencytrade) VALUES " +
                "('A003', 'S3', 'XNSE', '1', 'BK1', 'BK2', 15, DATE '2026-03-08', 5, 'N')");
            var loLdcommon = Db.Common();
            loLdcommon.glRestrictAuditlogofLDBO = true;
            Assert.Equal(new[] { "A001", "A002" }, Parties(Run(loLdcommon)));
        }

        [Theory]
        [InlineData(0, new string[0], new[] { "A002" })]
        [InlineData(1, new[] { "BK1", "BK2" }, new[] { "A001", "A002" })]
        [InlineData(1, new[] { "BK1", "" }, new[] { "A002" })]
        public void BranchFilterOnBrokerAndLinkBroker(int tnSubho, string[] taSubbranchho, string[] taExpected)
        {
            // gnSubho 0 keeps only A002, whose broker and link broker both equal gcBranchcode BK1.
            // With a sub-branch list, a row needs both brokers in the list. So {BK1, BK2} keeps
            // both rows, while {BK1, ""} loses A001, because its link broker BK2 is missing and
            // the empty entry matches neither broker.
            var loLdcommon = Db.Common();
            loLdcommon.gcBranchid = "A01";
            loLdcommon.gcBranchcode = "BK1";
            loLdcommon.gnSubho = tnSubho;
            loLdcommon.gaSubbranchho = taSubbranchho;
            Assert.Equal(taExpected, Parties(Run(loLdcommon)));
        }

        [Fact]
        public void SubBranchRelationshipFilterOnAccount()
        {
            var loLdcommon = Db.Common();
            loLdcommon.gcBranchid = "A01";
            loLdcommon.gnSubho = 1;
            loLdcommon.gaSubbranchho = new[] { "BK1", "BK2" };
            // The relationship filter then narrows by account, so only A001 survives, even though
            // both brokers are allowed.
            loLdcommon.gnRelationshipfilter = 1;
            loLdcommon.gaSubbranchcode = new[] { "A001" };
            Assert.Equal(new[] { "A001" }, Parties(Run(loLdcommon)));
        }

        [Fact]
        public void ClosedConnectionReturnsNullWithMessage()
        {
            var loLdcommon = Db.Common();
            loLdcommon.gcConn.Close();
            // This method reports a closed connection as "Connection error." and returns null.
            Assert.Null(Run(loLdcommon));
            Assert.Equal("Connection error.", loLdcommon.gcErrormessage);
        }
    }
}
