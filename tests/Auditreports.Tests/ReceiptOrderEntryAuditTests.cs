// Tests of getAuditAccEdit (src/Audit.AccEdit.cs) and getAuditOffOrderentry (src/Audit.OffOrderentry.cs).
using System;
using System.Data;
using Xunit;

namespace Auditreports.Tests
{
    /// <summary>
    /// Each test refills the customer, receipt and order tables from the constructor, and Dispose
    /// clears them afterwards.
    /// </summary>
    public class ReceiptOrderEntryAuditTests : IDisposable
    {
        private static readonly DateTime From = new DateTime(2026, 3, 1), To = new DateTime(2026, 3, 31);

        public ReceiptOrderEntryAuditTests()
        {
            Dispose();
            // Only C1 has personal, address, branch and introducer rows. RC1 and the vhac_rct_mast
            // receipt RC3 carry an add-on date and number, RC2 has neither, and RC9 belongs to
            // firm 2. In bdhp_srats_dc the second row has jvpost_flag 1 and the third has no ref1.
            Db.Exec("INSERT INTO fn_cust_mast (firmnumber, branchcode, customerid, acctname, parentacctcode, agent_id, cur_cus_id, relationshipid, cancelled) VALUES " +
                "('1', 'BR1', 'C1', 'Ravi Kumar', 'P001', 'AG1', 'S1', 'R1', 'N'), ('1', 'BR2', 'C2', 'Meera Shah', 'P002', 'AG1', 'S2', 'R2', 'N')",
                "INSERT INTO fn_cust_pers (firmnumber, customerid, mobileno, dralloamt, drintamt) VALUES ('1', 'C1', '9000', 10, 5)",
                "INSERT INTO ag_pers_addr VALUES ('1', 'C1', 'S1', 'P', '12 MG Road', 'Pune')",
                "INSERT INTO br_branch VALUES ('1', 'BR1', 'Pune Branch')",
                "INSERT INTO ac_dealer VALUES ('1', 'AG1', 'Dealer One'), ('1', 'IN1', 'Intro One')",
                "INSERT INTO ac_intro_rel VALUES ('1', 'C1', 'R1', 'IN1')",
                "INSERT INTO ac_rct_mast (firmnumber, customerid, rectype, rctno, orddate, adddon_date, adddon_no, status, postamt) VALUES " +
                "('1', 'C1', 'R', 'RC1', DATE '2026-03-05', DATE '2026-03-06', 'V1', 'OK', 500), ('1', 'C2', 'R', 'RC2', DATE '2026-03-07', NULL, NULL, 'OK', 600), " +
                "('2', 'C1', 'R', 'RC9', DATE '2026-03-05', DATE '2026-03-06', 'V9', 'OK', 900)",
                "INSERT INTO vhac_rct_mast (firmnumber, customerid, rectype, rctno, orddate, adddon_date, adddon_no, status, postamt) VALUES " +
                "('1', 'C2', 'R', 'RC3', DATE '2026-03-08', DATE '2026-03-09', 'V3', 'OK', 700)",
                "INSERT INTO dba_ar_appmasterview VALUES ('1', 'A1', 'T1', 'Asha', 'H1', 'Sup A', 'K1', '98'), ('1', 'A2', 'T2', 'Bala', 'H2', 'Sup B', 'K2', '97')",
                "INSERT INTO appacctxn.bdbdlmaster VALUES ('R1', 'Ref One'), ('O1', 'Other One')",
                "INSERT INTO sgrdata.bdhp_srats_dc (firmnumber, acccode, acctopname, pn_ho, post_date, ref1, account, jvpost_flag, save_price) VALUES " +
                "('1', 'A1', 'Asha', 'H1', DATE '2026-03-05', 'R1', 'O1', 0, 10), ('1', 'A2', 'Bala', 'H2', DATE '2026-03-06', 'R1', 'O1', 1, 20), " +
                "('1', 'A2', 'Bala', 'H2', DATE '2026-03-07', NULL, 'O1', 0, 30)");
        }

        public void Dispose()
        {
            Db.Exec("DELETE FROM fn_cust_mast", "DELETE FROM fn_cust_pers", "DELETE FROM ag_pers_addr", "DELETE FROM br_branch", "DELETE FROM ac_dealer",
                "DELETE FROM ac_intro_rel", "DELETE FROM ac_rct_mast", "DELETE FROM vhac_rct_mast", "DELETE FROM dba_ar_appmasterview",
                "DELETE FROM appacctxn.bdbdlmaster", "DELETE FROM sgrdata.bdhp_srats_dc");
        }

        [Fact]
        public void AccEditListsEditedReceiptsOfBothTablesWithNames()
        {
            var loLdcommon = Db.Common();
            // The edit report returns a DataSet whose rows sit in the completeddata table.
            DataTable loTable = new Audit().getAuditAccEdit(loLdcommon, From, To, 1, "", 1).Tables["completeddata"];

            // The row count 2 follows the message text directly.
            Assert.Equal("Sucessfully Accessed2", loLdcommon.gcErrormessage);
            // RC2, with no add-on date, and firm 2's RC9 are not listed; RC3 comes from the second
            // receipt table.
            Assert.Equal(new[] { "RC1", "RC3" }, Array.ConvertAll(loTable.Select(), r => (string)r["RECEIPTNO"]));
            DataRow loRow = loTable.Rows[0];
            // CHARGEAMOUNT is C1's 10 + 5 from fn_cust_pers, and PERMANENTADDR joins the two
            // address lines with a space. CORRESPONDADDR is a single space, with only a 'P'
            // address row stored, and VOUCHERNO is the add-on number.
            Assert.Equal(("Pune Branch", "Intro One", "Dealer One", 15m, "12 MG Road Pune", " ", "V1"), ((string)loRow["BRANCHNAME"], (string)loRow["INTRODUNAME"],
                (string)loRow["DEALERNAME"], (decimal)loRow["CHARGEAMOUNT"], (string)loRow["PERMANENTADDR"], (string)loRow["CORRESPONDADDR"], (string)loRow["VOUCHERNO"]));
        }

        /// <summary>
        /// The name pattern matches only C1: flag 1 keeps C1's RC1 and flag 2 keeps the other
        /// customer's RC3. With the next argument 1 the pattern no longer narrows the list, and the
        /// sub-branch list BR2 keeps RC3 alone.
        /// </summary>
        [Theory]
        [InlineData(1, 0, null, "RC1")]
        [InlineData(2, 0, null, "RC3")]
        [InlineData(1, 1, "BR2", "RC3")]
        public void AccEditNameAndBranchFilters(int tnAcctorOperator, int tnIgnore, string tcSubbranch, string tcExpected)
        {
            var loLdcommon = Db.Common();
            if (tcSubbranch != null) { loLdcommon.gcBranchid = "G1"; loLdcommon.gnSubho = 1; loLdcommon.gaSubbranchho = new[] { tcSubbranch }; }
            DataTable loTable = new Audit().getAuditAccEdit(loLdcommon, From, To, tnAcctorOperator, "Ravi*", tnIgnore).Tables[0];

            Assert.Equal(tcExpected, (string)Assert.Single(loTable.Select())["RECEIPTNO"]);
        }

        [Fact]
        public void OffOrderentryFillsTheMainCursorOfUnpostedEntries()
        {
            var loLdcommon = Db.Common();
            // The off-order report returns its rows in the table named "table".
            DataTable loTable = new Audit().getAuditOffOrderentry(loLdcommon, From, To, "", 1).Tables["table"];

            Assert.Equal("Rows : 2", loLdcommon.gcErrormessage);
            // The second entry, with jvpost_flag 1, is left out; the third is kept though its ref1
            // is null.
            Assert.Equal(new[] { 10m, 30m }, Array.ConvertAll(loTable.Select(), r => (decimal)r["SAVE_PRICE"]));
            // ACCACCTOPNAME is looked up from ref1 R1, and OTHACCTOPNAME from account O1 in
            // bdbdlmaster. SUP_ACCTOPNAME comes from the app master view row of A1.
            Assert.Equal(("Asha", "Ref One", "Other One", "Sup A"), ((string)loTable.Rows[0]["ACCTOPNAME"], (string)loTable.Rows[0]["ACCACCTOPNAME"],
                (string)loTable.Rows[0]["OTHACCTOPNAME"], (string)loTable.Rows[0]["SUP_ACCTOPNAME"]));
        }

        /// <summary>
        /// "Ba*" matches account A2's name, whose only unposted entry is 30. "*" matches every
        /// name, and the branch code H1 then keeps A1's 10.
        /// </summary>
        [Theory]
        [InlineData("Ba*", null, 30)]
        [InlineData("*", "H1", 10)]
        public void OffOrderentryNameAndBranchFilters(string tcAccount, string tcBranchcode, int tnExpected)
        {
            var loLdcommon = Db.Common();
            if (tcBranchcode != null) { loLdcommon.gcBranchid = "-5"; loLdcommon.gcBranchcode = tcBranchcode; }
            DataTable loTable = new Audit().getAuditOffOrderentry(loLdcommon, From, To, tcAccount, 0).Tables[0];

            Assert.Equal(tnExpected, (int)(decimal)Assert.Single(loTable.Select())["SAVE_PRICE"]);
        }

        [Fact]
        public void ClosedConnectionReturnsNullWithMessage()
        {
            var loLdcommon = Db.Common();
            loLdcommon.gcConn.Close();
            Assert.Null(new Audit().getAuditAccEdit(loLdcommon, From, To, 1, "", 1));
            // Each report has its own wording for a closed connection.
            Assert.Equal("In the Edit Receipt and Voucher for Editing,the database connection is not open.", loLdcommon.gcErrormessage);

            loLdcommon = Db.Common();
            loLdcommon.gcConn.Close();
            Assert.Null(new Audit().getAuditOffOrderentry(loLdcommon, From, To, "", 1));
            Assert.Equal("Database connection is not open.", loLdcommon.gcErrormessage);
        }
    }
}
