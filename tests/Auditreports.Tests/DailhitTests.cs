// Tests of getDailhit (src/Audit.Dailhit.cs) and getDailhit_1, _2, _3 (src/Audit.DailhitLists.cs).
using System;
using System.Data;
using Xunit;

namespace Auditreports.Tests
{
    /// <summary>
    /// Each test starts from the rows the constructor inserts, and Dispose clears them, including
    /// the oragold schema tables.
    /// </summary>
    public class DailhitTests : IDisposable
    {
        /// <summary>
        /// The window is January, so the March audit_log and listoftransaction rows lie outside it.
        /// </summary>
        private static readonly DateTime From = new DateTime(2024, 1, 1), To = new DateTime(2024, 1, 31);

        public DailhitTests()
        {
            // Clearing first drops rows left behind by an interrupted run.
            Dispose();
            // Transaction 1 has two counters, an add and then an edit. Transactions 2, 3 and 4
            // each differ from it in one respect (menu, option, operator), and 5 lies outside the
            // window. Partitions 11 and 12 belong to year 2024 and 13 to 2023. Screen 10 is on
            // menu 1 (SALES) and screen 20 on menu 2 (STOCK). ms_ldmslreport_2024 exists only for
            // year 2024, which is what the 2023 tests rely on. In listoftransaction, U1 has two
            // in-window Sale Entry rows, and U2 has one Stock View row and one Sale Entry row.
            Db.Exec("INSERT INTO audit_log (p_trnno, p_counter, p_trndate, p_intype, p_menu, p_menuoption, p_oper, p_oldqty, p_oldamt, p_newqty, p_newamt) VALUES " +
                "(1, 1, DATE '2024-01-05', 'add', 1, '1', 'ravi', 0, 0, 5, 500), (1, 2, DATE '2024-01-06', 'edit', 1, '1', 'ravi', 5, 500, 4, 450), " +
                "(2, 1, DATE '2024-01-05', 'add', 2, '1', 'ravi', 0, 0, 1, 10), (3, 1, DATE '2024-01-05', 'add', 1, '2', 'ravi', 0, 0, 1, 10), " +
                "(4, 1, DATE '2024-01-05', 'add', 1, '1', 'meera', 0, 0, 1, 10), (5, 1, DATE '2024-03-01', 'add', 1, '1', 'ravi', 0, 0, 1, 10)",
                "INSERT INTO oragold.lmvx_partnopart VALUES (11, 1), (12, 2), (13, 3)",
                "INSERT INTO oragold.lmvx_partnoyear VALUES (11, '2024'), (12, '2024'), (13, '2023')",
                "INSERT INTO screens VALUES (10, 1), (20, 2)",
                "INSERT INTO ms_ldmslreport VALUES (10, 'SALES'), (20, 'STOCK')",
                "INSERT INTO ms_ldmslreport_2024 DEFAULT VALUES",
                "INSERT INTO listoftransaction (ent_date, screenno, screenname, operator_id, operator_name, operatorname, firm_nm, firm_name, yearmth, mnth) VALUES " +
                "(DATE '2024-01-05', 10, 'Sale Entry', 'U1', 'ravi', 'ravi', 'F1', 'F1', 202401, 202401), (DATE '2024-01-06', 10, 'Sale Entry', 'U1', 'ravi', 'ravi', 'F1', 'F1', 202401, 202401), " +
                "(DATE '2024-01-07', 20, 'Stock View', 'U2', 'meera', 'meera', 'F1', 'F1', 202401, 202401), (DATE '2024-01-08', 10, 'Sale Entry', 'U2', 'meera', 'meera', 'F1', 'F1', 202401, 202401), " +
                "(DATE '2024-03-01', 10, 'Sale Entry', 'U1', 'ravi', 'ravi', 'F1', 'F1', 202403, 202403)");
        }

        public void Dispose()
        {
            // Every seeded table is emptied here, including the per-year report table.
            Db.Exec("DELETE FROM audit_log", "DELETE FROM oragold.lmvx_partnopart", "DELETE FROM oragold.lmvx_partnoyear", "DELETE FROM screens",
                "DELETE FROM ms_ldmslreport", "DELETE FROM ms_ldmslreport_2024", "DELETE FROM listoftransaction");
        }

        /// <summary>
        /// Builds the shared context with financial year 2024 and with the password from the
        /// settings put into gcPassword.
        /// </summary>
        private static Ldcommon.ldclasslibrary Common()
        {
            var loLdcommon = Db.Common();
            loLdcommon.gcFinancialyear = "2024";
            loLdcommon.gcPassword = Db.Password;
            return loLdcommon;
        }

        // Module "Accounts" (menu 1), option "1" and operator "ravi": each filter leaves out one AUDIT_LOG row and one listoftransaction row.
        [Fact]
        public void DailhitFillsSevenTablesUnderItsFilters()
        {
            var loLdcommon = Common();
            // Passes "Accounts" with both "entire" flags 0, so option "1" and operator "ravi"
            // narrow the results.
            DataSet loSet = new Audit().getDailhit(loLdcommon, From, To, "Accounts", 0, "1", 0, "ravi");

            // Two records: U1's two in-window Sale Entry rows. U1's March row lies outside the
            // window.
            Assert.Equal("Records : 2", loLdcommon.gcErrormessage);
            // Both rows are on screen 10, whose menu-1 report name is SALES.
            Assert.Equal(new[] { "SALES", "SALES" }, Array.ConvertAll(loSet.Tables["auditlog"].Select(), r => (string)r["TABLENAME"]));
            DataRow loMenu = Assert.Single(loSet.Tables["menu"].Select());
            // HEAD is the screen name, ACCESSCOUNT counts U1's two accesses, and FYYEAR echoes
            // gcFinancialyear.
            Assert.Equal("Sale Entry:2:2024", loMenu["HEAD"] + ":" + loMenu["ACCESSCOUNT"] + ":" + loMenu["FYYEAR"]);
            DataRow loOperator = Assert.Single(loSet.Tables["operator"].Select());
            Assert.Equal("U1:2", loOperator["HEAD"] + ":" + loOperator["ACCESSCOUNT"]);
            DataRow loOpen = Assert.Single(loSet.Tables["open_summ"].Select()), loClose = Assert.Single(loSet.Tables["close_summ"].Select());
            // Worked sums over transaction 1's two counters: count 2, old quantity 0 + 5 = 5, old
            // amount 0 + 500 = 500.
            Assert.Equal("2:5:500", loOpen["COUNTNO"] + ":" + loOpen["P_OLDQTY"] + ":" + loOpen["P_OLDAMT"]);
            // New quantity 5 + 4 = 9 and new amount 500 + 450 = 950.
            Assert.Equal((9m, 950m), ((decimal)loClose["P_NEWQTY"], (decimal)loClose["P_NEWAMT"]));
            // The intype values 'add' and 'edit' come back upper-cased, one row per counter.
            Assert.Equal(new[] { "ADD", "EDIT" }, Array.ConvertAll(loSet.Tables["Trn_det"].Select(), r => (string)r["COLUMN1"]));
            // Two partition-criteria rows each carry a count of 2.
            Assert.Equal(new[] { "SQLDA1:2", "SQLDA2:2" }, Array.ConvertAll(loSet.Tables["Date_ran"].Select(), r => r["PARTITIONCRITERIA"] + ":" + r["COUNTNO"]));
            // After a successful run the method sets gcConn to null, so the context cannot be
            // reused for another call.
            Assert.Null(loLdcommon.gcConn);
        }

        // ABSTRACT: every module, in the AUDIT_LOG tables and in the three workers' tables (menus 1 and 2).
        [Fact]
        public void DailhitAbstractFillsTheWorkerTablesOfEveryModule()
        {
            var loLdcommon = Common();
            // ABSTRACT with both "entire" flags 1 drops the menu-option and operator filters.
            DataSet loSet = new Audit().getDailhit(loLdcommon, From, To, "ABSTRACT", 1, "", 1, "");

            // All four in-window listoftransaction rows count, three on screen 10 and one on
            // screen 20.
            Assert.Equal("Records : 4", loLdcommon.gcErrormessage);
            // Sorting with Select("", "TABLENAME") makes the check independent of the order the
            // query returns.
            Assert.Equal(new[] { "SALES", "SALES", "SALES", "STOCK" }, Array.ConvertAll(loSet.Tables["auditlog"].Select("", "TABLENAME"), r => (string)r["TABLENAME"]));
            // Rows are grouped per screen and operator, so U1's two Sale Entry accesses collapse
            // into one row with count 2.
            Assert.Equal(new[] { "Sale Entry:meera:1", "Sale Entry:ravi:2", "Stock View:meera:1" },
                Array.ConvertAll(loSet.Tables["menu"].Select("", "HEAD, OPERATOR_NAME"), r => r["HEAD"] + ":" + r["OPERATOR_NAME"] + ":" + r["ACCESSCOUNT"]));
            // U2 appears twice because it used two different screens once each. Sorting by HEAD
            // and then ACCESSCOUNT DESC fixes the order.
            Assert.Equal(new[] { "U1:2", "U2:1", "U2:1" }, Array.ConvertAll(loSet.Tables["operator"].Select("", "HEAD, ACCESSCOUNT DESC"), r => r["HEAD"] + ":" + r["ACCESSCOUNT"]));
        }

        // A worker fails (no report table for 2023): its message stands and no incomplete set is returned.
        [Fact]
        public void DailhitKeepsAWorkersError()
        {
            var loLdcommon = Common();
            // No ms_ldmslreport_2023 table exists, so the query for that year fails.
            loLdcommon.gcFinancialyear = "2023";
            // getDailhit returns null instead of a half-filled set, and leaves the worker's
            // message in gcErrormessage.
            Assert.Null(new Audit().getDailhit(loLdcommon, From, To, "Accounts", 1, "", 1, ""));
            Assert.StartsWith("Error Occured in Ldmsl Database Logging Information.", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void DailhitRefusesClosedConnectionAndEndBeforeStart()
        {
            var loLdcommon = Common();
            loLdcommon.gcConn.Close();
            Assert.Null(new Audit().getDailhit(loLdcommon, From, To, "Accounts", 1, "", 1, ""));
            Assert.Equal("Connection is not open", loLdcommon.gcErrormessage);

            // A fresh context is needed, because the one above has a closed connection.
            loLdcommon = Common();
            // From and To are swapped, so the end date lies before the start date.
            Assert.Null(new Audit().getDailhit(loLdcommon, To, From, "Accounts", 1, "", 1, ""));
            Assert.Equal("End date should not be earlier than start date", loLdcommon.gcErrormessage);
        }

        // getDailhit_1: the transactions of menu 1's screens with their TableName, newest first; each once, though the year's table has two rows.
        [Fact]
        public void TransactionListJoinsScreenTable()
        {
            // A second row in the year's table; the assertions below still expect each transaction
            // only once.
            Db.Exec("INSERT INTO ms_ldmslreport_2024 DEFAULT VALUES");
            var loLdcommon = Common();
            var loTable = new DataTable();
            // Passes "Accounts" with both "entire" flags 1 and fills loTable through the ref
            // parameter.
            new Audit().getDailhit_1(loLdcommon, From, To, "Accounts", 1, "", 1, "", 1, ref loTable);

            // Three in-window Sale Entry rows on screen 10: two from U1 and one from U2. Stock
            // View is on menu 2.
            Assert.Equal("Returned Rows and Columns are 3", loLdcommon.gcErrormessage);
            // Select() keeps the table's row order, so this also checks that U2's latest entry
            // comes first.
            Assert.Equal(new[] { "meera:SALES", "ravi:SALES", "ravi:SALES" }, Array.ConvertAll(loTable.Select(), r => r["OPERATOR_NAME"] + ":" + r["TABLENAME"]));
            // The first row carries the latest entry day, confirming newest-first order.
            Assert.Equal(new DateTime(2024, 1, 8), (DateTime)loTable.Rows[0]["ENT_DATE"]);
        }

        // getDailhit_2: accesses per month and screen, all modules ("Z").
        [Fact]
        public void AccessSummaryCountsPerScreen()
        {
            var loLdcommon = Common();
            var loTable = new DataTable();
            // "Z" asks for all modules, and both "entire" flags are 1.
            new Audit().getDailhit_2(loLdcommon, From, To, "Z", 1, "", 1, "", 0, ref loTable);

            // The same grouping as the ABSTRACT menu table: one row per screen and operator with
            // its access count.
            Assert.Equal(new[] { "Sale Entry:meera:1", "Sale Entry:ravi:2", "Stock View:meera:1" },
                Array.ConvertAll(loTable.Select("", "HEAD, OPERATOR_NAME"), r => r["HEAD"] + ":" + r["OPERATOR_NAME"] + ":" + r["ACCESSCOUNT"]));
        }

        // getDailhit_3: accesses per operator; the option filter matches the screens' menu, the operator filter the name.
        [Theory]
        [InlineData(1, "", 1, "", new[] { "U1:2", "U2:1", "U2:1" })]
        [InlineData(0, "2", 1, "", new[] { "U2:1" })]
        [InlineData(1, "", 0, "ravi", new[] { "U1:2" })]
        public void OperatorSummaryFilters(int tnEntiremenu, string tcMenuoption, int tnEntireoperator, string tcOperatorname, string[] taExpected)
        {
            // Option "2" with tnEntiremenu 0 keeps only menu-2 screens (Stock View), leaving U2
            // with one access. Operator "ravi" with tnEntireoperator 0 keeps U1's two accesses.
            var loTable = new DataTable();
            new Audit().getDailhit_3(Common(), From, To, "Z", tnEntiremenu, tcMenuoption, tnEntireoperator, tcOperatorname, 0, ref loTable);

            Assert.Equal(taExpected, Array.ConvertAll(loTable.Select("", "HEAD, ACCESSCOUNT DESC"), r => r["HEAD"] + ":" + r["ACCESSCOUNT"]));
        }

        // A year without its report table: the error is caught, with its own message, and the connection is closed.
        [Fact]
        public void TransactionListErrorSetsMessage()
        {
            var loLdcommon = Common();
            loLdcommon.gcFinancialyear = "2023";
            var loTable = new DataTable();
            // Year 2023 again has no report table, so the query fails inside getDailhit_1.
            new Audit().getDailhit_1(loLdcommon, From, To, "Z", 1, "", 1, "", 0, ref loTable);

            Assert.StartsWith("Error Occured in Ldmsl Database Logging Information.", loLdcommon.gcErrormessage);
            // After an error the connection is closed but left on the context, unlike the
            // successful getDailhit run, which sets gcConn to null.
            Assert.Equal(ConnectionState.Closed, loLdcommon.gcConn.State);
        }
    }
}
