// Tests of getAuditclientbrokerage (src/Audit.Clientbrokerage.cs).
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace Auditreports.Tests
{
    /// <summary>
    /// Each test seeds branches (u18), accounts (u10) and audit rows (u09, plus one in ldbo.u09),
    /// then runs getAuditclientbrokerage over March.
    /// </summary>
    public class ClientBrokerageAuditTests : IDisposable
    {
        private static readonly DateTime From = new DateTime(2026, 3, 1), To = new DateTime(2026, 3, 31);

        public ClientBrokerageAuditTests()
        {
            Dispose();
            // A001 is on branch H with family F1, and A002 is on B1 with family F2. G001 has group
            // 2 and never shows in results. The u09 table codes U10, U11, U05 and U06 feed the
            // output tables. The April row and the ldbo row are also absent from the default run.
            Db.Exec("INSERT INTO u18 VALUES (1, 'H', 'HEAD OFFICE', NULL), (1, 'B1', 'MUMBAI', NULL)",
                "INSERT INTO u10 (u10fir_u10, u10acd_u10, u10nam_u10, u10gid_u10, u10sbr_u10, u10fam_u10) VALUES (1, 'A001', 'Alpha', 1, 'H', 'F1'), (1, 'A002', 'Beta', 1, 'B1', 'F2'), (1, 'G001', 'Ledger', 2, 'H', 'F1')",
                "INSERT INTO u09 VALUES (1, 'U10', 'A001', NULL, NULL, 'CACCNAME', 'Alfa', 'Alpha', 'U', 'RAVI', '2026-03-05 10:00'), (1, 'U10', 'A002', NULL, NULL, NULL, NULL, NULL, 'I', 'MEERA', '2026-03-06'), " +
                "(1, 'U10', 'G001', NULL, NULL, NULL, NULL, NULL, 'I', 'RAVI', '2026-03-07'), (1, 'U10', 'A001', NULL, NULL, 'CACCNAME', 'Alpha', 'Alpha1', 'U', 'RAVI', '2026-04-02'), " +
                "(1, 'U11', 'A001', NULL, NULL, 'CADDR1', 'Old St', 'New St', 'U', 'RAVI', '2026-03-08'), (1, 'U11', 'G001', NULL, NULL, 'CADDR1', 'X', 'Y', 'U', 'RAVI', '2026-03-03'), (1, 'U05', 'A001', 'NSE', 'CASH', 'CACTIVE', 'N', 'Y', 'U', 'RAVI', '2026-03-09'), " +
                "(1, 'U06', 'A001', 'NSE', 'CASH', 'NBRKRATE', '0.03', '0.02', 'U', 'RAVI', '2026-03-10'), (1, 'U06', 'A002', 'BSE', 'FO', 'NBRKRATE', '0.05', '0.04', 'U', 'MEERA', '2026-03-31 18:00')",
                "INSERT INTO ldbo.u09 VALUES (1, 'U11', 'A002', NULL, NULL, 'CADDR1', 'Park Rd', 'Hill Rd', 'U', 'LDBO', '2026-03-02')");
        }

        public void Dispose()
        {
            Db.Exec("DELETE FROM u09", "DELETE FROM ldbo.u09", "DELETE FROM u10", "DELETE FROM u18");
        }

        /// <summary>
        /// Account codes are read in table order, so each expected list also checks the order.
        /// </summary>
        private static string[] Accounts(DataTable toTable) => toTable.Select().Select(r => (string)r["ACCOUNTCODE"]).ToArray();

        [Fact]
        public void FillsTheFiveTablesFromTheAuditTrail()
        {
            var loLdcommon = Db.Common();
            DataSet loSet = new Audit().getAuditclientbrokerage(loLdcommon, From, To, 1, "", 1, "", 1, "", 1);

            Assert.Equal("Load successful:2", loLdcommon.gcErrormessage);
            // Five tables, named and ordered as AUDITCLIENT, AUDITCLIENTDET, AUDITUPD, AUDCLIENT1,
            // AUDCLIENTBROK.
            Assert.Equal(new[] { "AUDITCLIENT", "AUDITCLIENTDET", "AUDITUPD", "AUDCLIENT1", "AUDCLIENTBROK" }, loSet.Tables.Cast<DataTable>().Select(t => t.TableName));
            DataTable loClient = loSet.Tables["AUDITCLIENT"];
            Assert.Equal(new[] { "A001", "A002" }, Accounts(loClient));
            // The account name comes from u10, not from the audit values, and the branch head
            // comes from u18 for branch H.
            Assert.Equal(("Alpha", "U", "RAVI", "HEAD OFFICE"), ((string)loClient.Rows[0]["ACCOUNTNAME"], (string)loClient.Rows[0]["AUDITACTION"], (string)loClient.Rows[0]["OPERATORCODE"], (string)loClient.Rows[0]["BRANCHHEAD"]));
            Assert.Equal(("B1", "MUMBAI"), ((string)loClient.Rows[1]["BRANCHCODE"], (string)loClient.Rows[1]["BRANCHHEAD"]));
            // Only A001's U11 change qualifies. G001's row is excluded, and the ldbo row needs the
            // restriction.
            DataRow loDetail = Assert.Single(loSet.Tables["AUDITCLIENTDET"].Select());
            Assert.Equal(("CADDR1", "Old St", "New St"), ((string)loDetail["FIELDNAME"], (string)loDetail["OLDVALUE"], (string)loDetail["NEWVALUE"]));
            DataRow loUpdate = Assert.Single(loSet.Tables["AUDITUPD"].Select());
            // A001's March name change is expected here. Its April change falls outside the range.
            Assert.Equal(("A001", "Alfa", "Alpha"), ((string)loUpdate["ACCOUNTCODE"], (string)loUpdate["OLDVALUE"], (string)loUpdate["NEWVALUE"]));
            DataRow loClient1 = Assert.Single(loSet.Tables["AUDCLIENT1"].Select());
            Assert.Equal(("NSE", "CASH", "CACTIVE", "Y"), ((string)loClient1["EXCHANGECODE"], (string)loClient1["BOOKTYPE"], (string)loClient1["FIELDNAME"], (string)loClient1["NEWVALUE"]));
            DataTable loBrokerage = loSet.Tables["AUDCLIENTBROK"];
            Assert.Equal(new[] { "A001", "A002" }, Accounts(loBrokerage));
            // A002's U06 row at 18:00 on 31 March is inside the range.
            Assert.Equal(("BSE", "FO", "0.05", "0.04", "Beta"), ((string)loBrokerage.Rows[1]["EXCHANGECODE"], (string)loBrokerage.Rows[1]["BOOKTYPE"], (string)loBrokerage.Rows[1]["OLDVALUE"], (string)loBrokerage.Rows[1]["NEWVALUE"], (string)loBrokerage.Rows[1]["ACCOUNTNAME"]));
            Assert.Null(loLdcommon.gcConn);
        }

        /// <summary>
        /// Exchange and account lists are comma separated. With an exchange filter, AUDITCLIENT
        /// comes back empty. Operator mode (account-or-operator 0) selects by operator code, so
        /// RAVI picks A001.
        /// </summary>
        [Theory]
        [InlineData(0, "BSE", 1, "", 1, "", 1, new[] { "A002" }, new string[0])]
        [InlineData(0, "NSE,BSE", 1, "", 1, "", 1, new[] { "A001", "A002" }, new string[0])]
        [InlineData(0, "NSE,BSE", 0, "FO", 1, "", 1, new[] { "A002" }, new string[0])]
        [InlineData(1, "", 1, "", 1, "A002", 0, new[] { "A002" }, new[] { "A002" })]
        [InlineData(1, "", 1, "", 1, "A002,A001", 0, new[] { "A001", "A002" }, new[] { "A001", "A002" })]
        [InlineData(1, "", 1, "", 0, "RAVI", 0, new[] { "A001" }, new[] { "A001" })]
        public void ExchangeBooktypeAndAccountFiltersSelect(int tnEntireexchange, string tcExchangecode, int tnEntirebooktype, string tcBooktypecode,
            int tnAcctorOperator, string tcAccountcode, int tnIgnoreacctopname, string[] taBrokerage, string[] taClient)
        {
            DataSet loSet = new Audit().getAuditclientbrokerage(Db.Common(), From, To, tnEntireexchange, tcExchangecode, tnEntirebooktype, tcBooktypecode,
                tnAcctorOperator, tcAccountcode, tnIgnoreacctopname);

            Assert.Equal(taBrokerage, Accounts(loSet.Tables["AUDCLIENTBROK"]));
            Assert.Equal(taClient, Accounts(loSet.Tables["AUDITCLIENT"]));
        }

        // An operator code with an apostrophe is a value of the filter like any other.
        [Fact]
        public void OperatorWithApostropheFilters()
        {
            // The quote is doubled only in this SQL literal, so the stored code holds a single
            // apostrophe.
            Db.Exec("INSERT INTO u09 VALUES (1, 'U06', 'A002', 'BSE', 'FO', 'NBRKRATE', '0.04', '0.03', 'U', 'O''NEIL', '2026-03-11')");
            // The raw operator code with its apostrophe is passed, and only the A002 row stamped
            // with it is expected.
            DataSet loSet = new Audit().getAuditclientbrokerage(Db.Common(), From, To, 1, "", 1, "", 0, "O'NEIL", 0);

            Assert.Equal(new[] { "A002" }, Accounts(loSet.Tables["AUDCLIENTBROK"]));
        }

        [Fact]
        public void RestrictedLoginAddsTheLdboLogUnlessOneAccountIsAsked()
        {
            var loLdcommon = Db.Common();
            loLdcommon.glRestrictAuditlogofLDBO = true;
            DataTable loDetail = new Audit().getAuditclientbrokerage(loLdcommon, From, To, 1, "", 1, "", 1, "", 1).Tables["AUDITCLIENTDET"];
            // The ldbo A002 row, dated 2 March, comes before A001's row of 8 March. Its name comes
            // from u10.
            Assert.Equal(new[] { "A002", "A001" }, Accounts(loDetail));
            Assert.Equal(("LDBO", "Beta"), ((string)loDetail.Rows[0]["OPERATORCODE"], (string)loDetail.Rows[0]["ACCOUNTNAME"]));

            loLdcommon = Db.Common();
            loLdcommon.glRestrictAuditlogofLDBO = true;
            // With a single account asked for, the ldbo row is not added.
            Assert.Equal(new[] { "A001" }, Accounts(new Audit().getAuditclientbrokerage(loLdcommon, From, To, 1, "", 1, "", 1, "A001", 0).Tables["AUDITCLIENTDET"]));
        }

        /// <summary>
        /// Branch H01 with gnSubho 0 sees only gcBranchcode B1, so A002. With 1 it sees the
        /// gaSubbranchho list. Family filter 1 then keeps only family F1, so A001. H00 gets no
        /// branch filter.
        /// </summary>
        [Theory]
        [InlineData("H01", 0, new[] { "H" }, 0, new[] { "A002" })]
        [InlineData("H01", 1, new[] { "H", "B1" }, 0, new[] { "A001", "A002" })]
        [InlineData("H01", 1, new[] { "B1", "" }, 0, new[] { "A002" })]
        [InlineData("H01", 1, new[] { "H", "B1" }, 1, new[] { "A001" })]
        [InlineData("H00", 0, new[] { "H" }, 0, new[] { "A001", "A002" })]
        public void BranchLoginSeesItsBranchesAndFamilies(string tcBranchid, int tnSubho, string[] taSubbranchho, int tnFamilyfilter, string[] taExpected)
        {
            var loLdcommon = Db.Common();
            loLdcommon.gcBranchid = tcBranchid;
            loLdcommon.gcBranchcode = "B1";
            loLdcommon.gnSubho = tnSubho;
            loLdcommon.gaSubbranchho = taSubbranchho;
            loLdcommon.gnFamilyfilter = tnFamilyfilter;
            loLdcommon.gaSubbranchcode = new[] { "F1" };
            DataSet loSet = new Audit().getAuditclientbrokerage(loLdcommon, From, To, 1, "", 1, "", 1, "", 1);

            Assert.Equal(taExpected, Accounts(loSet.Tables["AUDCLIENTBROK"]));
        }

        [Fact]
        public void ClosedConnectionReturnsNullWithMessage()
        {
            var loLdcommon = Db.Common();
            loLdcommon.gcConn.Close();
            // The connection is closed before the call, so the method returns null with this
            // message.
            Assert.Null(new Audit().getAuditclientbrokerage(loLdcommon, From, To, 1, "", 1, "", 1, "", 1));
            Assert.Equal("Database connection is not open", loLdcommon.gcErrormessage);
        }
    }
}
