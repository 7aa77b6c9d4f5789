// Tests of getAuditFatcaGuardianpoa (src/Audit.FatcaGuardianpoa.cs).
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Auditreports.Tests
{
    /// <summary>
    /// Each test gets a fresh instance, which seeds the four lpaa tables anew, and Dispose empties
    /// them afterwards.
    /// </summary>
    public class FatcaGuardianpoaAuditTests : IDisposable
    {
        private static readonly DateTime From = new DateTime(2026, 3, 1), To = new DateTime(2026, 3, 31);

        public FatcaGuardianpoaAuditTests()
        {
            Dispose();
            // From amendedbps, 100 and 101 have poststatus 0 and are expected, while the posted
            // 102 never is. From ldacctholderprofiles, 200 is in range, 201 is dated April and 202
            // belongs to firm 2 in ldag, so only 200 is expected. ldaddress gives 200 an expired
            // address and a current one. ldag stores the branch of 200 as 'B1 ' with a trailing
            // blank, yet branch B1 still selects it.
            Db.Exec("INSERT INTO lpaa.amendedbps (bpid, reqcode, name, poa, custlang, source_reference, postdate, createdby, onashear10per, source_module, artifact_id, process_id, poststatus) VALUES " +
                "('100', 'R100', 'Alpha Guardian', 'Guardian St 1', 'EN', 'S1', DATE '2026-03-05', 'RAVI', 'Y', 'REDEMPTIONPAYOUTINSTR', 'S1', 'S1', 0), " +
                "('101', 'R101', 'Beta POA', 'Poa Rd 2', 'FR', 'S2', DATE '2026-03-06', 'MEERA', 'N', 'REDEMPTIONPAYOUTINSTR', 'P2', 'P2', 0), " +
                "('102', 'R102', 'Gamma Posted', 'Done Ln 3', 'EN', 'S3', DATE '2026-03-07', 'RAVI', 'N', 'REDEMPTIONPAYOUTINSTR', 'S3', 'S3', 1)",
                "INSERT INTO lpaa.ldacctholderprofiles (bpid, name1, name2, langkey, crtimestmp_dt, usrstamp, flagstmp, non_individualind, legalentityind) VALUES " +
                "('200', 'R200', 'Alpha Trust', 'EN', DATE '2026-03-10', 'RAVI', 'Y', 1, 0), ('201', 'R201', 'Delta Ltd', 'EN', DATE '2026-04-10', 'RAVI', 'Y', 0, 1), " +
                "('202', 'R202', 'Alpha Other Firm', 'EN', DATE '2026-03-12', 'RAVI', 'Y', 1, 0)",
                "INSERT INTO lpaa.ldaddress (bpid, poa, validtodate) VALUES ('200', 'Old Address', DATE '2020-01-01'), ('200', 'Trust House', DATE '9999-12-31')",
                "INSERT INTO lpaa.ldag (bpid, firmnumber, bpname, bpnameextended, branchid, familyid) VALUES " +
                "('100', '1', 'ALPHA', 'ALPHA GUARDIAN', 'B1', 'F1'), ('101', '1', 'BETA', 'ALPHA BETA', 'B2', 'F2'), ('200', '1', 'ALPHA TWO', 'TRUST', 'B1 ', 'F3'), ('202', '2', 'ALPHA OTHER', 'ALPHA OTHER', 'B1', 'F1')");
        }

        public void Dispose()
        {
            Db.Exec("DELETE FROM lpaa.amendedbps", "DELETE FROM lpaa.ldacctholderprofiles", "DELETE FROM lpaa.ldaddress", "DELETE FROM lpaa.ldag");
        }

        /// <summary>
        /// Reads ACCOUNT from the ldfatcaguardianleters table and keeps row order, so the tests
        /// also check the ordering.
        /// </summary>
        private static string[] Accounts(DataSet toSet) => toSet.Tables["ldfatcaguardianleters"].Rows.Cast<DataRow>().Select(r => (string)r["ACCOUNT"]).ToArray();

        [Fact]
        public void AmendedAndCurrentProfilesInPeriod()
        {
            var loLdcommon = Db.Common();
            DataSet loSet = new Audit().getAuditFatcaGuardianpoa(loLdcommon, From, To, 1, "", 1);

            // The row count comes back in gcErrormessage: ROWS=3 for R100, R101 and R200.
            Assert.Equal("ROWS=3", loLdcommon.gcErrormessage);
            Assert.Equal(new[] { "R100", "R101", "R200" }, Accounts(loSet));
            DataRow loTrust = loSet.Tables[0].Rows[2];
            // For a profile row, ADDRESS1 is the address valid until 9999, not the one that
            // expired in 2020, and AGRONUMBER is the bpid.
            Assert.Equal(("Trust House", "200", "Y"), ((string)loTrust["ADDRESS1"], (string)loTrust["AGRONUMBER"], (string)loTrust["FLAGSTMP"]));
            // For an amended row, AGRONUMBER is the source reference, FLAGSTMP is the
            // onashear10per value and BPNAME is the amended name.
            Assert.Equal(("S2", "N", "Beta POA"), ((string)loSet.Tables[0].Rows[1]["AGRONUMBER"], (string)loSet.Tables[0].Rows[1]["FLAGSTMP"], (string)loSet.Tables[0].Rows[1]["BPNAME"]));
            Assert.Null(loLdcommon.gcConn);
        }

        /// <summary>
        /// Mode 1 matches on bpname: ALP catches ALPHA and ALPHA TWO but not BETA, even though
        /// BETA's extended name begins with ALPHA. Mode 2 matches on bpnameextended: ALPHA catches
        /// ALPHA GUARDIAN and ALPHA BETA but not TRUST.
        /// </summary>
        [Theory]
        [InlineData(1, "ALP", new[] { "R100", "R200" })]
        [InlineData(2, "ALPHA", new[] { "R100", "R101" })]
        public void NameFilterOnBpnameOrExtendedName(int tnAcctorOperator, string tcAccountcode, string[] taExpected)
        {
            Assert.Equal(taExpected, Accounts(new Audit().getAuditFatcaGuardianpoa(Db.Common(), From, To, tnAcctorOperator, tcAccountcode, 0)));
        }

        /// <summary>
        /// Branch T01 with own code B2. With gnSubho 1 the listed sub-branches choose the rows, and
        /// B1 alone gives 100 and 200. Adding the family filter over F1 and F3 drops 101, whose
        /// family is F2. With gnSubho 0 only the own branch B2 applies, giving R101.
        /// </summary>
        [Theory]
        [InlineData(1, new[] { "B1" }, 0, new[] { "R100", "R200" })]
        [InlineData(1, new[] { "B2", "B1" }, 0, new[] { "R100", "R101", "R200" })]
        [InlineData(1, new[] { "B1", "B2" }, 1, new[] { "R100", "R200" })]
        [InlineData(0, new string[0], 0, new[] { "R101" })]
        public void BranchAndFamilyFilters(int tnSubho, string[] taSubbranchho, int tnFamilyfilter, string[] taExpected)
        {
            var loLdcommon = Db.Common();
            loLdcommon.gcBranchid = "T01";
            loLdcommon.gcBranchcode = "B2";
            loLdcommon.gnSubho = tnSubho;
            loLdcommon.gaSubbranchho = taSubbranchho;
            loLdcommon.gnFamilyfilter = tnFamilyfilter;
            loLdcommon.gaSubbranchcode = new[] { "F1", "F3" };

            Assert.Equal(taExpected, Accounts(new Audit().getAuditFatcaGuardianpoa(loLdcommon, From, To, 1, "", 1)));
        }

        [Fact]
        public void ClosedConnectionReturnsNullWithMessage()
        {
            var loLdcommon = Db.Common();
            // A closed connection must be caught before any query runs, and the method reports it
            // through gcErrormessage.
            loLdcommon.gcConn.Close();
            Assert.Null(new Audit().getAuditFatcaGuardianpoa(loLdcommon, From, To, 1, "", 1));
            Assert.Equal("Database connection is not open.", loLdcommon.gcErrormessage);
        }
    }
}
