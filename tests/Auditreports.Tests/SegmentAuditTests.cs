// Tests of getAuditSegActive (src/Audit.SegActive.cs).
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Auditreports.Tests
{
    /// <summary>
    /// A new instance per test reseeds these nine tables in the constructor, and Dispose empties
    /// them afterwards.
    /// </summary>
    public class SegmentAuditTests : IDisposable
    {
        private static readonly DateTime From = new DateTime(2026, 3, 1), To = new DateTime(2026, 3, 31);

        public SegmentAuditTests()
        {
            Dispose();
            // Combination 1 maps through segment L1 to the first branch (company C01, code B1),
            // and combination 2 through L2 to the NZ branch (C02, B2). Of the five balance rows,
            // the fourth lies in a later month and the fifth has source 'XX', and neither shows up
            // in the expected segments. The 'LD' row's group G9 has no transreport row, while G1
            // and G2 link to users 501 and 502.
            Db.Exec("INSERT INTO apps.gl_code_combinations VALUES (1, 'L1', 'A100', NULL, NULL), (2, 'L2', 'A200', NULL, NULL)",
                "INSERT INTO apps.zenvivex_glsegment_mst VALUES ('L1', 'AU'), ('L2', 'NZ')",
                "INSERT INTO apps.gl_account_type VALUES ('A100', 'BO', 'Trading'), ('A200', 'BO', 'FundingAccount')",
                "INSERT INTO fxbo.fxuser VALUES (501, 'Ravi', 'BROKER'), (502, 'Meera', NULL)",
                "INSERT INTO apps.xxrclc_branch_excel_upload VALUES ('HEAD OFFICE FX', '1'), ('HEAD OFFICE FX NZ', '1')",
                "INSERT INTO apps.zenvivex_company VALUES ('HEAD OFFICE FX', 'C01', 'B1'), ('HEAD OFFICE FX NZ', 'C02', 'B2')",
                "INSERT INTO gl_all_daily_balances VALUES (1, 'BO', '05/03/26', 10, 0, 'G1'), (2, 'FX', '06/03/26', 0, 5, 'G2'), (1, 'LD', '07/03/26', 1, 0, 'G9'), " +
                "(2, 'BO', '15/05/26', 1, 0, 'G8'), (2, 'XX', '08/03/26', 1, 0, 'G7')",
                "INSERT INTO apps.valbeno_transreport_mst_prev VALUES ('X1', 'G1', '14A', DATE '2026-03-05', NULL, 'FOREIGN CURRENCY ENTRY', 501), " +
                "('X2', 'G2', '14B', DATE '2026-03-06', NULL, 'FOREIGN CURRENCY ENTRY', 502)",
                "INSERT INTO apps.valbeno_userdtl VALUES (501, 'ravi.k', 'Ravi K')");
        }

        public void Dispose()
        {
            Db.Exec("DELETE FROM apps.gl_code_combinations", "DELETE FROM apps.zenvivex_glsegment_mst", "DELETE FROM apps.gl_account_type", "DELETE FROM fxbo.fxuser",
                "DELETE FROM apps.xxrclc_branch_excel_upload", "DELETE FROM apps.zenvivex_company", "DELETE FROM gl_all_daily_balances",
                "DELETE FROM apps.valbeno_transreport_mst_prev", "DELETE FROM apps.valbeno_userdtl");
        }

        /// <summary>
        /// Sorting ordinally makes the comparison independent of row order. '@' (0x40) sorts before
        /// letters, so "@@ " comes first, and a space (0x20) sorts before '@', so "HEAD OFFICE FX
        /// NZ@…" comes before "HEAD OFFICE FX@…".
        /// </summary>
        private static string[] Segments(DataSet toSet)
        {
            return toSet.Tables["CorpSegment"].Rows.Cast<DataRow>().Select(r => (string)r["SEGMENT"]).OrderBy(s => s, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void SegmentsOfTheSourcesInThePeriod()
        {
            var loLdcommon = Db.Common();
            // Mode 1, an empty account code and flag 1 apply no account or operator filter.
            DataSet loSet = new Audit().getAuditSegActive(loLdcommon, From, To, 1, "", 1);

            // The count of 4 includes the "@@ " row as well as the three branch segments.
            Assert.Equal("Number of Corp Segments found 4", loLdcommon.gcErrormessage);
            Assert.Equal(new[] { "@@ ", "HEAD OFFICE FX NZ@C02@502", "HEAD OFFICE FX@C01@", "HEAD OFFICE FX@C01@501" }, Segments(loSet));
            DataTable loTable = loSet.Tables[0];
            // SEGMENT reads branch@company@user. The 'LD' balance row, which has no transreport
            // row, is expected with an empty user part.
            DataRow loRavi = loTable.Select("SEGMENT = 'HEAD OFFICE FX@C01@501'").Single(), loLd = loTable.Select("SEGMENT = 'HEAD OFFICE FX@C01@'").Single();
            // ACCOUNTNAME combines the fxuser id with the name in brackets, and SEGMENT1 is the
            // combination's segment code.
            Assert.Equal(("501[Ravi]", "L1"), ((string)loRavi["ACCOUNTNAME"], (string)loRavi["SEGMENT1"]));
            // With no user behind the 'LD' row, its ACCOUNTNAME stays DBNull.
            Assert.Equal(DBNull.Value, loLd["ACCOUNTNAME"]);
        }

        /// <summary>
        /// The cases expect the following. Mode 2 with a full segment key keeps just that segment.
        /// Mode 1 with account A200 keeps the NZ segment, whose combination has that account. A
        /// null code keeps only "@@ ". With the LDBO restriction set and an empty code, "@@ " is
        /// gone and five segments come back, one of them keyed by the login name from
        /// valbeno_userdtl.
        /// </summary>
        [Theory]
        [InlineData(false, 2, "HEAD OFFICE FX@C01@501", new[] { "@@ ", "HEAD OFFICE FX@C01@501" })]
        [InlineData(false, 1, "HEAD OFFICE FX NZ@C02@A200", new[] { "@@ ", "HEAD OFFICE FX NZ@C02@502" })]
        [InlineData(false, 1, null, new[] { "@@ " })]
        [InlineData(true, 1, "", new[] { "HEAD OFFICE FX NZ@C02@", "HEAD OFFICE FX NZ@C02@502", "HEAD OFFICE FX@C01@", "HEAD OFFICE FX@C01@501", "HEAD OFFICE FX@C01@ravi.k" })]
        public void AccountOrOperatorFilterAndLdboLog(bool tlRestrict, int tnAcctorOperator, string tcAccountcode, string[] taExpected)
        {
            var loLdcommon = Db.Common();
            loLdcommon.glRestrictAuditlogofLDBO = tlRestrict;
            // The last argument is 1 only for an empty code; null is not "", so the null case
            // passes 0.
            Assert.Equal(taExpected, Segments(new Audit().getAuditSegActive(loLdcommon, From, To, tnAcctorOperator, tcAccountcode, tcAccountcode == "" ? 1 : 0)));
        }

        [Theory]
        [InlineData(0, new[] { "@@ ", "HEAD OFFICE FX NZ@C02@502" })]
        [InlineData(1, new[] { "@@ ", "HEAD OFFICE FX@C01@", "HEAD OFFICE FX@C01@501" })]
        public void BranchFilter(int tnSubho, string[] taExpected)
        {
            var loLdcommon = Db.Common();
            // With gnSubho 0, only the branch whose company code equals gcBranchcode B2 (the NZ
            // one) is kept. With 1, the sub-branch list is used instead, so B1's segments stay and
            // B2 drops out, because B2 is not in that list.
            loLdcommon.gcBranchid = "H01";
            loLdcommon.gcBranchcode = "B2";
            loLdcommon.gnSubho = tnSubho;
            loLdcommon.gaSubbranchho = new[] { "B1", "B3" };
            Assert.Equal(taExpected, Segments(new Audit().getAuditSegActive(loLdcommon, From, To, 1, "", 1)));
        }

        [Fact]
        public void ClosedConnectionReturnsNullWithMessage()
        {
            var loLdcommon = Db.Common();
            loLdcommon.gcConn.Close();
            // A closed connection is expected to yield null and this method's own wording of the
            // message.
            Assert.Null(new Audit().getAuditSegActive(loLdcommon, From, To, 1, "", 1));
            Assert.Equal("Connection state to the database is not open", loLdcommon.gcErrormessage);
        }
    }
}
