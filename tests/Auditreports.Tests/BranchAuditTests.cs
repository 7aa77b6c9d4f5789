// Tests of AuditBranch (src/Audit.Branch.cs).
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Auditreports.Tests
{
    /// <summary>
    /// Each test gets fresh rows in the staff, audit-log and report tables and runs AuditBranch
    /// over March. xUnit builds a new instance for each test and disposes it afterwards, so the
    /// rows are deleted again after every test.
    /// </summary>
    public class BranchAuditTests : IDisposable
    {
        /// <summary>
        /// The range is inclusive of both ends. R2, stamped 23:59:59 on 31 March, is expected in
        /// the results, and R4, on 1 April, is not.
        /// </summary>
        private static readonly DateTime From = new DateTime(2026, 3, 1), To = new DateTime(2026, 3, 31);

        public BranchAuditTests()
        {
            // Rows left over from an aborted run are cleared first, so the expected row lists are
            // exact.
            Dispose();
            // R3 carries firm number 2 and no test expects it. The two ldb_report rows, under
            // operator U9, appear only when the LDBO restriction flag is on.
            Db.Exec("INSERT INTO ldb_effected_staff VALUES ('U1', 'Ravi Rao'), ('U2', 'Meera K')",
                "INSERT INTO ldb_audit_log (date_time, operator, operation, company, branch, reg_no, cus_name, firm_number) VALUES " +
                "(TIMESTAMP '2026-03-05 00:00:00', 'U1', 'ADD', 'Alpha Ltd', 'B1', 'R1', 'Cust A', '1'), (TIMESTAMP '2026-03-31 23:59:59', 'U2', 'EDIT', 'Beta Ltd', 'B2', 'R2', 'Cust B', '1'), " +
                "(DATE '2026-03-10', 'U1', 'ADD', 'Alpha Ltd', 'B1', 'R3', 'Cust D', '2'), (DATE '2026-04-01', 'U1', 'ADD', 'Alpha Ltd', 'B1', 'R4', 'Cust E', '1')",
                "INSERT INTO ldb_report (reg_audit_change_date, reg_audit_change_operator, opr_name, reg_audit_change_operation, reg_audit_change_branch, reg_number, name1, firm_number) VALUES " +
                "(DATE '2026-03-07', 'U9', 'Back Office', 'DEL', 'B1', 'R9', 'Cust C', '1'), (DATE '2026-03-08', 'U9', 'Back Office', 'DEL', 'B3', 'R8', 'Cust F', '1')");
        }

        public void Dispose()
        {
            Db.Exec("DELETE FROM ldb_effected_staff", "DELETE FROM ldb_audit_log", "DELETE FROM ldb_report");
        }

        /// <summary>
        /// The empty filter keeps every row, and sorting on REG_NO makes the assertions independent
        /// of query order.
        /// </summary>
        private static string[] RegNos(DataTable toTable) => toTable.Select("", "REG_NO").Select(r => (string)r["REG_NO"]).ToArray();

        [Fact]
        public void BranchAuditListsLogOfTheStaffInRange()
        {
            var loLdcommon = Db.Common();
            // The operator list is quoted names joined by "','", without the last closing quote.
            // The method is expected to complete it.
            DataTable loTable = new Audit().AuditBranch(From, To, 1, "'Ravi Rao','Meera K", loLdcommon);

            // The message ends with the number of rows, 2 here: R1 and R2. R3 belongs to another
            // firm and R4 falls after the range.
            Assert.Equal("END REPORT DATA 2", loLdcommon.gcErrormessage);
            Assert.Equal(new[] { "R1|U1|B1|Cust A", "R2|U2|B2|Cust B" }, loTable.Select("", "REG_NO").Select(r => r["REG_NO"] + "|" + r["USER_ID"] + "|" + r["OPERATOR_OH"] + "|" + r["CUS_NAME"]));
            // The method is expected to close the shared connection and set it to null.
            Assert.Null(loLdcommon.gcConn);
        }

        /// <summary>
        /// Criteria 2 with the U2 name gives only R2. Criteria 3 gives R1 and R2 even though only
        /// the U1 name is listed. An empty or null operator gives nothing unless the restriction
        /// adds the report rows R8 and R9.
        /// </summary>
        [Theory]
        [InlineData(2, "'Meera K", false, new[] { "R2" })]
        [InlineData(3, "'Ravi Rao", false, new[] { "R1", "R2" })]
        [InlineData(1, "", false, new string[0])]
        [InlineData(1, "", true, new[] { "R8", "R9" })]
        [InlineData(1, null, true, new[] { "R8", "R9" })]
        public void BranchAuditSelectionCriteriaAndRestriction(int tnSelectioncriteria, string tcOperator, bool tlRestrict, string[] taExpected)
        {
            var loLdcommon = Db.Common();
            loLdcommon.glRestrictAuditlogofLDBO = tlRestrict;
            Assert.Equal(taExpected, RegNos(new Audit().AuditBranch(From, To, tnSelectioncriteria, tcOperator, loLdcommon)));
        }

        [Theory]
        [InlineData(0, new[] { "B1" }, new[] { "R1", "R9" })]
        [InlineData(1, new[] { "B2", "B3", "" }, new[] { "R2", "R8" })]
        [InlineData(1, new[] { "B1", "B3" }, new[] { "R1", "R8", "R9" })]
        public void BranchAuditBranchFilterOnBothSources(int tnSubho, string[] taSubbranchho, string[] taExpected)
        {
            var loLdcommon = Db.Common();
            loLdcommon.glRestrictAuditlogofLDBO = true;
            loLdcommon.gcBranchid = "H1";
            loLdcommon.gcBranchcode = "B1";
            loLdcommon.gnSubho = tnSubho;
            loLdcommon.gaSubbranchho = taSubbranchho;
            // Criteria 3 is used so the operator list does not limit the rows. Only the branch
            // settings choose what is returned. With gnSubho 0 only gcBranchcode B1 counts (R1,
            // R9). With 1 the gaSubbranchho list counts, and the empty entry matches nothing.
            DataTable loTable = new Audit().AuditBranch(From, To, 3, "'Ravi Rao','ldb_operator", loLdcommon);

            Assert.Equal(taExpected, RegNos(loTable));
        }

        [Fact]
        public void ClosedConnectionReturnsNullWithMessage()
        {
            var loLdcommon = Db.Common();
            // The connection is closed before the call, so the method returns null with the fixed
            // message instead of querying.
            loLdcommon.gcConn.Close();
            Assert.Null(new Audit().AuditBranch(From, To, 1, "'Ravi Rao", loLdcommon));
            Assert.Equal("CONNECTION NOT OPEN", loLdcommon.gcErrormessage);
        }
    }
}
