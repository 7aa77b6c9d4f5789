// Tests of getAuditStateDetails, getAuditBenMaster (src/Audit.StateBenMaster.cs) and getAuditBillSum (src/Audit.BillSum.cs).
using System;
using System.Data;
using Xunit;

namespace Auditreports.Tests
{
    /// <summary>
    /// Each test gets freshly inserted ledger, beneficiary and bill rows; the constructor clears
    /// the tables first and Dispose clears them after.
    /// </summary>
    public class LedgerBillSumAuditTests : IDisposable
    {
        private static readonly DateTime From = new DateTime(2026, 3, 1), To = new DateTime(2026, 3, 31);
        /// <summary>
        /// The six key values are inserted positionally into glben, glbenaddress and glbendetailvw,
        /// so rows of those three tables carry the same key.
        /// </summary>
        private const string Key = "'B1', 'X', 'C1', '411', 1, 10";
        /// <summary>
        /// "Acct_Code" is quoted because SQL keeps the case of quoted identifiers. The same column
        /// list serves both indlauditvw tables.
        /// </summary>
        private const string Bill = "(aud_refno_al_sr, aud_compcode_ac, aud_currentaccountsubtype_vc, aud_fromdate_dt, aud_todate_dt, bo_branchid, bo_cudsclientcode_ac, \"Acct_Code\", bm_balance_num)";

        public LedgerBillSumAuditTests()
        {
            Dispose();
            // Posting 1 has two lines in the period. Posting 2 is a credit with its own group 77,
            // posting 3 is dated after To and posting 4 has flag N, so only 1 and 2 reach
            // Auditdata. BEN2 has no address rows and C3 is dated after To. Bill row 3 starts
            // before From and row 4 has no company code.
            Db.Exec("INSERT INTO gllmmd VALUES ('B1', '411')", "INSERT INTO gldtld VALUES ('411', 'EUR')",
                "INSERT INTO glbalchart VALUES ('B1', 'C1', '411', 1, 10), ('B1', '77', '411', 1, 10)",
                "INSERT INTO glarly VALUES (1, DATE '2026-03-05', 'L1', NULL, 'C1', '411', 1, 10, 'JEAN PAUL', 'D', 'X', 'S', 100, 90), " +
                "(1, DATE '2026-03-05', 'L1', NULL, 'C1', '411', 1, 10, 'JEAN PAUL', 'D', 'X', 'S', 50, 40), (2, DATE '2026-03-06', 'L2', '77', 'C1', '411', 1, 10, 'MARC', 'C', 'X', 'S', 30, 30), " +
                "(3, DATE '2026-04-10', 'L3', NULL, 'C1', '411', 1, 10, 'MARC', 'D', 'X', 'S', 5, 5), (4, DATE '2026-03-07', 'L4', NULL, 'C1', '411', 1, 10, 'MARC', 'D', 'X', 'N', 5, 5)",
                "INSERT INTO glben VALUES (" + Key + ", '1', 'MARC', 'Y', 'BEN1', 'REF1', 'T1', 'N1', 'Dupont', 'V', 'SIR1', '0101', '0102', '0103', 'd@x.fr'), " +
                "(" + Key + ", '2', 'MARC', 'Y', 'BEN2', 'REF2', 'T1', 'N1', 'Autre', 'V', 'SIR2', NULL, NULL, NULL, NULL)",
                "INSERT INTO glbenaddress VALUES (" + Key + ", 'A', 'Y', '1 rue Haute', 500, 'BEN1', '1', 'Y'), (" + Key + ", 'B', 'Y', 'Paris', 0, 'BEN1', '1', 'N')",
                "INSERT INTO glbendetailvw VALUES ('FR', 'N', 0, DATE '2026-03-10', " + Key + ")",
                "INSERT INTO gltradecode VALUES ('Virement', 'T1')", "INSERT INTO nv_nacecode VALUES ('Commerce', 'N1')",
                "INSERT INTO glacpy VALUES ('C1', 'Dupont SA', 'DT1', 'V', '1 rue Haute', 'Paris', 'Commerce', 'SIR1', '0101', '0102', '0103', '411', '1', 'B1', 'GT1', DATE '2026-03-05'), " +
                "('C2', 'Martin', 'DT2', 'V', 'a', 'b', 'Commerce', NULL, NULL, NULL, NULL, '412', '1', 'B1', 'GT2', DATE '2026-03-06'), " +
                "('C3', 'Later', 'DT3', 'V', 'a', 'b', 'Commerce', 'SIR3', NULL, NULL, NULL, '413', '1', 'B1', 'GT1', DATE '2026-04-06')",
                "INSERT INTO gltypecopy VALUES ('B1', 'GT1', '1'), ('B1', 'GT2', '1')",
                "INSERT INTO glmov VALUES ('411', '1'), ('411', '1'), ('411', '2')", "INSERT INTO glmov_aux VALUES ('411', '1')",
                "INSERT INTO indlauditvw " + Bill + " VALUES (1, 'CMP', '1', DATE '2026-03-01', DATE '2026-03-31', 'B5', 'A001', 'A001', 100), " +
                "(2, 'CMP', '1', DATE '2026-03-01', DATE '2026-03-31', 'B6', 'A002', 'A002', 200), (3, 'CMP', '1', DATE '2026-02-01', DATE '2026-03-31', 'B5', 'A001', 'A001', 300), " +
                "(4, NULL, '1', DATE '2026-03-01', DATE '2026-03-31', 'B5', 'A001', 'A001', 400)",
                "INSERT INTO ldbo.indlauditvw " + Bill + " VALUES (5, 'CMP', '1', DATE '2026-03-01', DATE '2026-03-31', 'B5', 'A009', 'A009', 9)");
        }

        /// <summary>
        /// ldbo.indlauditvw is a separate table from indlauditvw and is cleared on its own.
        /// </summary>
        public void Dispose()
        {
            Db.Exec("DELETE FROM glarly", "DELETE FROM gllmmd", "DELETE FROM gldtld", "DELETE FROM glbalchart", "DELETE FROM glben", "DELETE FROM glbenaddress",
                "DELETE FROM glbendetailvw", "DELETE FROM gltradecode", "DELETE FROM nv_nacecode", "DELETE FROM glacpy", "DELETE FROM gltypecopy", "DELETE FROM glmov",
                "DELETE FROM glmov_aux", "DELETE FROM indlauditvw", "DELETE FROM ldbo.indlauditvw");
        }

        /// <summary>
        /// Keeps row order, so the expected arrays fix the order as well.
        /// </summary>
        private static decimal[] Refnos(DataTable toTable) => Array.ConvertAll(toTable.Select(), r => (decimal)r["aud_refno_al_sr"]);

        [Fact]
        public void StateDetailsSumsPostingsAndListsBeneficiaries()
        {
            var loLdcommon = Db.Common();
            DataSet loSet = new Audit().getAuditStateDetails(From, To, "", loLdcommon);

            // The message counts 1 while Auditdata holds two postings.
            Assert.Equal("Successful. Rows returned : 1", loLdcommon.gcErrormessage);
            // Sorting by POSTINGNUM keeps the indexes below stable whatever order the rows arrive
            // in.
            DataRow[] laPostings = loSet.Tables["Auditdata"].Select("", "POSTINGNUM");
            Assert.Equal(2, laPostings.Length);
            // Posting 1 sums its lines, 100 + 50 = 150 and 90 + 40 = 130, and takes currency EUR
            // from account 411.
            Assert.Equal(("C1", "EUR", 150m, 130m), ((string)laPostings[0]["CAPGRP"], (string)laPostings[0]["CURCODE"], (decimal)laPostings[0]["CURRENTTRANSAMOUNT"], (decimal)laPostings[0]["DOCAMOUNT"]));
            // Posting 2 is a credit (C), so its 30 comes back as -30.
            Assert.Equal(("77", -30m), ((string)laPostings[1]["CAPGRP"], (decimal)laPostings[1]["CURRENTTRANSAMOUNT"]));
            // BEN1 is the beneficiary with address rows; BEN2, which has none, is not listed.
            DataRow loBen = Assert.Single(loSet.Tables["BenMaster"].Select());
            Assert.Equal(("C1", "Virement", "Commerce", "BEN1", 500m), ((string)loBen["CAPGRP"], (string)loBen["TRANSACTION"], (string)loBen["NACECOLL"], (string)loBen["BENCODE"], (decimal)loBen["BALANCE"]));
            // The two address lines come back with a trailing space, while ADDRESS3 and PHONE3 are
            // DBNull.
            Assert.Equal(("1 rue Haute ", "Paris ", DBNull.Value, DBNull.Value), ((string)loBen["ADDRESS1"], (string)loBen["ADDRESS2"], loBen["ADDRESS3"], loBen["PHONE3"]));
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void StateDetailsOperatorFiltersWithSpacesAsUnderscores()
        {
            // Posting 1's operator is stored with an underscore. The call below passes it with a
            // space and still finds the posting, so spaces match underscores.
            Db.Exec("UPDATE glarly SET operator = 'JEAN_PAUL' WHERE operator = 'JEAN PAUL'");
            DataSet loSet = new Audit().getAuditStateDetails(From, To, "JEAN PAUL", Db.Common());
            Assert.Equal(1m, (decimal)Assert.Single(loSet.Tables["Auditdata"].Select())["POSTINGNUM"]);
            // With an operator filter, BenMaster comes back empty.
            Assert.Empty(loSet.Tables["BenMaster"].Rows);
        }

        [Fact]
        public void BenMasterListsUpdatedCopiesWithMovementCounts()
        {
            var loLdcommon = Db.Common();
            // The third argument is a group-type code here; empty keeps every type.
            DataTable loTable = new Audit().getAuditBenMaster(From, To, "", loLdcommon);

            // C1 and C2 are counted; C3 is dated after To.
            Assert.Equal("Successful. Rows returned : 2", loLdcommon.gcErrormessage);
            DataRow loC1 = loTable.Select("GLCODE = 'C1'")[0], loC2 = loTable.Select("GLCODE = 'C2'")[0];
            // C1's account 411 has movement rows in glmov and glmov_aux, and its total is expected
            // to be 3.
            Assert.Equal(("Dupont SA", "Commerce", "SIR1", "0101", 3m), ((string)loC1["PREPARERNAME"], (string)loC1["YELLOW_PIECE"], (string)loC1["SIRET"], (string)loC1["PHONE1"], Convert.ToDecimal(loC1["WHERE_TOTAL"])));
            // C2 has no SIRET, no phones and no movements on account 412. It gets YELLOW_PIECE
            // Risque Divers in place of its stored value, and a total of 0.
            Assert.Equal(("Risque Divers", 0m), ((string)loC2["YELLOW_PIECE"], Convert.ToDecimal(loC2["WHERE_TOTAL"])));
            // Filtering by GT2 keeps only C2, the copy linked to that type.
            Assert.Equal("C2", (string)Assert.Single(new Audit().getAuditBenMaster(From, To, "GT2", Db.Common()).Select())["GLCODE"]);
        }

        [Fact]
        public void BillSumReadsThePeriodOfTheFirm()
        {
            var loLdcommon = Db.Common();
            // The arguments after the dates are an account-or-operator flag, the account codes and
            // a last flag. With 1, empty and 1, the firm's period rows come back.
            DataTable loTable = new Audit().getAuditBillSum(loLdcommon, From, To, 1, "", 1);

            Assert.Equal("Record Fetched : 2", loLdcommon.gcErrormessage);
            // Row 3 starts before From and row 4 has no company code, so only 1 and 2 remain. Row
            // 5 in the ldbo table needs the restricted flag.
            Assert.Equal(new[] { 1m, 2m }, Refnos(loTable));
            Assert.Equal(200m, (decimal)loTable.Rows[1]["bm_balance_num"]);
            Assert.Null(loLdcommon.gcConn);
        }

        /// <summary>
        /// Flag 1 keeps account A001's row 1, and flag 0 keeps the other account's row 2. With the
        /// restricted flag, the ldbo table's row 5 joins only when A009 is among the codes.
        /// </summary>
        [Theory]
        [InlineData(1, "'A001'", false, new[] { 1 })]
        [InlineData(0, "'A001'", false, new[] { 2 })]
        [InlineData(1, "'A001'", true, new[] { 1 })]
        [InlineData(1, "'A001','A009'", true, new[] { 1, 5 })]
        public void BillSumAccountFilterAndRestrictedLdboHalf(int tnAcctorOperator, string tcAccountcode, bool tlRestrict, int[] taExpected)
        {
            var loLdcommon = Db.Common();
            loLdcommon.glRestrictAuditlogofLDBO = tlRestrict;
            DataTable loTable = new Audit().getAuditBillSum(loLdcommon, From, To, tnAcctorOperator, tcAccountcode, 0);
            Assert.Equal(Array.ConvertAll(taExpected, n => (decimal)n), Refnos(loTable));
        }

        // The account codes are bound as the caller gives them, "!" included.
        [Fact]
        public void BillSumBindsTheAccountCodes()
        {
            Db.Exec("INSERT INTO indlauditvw " + Bill + " VALUES (6, 'CMP', '1', DATE '2026-03-01', DATE '2026-03-31', 'B5', 'A!01', 'A!01', 6)");
            // Row 6 is found by its code A!01, given exactly as stored.
            Assert.Equal(new[] { 6m }, Refnos(new Audit().getAuditBillSum(Db.Common(), From, To, 1, "'A!01'", 0)));
        }

        /// <summary>
        /// gnSubho 0 ignores the list and keeps branch code B6's row 2, while gnSubho 1 uses the
        /// list. In {B5, "", B6} the entry after the empty one is not applied, so only B5's row 1
        /// is kept.
        /// </summary>
        [Theory]
        [InlineData(0, new[] { "B9" }, new[] { 2 })]
        [InlineData(1, new[] { "B5", "B6" }, new[] { 1, 2 })]
        [InlineData(1, new[] { "B5", "", "B6" }, new[] { 1 })]
        public void BillSumBranchFilter(int tnSubho, string[] taSubbranchho, int[] taExpected)
        {
            var loLdcommon = Db.Common();
            loLdcommon.gcBranchid = "-2";
            loLdcommon.gcBranchcode = "B6";
            loLdcommon.gnSubho = tnSubho;
            loLdcommon.gaSubbranchho = taSubbranchho;
            DataTable loTable = new Audit().getAuditBillSum(loLdcommon, From, To, 1, "", 1);
            Assert.Equal(Array.ConvertAll(taExpected, n => (decimal)n), Refnos(loTable));
        }

        [Fact]
        public void ClosedConnectionReturnsNullWithMessage()
        {
            var loLdcommon = Db.Common();
            loLdcommon.gcConn.Close();
            Assert.Null(new Audit().getAuditStateDetails(From, To, "", loLdcommon));
            // All three methods report the same text for a closed connection.
            Assert.Equal("Database connection is not open.", loLdcommon.gcErrormessage);

            loLdcommon = Db.Common();
            loLdcommon.gcConn.Close();
            Assert.Null(new Audit().getAuditBenMaster(From, To, "", loLdcommon));
            Assert.Equal("Database connection is not open.", loLdcommon.gcErrormessage);

            loLdcommon = Db.Common();
            loLdcommon.gcConn.Close();
            Assert.Null(new Audit().getAuditBillSum(loLdcommon, From, To, 1, "", 1));
            Assert.Equal("Database connection is not open.", loLdcommon.gcErrormessage);
        }
    }
}
