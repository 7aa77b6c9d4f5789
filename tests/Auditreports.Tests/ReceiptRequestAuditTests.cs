// Tests of AuditReceiptRequest (src/Audit.ReceiptRequest.cs).
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Auditreports.Tests
{
    /// <summary>
    /// xUnit builds a fresh instance for every test and calls Dispose after it. So each test starts
    /// from the rows seeded here and leaves the three tables empty.
    /// </summary>
    public class ReceiptRequestAuditTests : IDisposable
    {
        private static readonly DateTime From = new DateTime(2026, 3, 1), To = new DateTime(2026, 3, 31);

        public ReceiptRequestAuditTests()
        {
            // Clearing before inserting drops rows a previous run left behind if it stopped before
            // Dispose. Without it the inserts would add to stale rows and the counts asserted
            // below would drift.
            Dispose();
            // Both audit_master rows belong to firm 1, and the first test expects LOCATION_NUMBER
            // from the 'PA' row. Of the four receipts, the first test expects only the first two:
            // the posted one narrated as the next source and the unposted fourth are both left
            // out.
            Db.Exec("INSERT INTO audit_master VALUES ('1', 'PA', 'LOC7', '1', '2', '3', '4', 6, 3), ('1', 'XX', 'LOC9', '9', '9', '9', '9', 6, 3)",
                "INSERT INTO coa VALUES ('1', '2', '3', '4', 0, 1, NULL, 'L4-1234', 'CC-HDR'), ('1', '2', '3', '4', 11, 0, '011', 'L4-CASH', 'SRC-CASH')",
                "INSERT INTO receipt (rt_trntype, rt_firmnumber, rt_transdate, rt_posted, prt_transdate, prt_tick_code, prt_narration, prt_bookno, prt_amt, prt_locnum, prt_userid, operator_id, numvalue, payment_analysis, cash_dtl, chq_dtl) VALUES " +
                "('OR', '1', DATE '2026-03-05', 1, DATE '2026-03-05', 'T1', 'Cash in', 'BK1', 500, 1, 'RAVI', 'RAVI', 1, 'CASH', 11, NULL), " +
                "('OA', '1', DATE '2026-03-06', 1, DATE '2026-03-06', 'T2', 'Cheque in', 'BK2', 300, 2, 'MEERA', 'MEERA', 0, 'CHEQUE', NULL, 12), " +
                "('OR', '1', DATE '2026-03-07', 1, DATE '2026-03-07', 'T3', 'Next source', 'BK3', 200, 3, 'RAVI', 'RAVI', 1, 'CASH', 11, NULL), " +
                "('OR', '1', DATE '2026-03-08', 0, DATE '2026-03-08', 'T4', 'Unposted', 'BK4', 100, 0, 'RAVI', 'RAVI', 1, 'CASH', 11, NULL)");
        }

        public void Dispose()
        {
            Db.Exec("DELETE FROM audit_master", "DELETE FROM coa", "DELETE FROM receipt");
        }

        [Fact]
        public void ReceiptsOfTheFirstSourceWithTheirAccounts()
        {
            var loLdcommon = Db.Common();
            // An empty operator with flag 0 applies no operator filter here, so receipts of both
            // operators come back.
            DataTable loTable = new Audit().AuditReceiptRequest(loLdcommon, From, To, "", 0);

            // The message carries the row count, so it has to agree with the two tickets checked
            // next.
            Assert.Equal("Number of records fetched 2", loLdcommon.gcErrormessage);
            Assert.Equal(new[] { "T1", "T2" }, loTable.Rows.Cast<DataRow>().Select(r => (string)r["DR_ADDITIONAL_ANALYSIS1"]).OrderBy(c => c));
            DataRow loRow = loTable.Select("DR_ADDITIONAL_ANALYSIS1 = 'T1'").Single();
            // The ticket code lands in DR_ADDITIONAL_ANALYSIS1. TRANS_DATE comes back as a
            // day/month/year string. The debit and credit sides both carry the coa header code and
            // cost centre, with DR_ANALYSIS 0.
            Assert.Equal(("05/03/2026", "L4-1234", "CC-HDR", 0m, "L4-1234", "CC-HDR"), ((string)loRow["TRANS_DATE"], (string)loRow["DR_CODE"], (string)loRow["DR_COST_CENTRE"], (decimal)loRow["DR_ANALYSIS"], (string)loRow["CR_CODE"], (string)loRow["CR_COST_CENTRE"]));
            Assert.Equal((500m, "RAVI", "LOC7", "BK1"), ((decimal)loRow["LOCAL_VALUE"], (string)loRow["INITATOR"], (string)loRow["LOCATION_NUMBER"], (string)loRow["BOOK_NO"]));
            // After a successful fetch the method is expected to leave gcConn null.
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void OperatorFilterKeepsOneOperator()
        {
            // Passing the second operator's id with flag 1 keeps only that operator's cheque
            // receipt.
            DataTable loTable = new Audit().AuditReceiptRequest(Db.Common(), From, To, "MEERA", 1);
            Assert.Equal("Cheque in", (string)Assert.Single(loTable.Rows.Cast<DataRow>())["NARRATION"]);
        }

        [Fact]
        public void ClosedConnectionReturnsNullWithMessage()
        {
            var loLdcommon = Db.Common();
            // Closing the connection first drives the method down its connection check instead of
            // into a query.
            loLdcommon.gcConn.Close();
            // That path is expected to return null rather than throw, and to put its message in
            // gcErrormessage.
            Assert.Null(new Audit().AuditReceiptRequest(loLdcommon, From, To, "", 0));
            Assert.Equal("Database connection is closed,please connect database.", loLdcommon.gcErrormessage);
        }
    }
}
