// Tests of AuditBranchmismatch (src/Audit.Branchmismatch.cs).
using System;
using System.Data;
using Xunit;

namespace Auditreports.Tests
{
    /// <summary>
    /// The same receipt data goes into both the rmdox and rmhub schemas. Only the customer name
    /// differs, so each schema yields one row that can be told apart. The expected order puts the
    /// hub row first.
    /// </summary>
    public class BranchMismatchAuditTests : IDisposable
    {
        public BranchMismatchAuditTests()
        {
            // Data from an earlier run is removed first, so the record count is exact.
            Dispose();
            // C1 (both halves): booking receipt BKG (a mode), wallet UDVC 100 on A1, adjustment IFAM 300 on A2: 100 + 100 - 300 + 100 = 0 on A1.
            Db.Exec("INSERT INTO rmdox.tbmode VALUES ('BKG', 'B'), ('ZBK', 'B')",
                "INSERT INTO rmdox.mtform VALUES ('F1', 'Inward Receipt', 'N'), ('F2', 'Inward Receipt', 'Y')",
                "INSERT INTO rmdox.mtcust VALUES ('C1', 'Chennai')",
                "INSERT INTO rmdox.mtgr VALUES ('BKG000001', localtimestamp, 'C1', 'A1', NULL, 'F1', 0, 'Y'), ('UDVC-7000002', localtimestamp, 'C1', 'A1', 5, 'F2', 100, 'Y'), " +
                "('IFAM000003', localtimestamp, 'C1', 'A2', 5, 'F2', 300, 'Y'), ('BKG000004', localtimestamp - interval '60 days', 'C1', 'A1', 5, 'F1', 0, 'Y')",
                "INSERT INTO rmhub.tbmode SELECT * FROM rmdox.tbmode", "INSERT INTO rmhub.mtform SELECT * FROM rmdox.mtform",
                "INSERT INTO rmhub.mtcust VALUES ('C1', 'Chennai hub')", "INSERT INTO rmhub.mtgr SELECT * FROM rmdox.mtgr");
        }

        public void Dispose()
        {
            // Both schemas are emptied. In each, the receipt rows go before the form, mode and
            // customer rows they name.
            foreach (string lcSchema in new[] { "rmdox", "rmhub" })
                Db.Exec("DELETE FROM " + lcSchema + ".mtgr", "DELETE FROM " + lcSchema + ".mtform", "DELETE FROM " + lcSchema + ".tbmode", "DELETE FROM " + lcSchema + ".mtcust");
        }

        [Fact]
        public void ReceiptsWhoseBranchAmountsNetToZero()
        {
            var loLdcommon = Db.Common();
            DataTable loTable = new Audit().AuditBranchmismatch(loLdcommon);

            // Two records: BKG000001 once per schema. BKG000004 is dated 60 days back and is not
            // reported, and the UDVC and IFAM rows do not appear as receipts of their own.
            Assert.Equal("Total Record(s) : 2", loLdcommon.gcErrormessage);
            // BRCD tells the schemas apart: HBRAC goes with the hub customer name.
            Assert.Equal(("HBRAC", "Chennai hub"), ((string)loTable.Rows[0]["BRCD"], (string)loTable.Rows[0]["BOOKING_BRANCHNAME"]));
            DataRow loRow = loTable.Rows[1];
            // The receipt's own amount is 0, but BOOKING_AMT is expected to be 100. MTCR is 0, and
            // the document term comes from form F1.
            Assert.Equal(("BKG000001", "OBRAC", "C1", 100m, "Chennai", 0m, "Inward Receipt"), ((string)loRow["GRRCPT_NO"], (string)loRow["BRCD"], (string)loRow["BOOKING_BRANCH"],
                (decimal)loRow["BOOKING_AMT"], (string)loRow["BOOKING_BRANCHNAME"], (decimal)loRow["MTCR"], (string)loRow["DOCUMENT_TERM"]));
        }

        [Fact]
        public void ClosedConnectionReturnsNullWithMessage()
        {
            var loLdcommon = Db.Common();
            // The message is expected to be 102 followed by gcString19, so the text after the code
            // comes from the common object.
            loLdcommon.gcString19 = " Connection closed";
            loLdcommon.gcConn.Close();
            Assert.Null(new Audit().AuditBranchmismatch(loLdcommon));
            Assert.Equal("102 Connection closed", loLdcommon.gcErrormessage);
        }
    }
}
