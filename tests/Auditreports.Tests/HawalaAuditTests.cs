// Tests of getAuditOpeningBal and getAuditHavala (src/Audit.OpeningBalHavala.cs).
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Auditreports.Tests
{
    /// <summary>
    /// Each test gets a fresh instance with a fresh seed, and Dispose empties the five tables
    /// afterwards.
    /// </summary>
    public class HawalaAuditTests : IDisposable
    {
        private static readonly DateTime From = new DateTime(2026, 3, 1), To = new DateTime(2026, 3, 31);

        public HawalaAuditTests()
        {
            Dispose();
            // OB01 is marked as the opening-balance account. T1 debits OB01 and T2 credits it,
            // under different firm codes and branches, and T3 falls in May. onlacttran holds two
            // AU rows for V1 and one XX row for V2. In houvertran, H1 and H2 are tagged AC, while
            // H3 is tagged ZZ and never appears in the Havala result.
            Db.Exec("INSERT INTO property_lists VALUES ('ACCTCODE', 'OPENBAL', 'OB01')",
                "INSERT INTO jtvoucher (trandate, trantime, tranbasecode, trancode, vouchercode, voucherno, modname, narration, dracctcode, cracctcode, baseamount, reversal, revflag, excfirmcode, branchid, break_opt) VALUES " +
                "(DATE '2026-03-05', '10:00', 'OB', 'T1', 'V1', 'N1', 'Opening', 'first', 'OB01', 'C1', 100, 0, 0, 1, 'B1', 'A'), " +
                "(DATE '2026-03-06', '11:00', 'OB', 'T2', 'V2', 'N2', 'Opening', 'second', 'C2', 'OB01', 50, 0, 0, 0, 'B2', 'A'), " +
                "(DATE '2026-05-01', '09:00', 'OB', 'T3', 'V3', 'N3', 'Opening', 'late', 'OB01', 'C1', 70, 0, 0, 1, 'B1', 'A')",
                "INSERT INTO onlacttran VALUES ('AU', 'V1'), ('AU', 'V1'), ('XX', 'V2')",
                "INSERT INTO appvariable VALUES ('HawalaM', 'M'), ('HawalaD', 'D')",
                "INSERT INTO houvertran (trandate, trantime, trancode, vouchercode, tagcode, modname, branchcode, acctcode, baseamount, lfeamount, reversal, revflag, excfirmcode, vername) VALUES " +
                "(DATE '2026-03-05', '10:00', 'H1', 'V1', 'AC', 'HawalaM', 'B1', 'HVLFE', 100, 5, 0, 0, 1, 'X'), " +
                "(DATE '2026-03-07', '10:00', 'H2', 'V4', 'AC', 'HawalaD', 'B2', 'ACC2', 70, 0, 0, 0, 0, 'X'), " +
                "(DATE '2026-03-08', '10:00', 'H3', 'V5', 'ZZ', 'HawalaD', 'B2', 'ACC2', 30, 0, 0, 0, 1, 'X')");
        }

        public void Dispose()
        {
            Db.Exec("DELETE FROM property_lists", "DELETE FROM jtvoucher", "DELETE FROM onlacttran", "DELETE FROM appvariable", "DELETE FROM houvertran");
        }

        [Fact]
        public void OpeningBalanceSplitsDebitAndCreditOfTheOpeningAccount()
        {
            var loLdcommon = Db.Common();
            DataTable loTable = new Audit().getAuditOpeningBal(loLdcommon, From, To, 1, "", 1);

            Assert.Equal("Audit records found : 2", loLdcommon.gcErrormessage);
            DataRow loFirst = loTable.Rows[0], loSecond = loTable.Rows[1];
            // DEBIT or CREDIT is the amount on the OB01 side. T1, with OB01 as debit account,
            // gives 100 and 0; T2, with OB01 as credit account, gives 0 and 50. VERIFYVOUCNT
            // counts the AU rows of the voucher: two for V1, none for V2, whose only row is XX.
            Assert.Equal(("T1", 100m, 0m, 2m), ((string)loFirst["ID"], (decimal)loFirst["DEBIT"], (decimal)loFirst["CREDIT"], Convert.ToDecimal(loFirst["VERIFYVOUCNT"])));
            Assert.Equal(("T2", 0m, 50m, 0m), ((string)loSecond["ID"], (decimal)loSecond["DEBIT"], (decimal)loSecond["CREDIT"], Convert.ToDecimal(loSecond["VERIFYVOUCNT"])));
        }

        /// <summary>
        /// The first two cases filter by the other account. 'C1, C9', an unquoted list with blanks,
        /// keeps T1 in mode 1, and C2 keeps T2 in mode 0. The last two ignore the list and set
        /// branch H02 with own code B2: gnSubho 0 keeps only the B2 voucher, and gnSubho 1 adds B1
        /// from the sub-branch list.
        /// </summary>
        [Theory]
        [InlineData(1, "C1, C9", 0, null, 0, "T1")]
        [InlineData(0, "C2", 0, null, 0, "T2")]
        [InlineData(1, "", 1, "H02", 0, "T2")]
        [InlineData(1, "", 1, "H02", 1, "T1,T2")]
        public void OpeningBalanceAccountAndBranchFilters(int tnAcctorOperator, string tcAccounts, int tnIgnore, string tcBranchid, int tnSubho, string tcExpected)
        {
            var loLdcommon = Db.Common();
            loLdcommon.gcBranchid = tcBranchid;
            loLdcommon.gcBranchcode = "B2";
            loLdcommon.gnSubho = tnSubho;
            loLdcommon.gaSubbranchho = new[] { "B1", "B2" };
            DataTable loTable = new Audit().getAuditOpeningBal(loLdcommon, From, To, tnAcctorOperator, tcAccounts, tnIgnore);

            Assert.Equal(tcExpected, string.Join(",", loTable.Rows.Cast<DataRow>().Select(r => (string)r["ID"])));
        }

        [Fact]
        public void HavalaTakesDebitOrCreditFromTheModuleFlag()
        {
            var loLdcommon = Db.Common();
            // A blank branch argument applies no branch filter, so both AC rows come back.
            DataTable loTable = new Audit().getAuditHavala(From, To, " ", loLdcommon);

            Assert.Equal("Audit records found : 2", loLdcommon.gcErrormessage);
            DataRow loFee = loTable.Select("ID = 'HAW/H1'").Single(), loCredit = loTable.Select("ID = 'HAW/H2'").Single();
            // H1 runs under module HawalaM, whose flag is M. Its fee amount 5 lands in
            // DEBITINOPEN, CREDIT is 0, and VERIFYVOUCNT counts the two AU rows of voucher V1. H2,
            // under HawalaD, shows its 70 in CREDITINCLOSE with DEBITINNEX 0. IDs are HAW/
            // followed by the transaction code.
            Assert.Equal((5m, 0m, 2m), ((decimal)loFee["DEBITINOPEN"], (decimal)loFee["CREDIT"], Convert.ToDecimal(loFee["VERIFYVOUCNT"])));
            Assert.Equal((0m, 70m), ((decimal)loCredit["DEBITINNEX"], (decimal)loCredit["CREDITINCLOSE"]));

            // Branch B2 keeps only H2; H3, also on B2, is already excluded by its tag.
            loTable = new Audit().getAuditHavala(From, To, "B2", Db.Common());
            Assert.Equal("HAW/H2", (string)Assert.Single(loTable.Rows.Cast<DataRow>())["ID"]);
        }

        [Fact]
        public void ClosedConnectionReturnsNullWithMessage()
        {
            var loLdcommon = Db.Common();
            // Both reports share the same closed-connection message and return null.
            loLdcommon.gcConn.Close();
            Assert.Null(new Audit().getAuditOpeningBal(loLdcommon, From, To, 1, "", 1));
            Assert.Equal("No active Connection...", loLdcommon.gcErrormessage);

            loLdcommon = Db.Common();
            loLdcommon.gcConn.Close();
            Assert.Null(new Audit().getAuditHavala(From, To, "", loLdcommon));
            Assert.Equal("No active Connection...", loLdcommon.gcErrormessage);
        }
    }
}
