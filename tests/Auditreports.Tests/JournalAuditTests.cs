// Tests of getAuditJournal (src/Audit.Journal.cs).
using System;
using System.Data;
using System.Linq;
using System.Text;
using Xunit;

namespace Auditreports.Tests
{
    /// <summary>
    /// Each test gets a fresh instance whose constructor clears and refills the five tables;
    /// Dispose empties them afterwards.
    /// </summary>
    public class JournalAuditTests : IDisposable
    {
        /// <summary>
        /// Record 104 falls after To; only the cross-month test widens the end to include it.
        /// </summary>
        private static readonly DateTime From = new DateTime(2026, 3, 1), To = new DateTime(2026, 3, 31);

        // Audit text is stored encrypted as DecryptText reads it: Base64 of its UTF-8 bytes.
        private static string Enc(string tcText) => Convert.ToBase64String(Encoding.UTF8.GetBytes(tcText));

        public JournalAuditTests()
        {
            Dispose();
            // Record 102 has branch_recordnumber 7 and is listed as voucher 7. Record 103 uses
            // nature 974 and plain, unencoded text, and record 104 lies after To. Record 101's
            // product vendor is not Base64, which lets the tests tell decoded columns from ones
            // passed through.
            Db.Exec("INSERT INTO operatormaster VALUES ('OP1', '" + Enc("RAVI") + "'), ('OP2', '" + Enc("MEERA") + "')",
                "INSERT INTO auditnaturemaster VALUES (1, 'ADD', 'Added', '" + Enc("WIN") + "'), (974, 'WS', 'Web call', 'LNX')",
                "INSERT INTO screenmaster VALUES (10, '" + Enc("Journal Voucher") + "')",
                "INSERT INTO usermaster VALUES ('G1')",
                "INSERT INTO auditmaster (auditdate, recorddate, recordnumber, branch_recordnumber, activitycode, dataorigin, financialyear, screencode, activity, operatorid, devicename, operatoripwan, operatorcode, firmnumber, branchcode, departmentunitcode, screenname, productvendor) VALUES " +
                "(oracle.date '2026-03-05 10:20:00', DATE '2026-03-05', 101, NULL, 1, 0, 2026, 10, '" + Enc("Saved") + "', 'G1', 'PC1', '" + Enc("10.0.0.1") + "', 'OP1', '1', 'B1', 'U1', 'JV', 'notbase64!'), " +
                "(oracle.date '2026-03-06 11:00:00', DATE '2026-03-06', 102, 7, 1, 2, 2026, 10, '" + Enc("Edited") + "', 'G2', 'PC2', '" + Enc("10.0.0.2") + "', 'OP2', '1', 'B2', 'U2', 'JV', NULL), " +
                "(oracle.date '2026-03-07 12:00:00', DATE '2026-03-07', 103, NULL, 974, 0, 2026, 10, 'x', 'G1', 'PC1', 'y', 'OP1', '1', 'B1', 'U1', 'JV', NULL), " +
                "(oracle.date '2026-05-01 09:00:00', DATE '2026-05-01', 104, NULL, 1, 0, 2026, 10, 'x', 'G1', 'PC1', 'y', 'OP1', '1', 'B1', 'U1', 'JV', NULL)");
        }

        public void Dispose()
        {
            Db.Exec("DELETE FROM operatormaster", "DELETE FROM auditnaturemaster", "DELETE FROM screenmaster", "DELETE FROM usermaster", "DELETE FROM auditmaster");
        }

        /// <summary>
        /// Reads the DATATABLEG table and joins the VOUCHERNO values in row order with commas, so
        /// assertions fix the order as well as the set.
        /// </summary>
        private static string Vouchers(DataSet loSet) => string.Join(",", loSet.Tables["DATATABLEG"].Rows.Cast<DataRow>().Select(r => Convert.ToString(r["VOUCHERNO"])));

        [Fact]
        public void WebserviceListsActivityOfAllOperators()
        {
            var loLdcommon = Db.Common();
            // The arguments after the dates are the ones OperatorVoucherAndDateFilters varies. The
            // values 1 and empty strings here leave every operator and voucher in.
            DataSet loSet = new Audit().getAuditJournal(loLdcommon, From, To, 1, "", 1, "", "", 0, 0, "WEBSERVICE");

            // Two records are counted, 101 and 102. Record 103 appears here only when the log is
            // restricted, and 104 is out of the period.
            Assert.Equal("MSG1057: No of records fetched: 2", loLdcommon.gcErrormessage);
            Assert.Equal("7,101", Vouchers(loSet));
            DataRow loRow = loSet.Tables[0].Rows[1];
            // VOUCHERDATE is day-month-year and AUDITDATE adds the time. USAGE and
            // SHORTDESCRIPTION come from nature 1, and HOST from the device name.
            Assert.Equal(("05-03-2026", "05-03-2026 10:20:00", "ADD", "Added", "JV", "PC1"), ((string)loRow["VOUCHERDATE"], (string)loRow["AUDITDATE"], (string)loRow["USAGE"], (string)loRow["SHORTDESCRIPTION"], (string)loRow["SCREENNAME"], (string)loRow["HOST"]));
        }

        [Fact]
        public void ClaimDecryptsTheTextAndAddsTheUnitVoucherNumber()
        {
            DataSet loSet = new Audit().getAuditJournal(Db.Common(), From, To, 1, "", 1, "", "", 0, 0, "CLAIM");

            DataRow loRow = loSet.Tables[0].Select("VOUCHERNO = 101").Single();
            // MENU, ACTIVITY, OPERATOR, SYSTEMIP and OSNAME come back decoded from Base64.
            // PRODUCTVENDOR, not valid Base64, comes back as stored. ADDITIONALINFO is the unit
            // code, a slash and the voucher number.
            Assert.Equal(("Journal Voucher", "Saved", "RAVI", "10.0.0.1", "WIN", "notbase64!", "U1/101"),
                ((string)loRow["MENU"], (string)loRow["ACTIVITY"], (string)loRow["OPERATOR"], (string)loRow["SYSTEMIP"], (string)loRow["OSNAME"], (string)loRow["PRODUCTVENDOR"], (string)loRow["ADDITIONALINFO"]));
            // Record 102 uses its branch number 7 in ADDITIONALINFO too.
            Assert.Equal("U2/7", (string)loSet.Tables[0].Select("VOUCHERNO = 7").Single()["ADDITIONALINFO"]);
            DataRow loPlain = loSet.Tables[0].Select("VOUCHERNO = 103").Single();
            // Record 103's text is not valid Base64 and is returned unchanged.
            Assert.Equal(("x", "y"), ((string)loPlain["ACTIVITY"], (string)loPlain["SYSTEMIP"]));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ClaimSortsByAuditDateAcrossMonths(bool tlRestrict)
        {
            var loLdcommon = Db.Common();
            loLdcommon.glRestrictAuditlogofLDBO = tlRestrict;
            // Widening To picks up 104, and the rows come newest first by audit date whether or
            // not the log is restricted.
            Assert.Equal("104,103,7,101", Vouchers(new Audit().getAuditJournal(loLdcommon, From, new DateTime(2026, 5, 31), 1, "", 1, "", "", 0, 0, "CLAIM")));
        }

        [Fact]
        public void BranchAmendmentOperatorGroupSortsByOperator()
        {
            // Record 105 leaves the screen, branch and unit columns null and is by OP2, dated
            // later than 102.
            Db.Exec("INSERT INTO auditmaster (auditdate, recorddate, recordnumber, activitycode, dataorigin, financialyear, activity, operatorcode, firmnumber) VALUES " +
                "(oracle.date '2026-03-08 09:00:00', DATE '2026-03-08', 105, 1, 0, 2026, 'z', 'OP2', '1')");
            var loLdcommon = Db.Common();
            loLdcommon.gnFinancialyear = 2026;
            // With 3 as the tenth argument, only the head of the list is checked: 105 must lead.
            // gnFinancialyear is set to the rows' year 2026.
            Assert.StartsWith("105,", Vouchers(new Audit().getAuditJournal(loLdcommon, From, To, 1, "", 1, "", "", 0, 3, "BranchAmendment")));
        }

        [Theory]
        [InlineData("WEBSERVICE", 0, "OP2|OP9", 1, 0, "7")]
        [InlineData("CLAIM", 1, "", 0, 0, "103,7,101")]
        [InlineData("CLAIM", 1, "", 0, 1, "101")]
        [InlineData("BranchAmendment", 1, "", 0, 0, "101,103")]
        [InlineData("BranchAmendment", 0, "OP1", 0, 1, "101")]
        public void OperatorVoucherAndDateFilters(string tcOperation, int tnOperator, string tcOperators, int tnVoucher, int tnVoucherDate, string tcExpected)
        {
            var loLdcommon = Db.Common();
            loLdcommon.gnFinancialyear = 2026;
            // The voucher bounds are "100" to "199", or "100" to "101" when tnVoucherDate is 1.
            // Record 102 passes them on its record number although it is listed as 7. In case one
            // only OP2's record 7 is kept, since OP9 has no rows. BranchAmendment leaves record
            // 102 out.
            DataSet loSet = new Audit().getAuditJournal(loLdcommon, From, To, tnOperator, tcOperators, tnVoucher, "100", tnVoucherDate == 1 ? "101" : "199", tnVoucherDate, 2, tcOperation);

            Assert.Equal(tcExpected, Vouchers(loSet));
        }

        [Fact]
        public void RestrictedLogJoinsBothOriginsSortedByActivity()
        {
            var loLdcommon = Db.Common();
            loLdcommon.glRestrictAuditlogofLDBO = true;
            // Record 103 appears in the WEBSERVICE list only with the restricted flag.
            Assert.Equal("7,101,103", Vouchers(new Audit().getAuditJournal(loLdcommon, From, To, 1, "", 1, "", "", 0, 0, "WEBSERVICE")));
        }

        [Fact]
        public void BranchFilterKeepsTheSubBranchesOrTheBranch()
        {
            var loLdcommon = Db.Common();
            // With gnSubho 1 the sub-branch list decides, so only B2's record 7 stays; B9 has no
            // rows.
            loLdcommon.gcBranchid = "(B)";
            loLdcommon.gnSubho = 1;
            loLdcommon.gaSubbranchho = new[] { "B2", "B9" };
            Assert.Equal("7", Vouchers(new Audit().getAuditJournal(loLdcommon, From, To, 1, "", 1, "", "", 0, 0, "WEBSERVICE")));

            loLdcommon = Db.Common();
            loLdcommon.gcBranchid = "(B)";
            // Without sub-branches, the single branch code B1 keeps records 101 and 103.
            loLdcommon.gcBranchcode = "B1";
            Assert.Equal("103,101", Vouchers(new Audit().getAuditJournal(loLdcommon, From, To, 0, "OP1|OP2", 1, "", "", 0, 0, "CLAIM")));
        }

        [Fact]
        public void ClosedConnectionOrUnknownOperationReturnsNull()
        {
            var loLdcommon = Db.Common();
            loLdcommon.gcConn.Close();
            Assert.Null(new Audit().getAuditJournal(loLdcommon, From, To, 1, "", 1, "", "", 0, 0, "CLAIM"));
            Assert.Equal("ERR1001: Connection Failed", loLdcommon.gcErrormessage);

            loLdcommon = Db.Common();
            // OTHER is not an operation the method accepts: it returns null with an SP0001 message
            // whose tail is not checked.
            Assert.Null(new Audit().getAuditJournal(loLdcommon, From, To, 1, "", 1, "", "", 0, 0, "OTHER"));
            Assert.StartsWith("SP0001: Error in : ", loLdcommon.gcErrormessage);
        }
    }
}
