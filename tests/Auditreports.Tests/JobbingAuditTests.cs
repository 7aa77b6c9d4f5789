// Tests of AuditJobbing and getAuditJobbingDevice (src/Audit.Jobbing.cs).
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using Xunit;

namespace Auditreports.Tests
{
    /// <summary>
    /// xUnit creates a new instance for each test and calls Dispose after it, so every test starts
    /// from exactly the rows the constructor inserts and leaves the tables empty.
    /// </summary>
    public class JobbingAuditTests : IDisposable
    {
        /// <summary>
        /// J1 and J2 are posted and invoiced between these bounds. J3 is invoiced inside them but
        /// posted after To, and J4 falls wholly after To.
        /// </summary>
        private static readonly DateTime From = new DateTime(2026, 3, 1), To = new DateTime(2026, 3, 31, 23, 59, 59);

        // One job history row with its job, budget, invoice (dated tcInvdate, three amounts), list and get rows.
        private static string[] Job(string tcJob, string tcFileno, string tcDevoper, string tcOprusr, string tcPostdate, string tcInvdate, int tnBill)
        {
            // The invoice number is "I" plus the job number. Of the three invamt rows only the
            // INVT row carries tnBill, which the first test reads back as INVTBILL (200 for J2).
            // Every job gets contclass '2' and jobdevsp '1', which that test expects as CLASSDESC
            // TradeMark and DEVSPROCEDURE Yes.
            return new[]
            {
                "INSERT INTO jobhisty (jobnumb, jobwork, oprusr, devoper, firmnumb, postdate, invnumb, jobfileno, contclass, wdisb) VALUES ('" + tcJob + "', 'W1', '" + tcOprusr + "', '" + tcDevoper + "', 1, TIMESTAMP '" + tcPostdate + "', 'I" + tcJob + "', '" + tcFileno + "', '2', " + tnBill + ")",
                "INSERT INTO job (jobnumb, jobfileno, jobdevsp, status, firmnumb) VALUES ('" + tcJob + "', '" + tcFileno + "', '1', 'ACT', 1)",
                "INSERT INTO jobbudg (jobnumb, jobtotalbudg) VALUES ('" + tcJob + "', 1000)",
                "INSERT INTO jobget (jobnumb, jobsource) VALUES ('" + tcJob + "', 'WEB')",
                "INSERT INTO joblist (jobnumb, listcode, firmnumb) VALUES ('" + tcJob + "', 'L1', 1)",
                "INSERT INTO invoice (invnumb, invdate) VALUES ('I" + tcJob + "', DATE '" + tcInvdate + "')",
                "INSERT INTO invamt (invnumb, invtype, invisbill, invsbill, invtbill) VALUES ('I" + tcJob + "', 'INVI', 1, 0, 0), ('I" + tcJob + "', 'INVS', 0, 2, 0), ('I" + tcJob + "', 'INVT', 0, 0, " + tnBill + ")"
            };
        }

        public JobbingAuditTests()
        {
            // Clearing first removes rows an earlier run may have left, so the inserts below add
            // no duplicates.
            Dispose();
            // W1, U1 and U2 are the work and user codes the jobs refer to; their descriptions come
            // back as JOBWORKDESC and EXECUTEBY.
            Db.Exec("INSERT INTO infor (infocode, infotype, infordesc, firmnumb) VALUES ('W1', 'JOBWORK', 'Patent filing', 1), ('U1', 'USR', 'Ravi', 1), ('U2', 'USR', 'Meera', 1)",
                "INSERT INTO infolist (infocode, infotype, infordesc) VALUES ('L1', 'LST', 'Main list')",
                "INSERT INTO inforlist (infocode, infotype, firmnumb) VALUES ('L1', 'LST', 1)");
            // J1, J3 and J4 share device D1 and user U1; J2 alone has D2 and U2, which the
            // operator theory relies on.
            Db.Exec(Job("J1", "STGC-001", "D1", "U1", "2026-03-05 10:30:00", "2026-03-05", 100)
                .Concat(Job("J2", "SWTC-002", "D2", "U2", "2026-03-06 09:00:00", "2026-03-06", 200))
                .Concat(Job("J3", "OTHER-003", "D1", "U1", "2026-04-20 09:00:00", "2026-03-20", 300))
                .Concat(Job("J4", "STGC-004", "D1", "U1", "2026-05-01 09:00:00", "2026-05-01", 400)).ToArray());
        }

        /// <summary>
        /// Every table that Job or the constructor writes to must be listed here, or its rows carry
        /// over into the next test.
        /// </summary>
        public void Dispose()
        {
            Db.Exec("DELETE FROM jobhisty", "DELETE FROM job", "DELETE FROM jobbudg", "DELETE FROM jobget", "DELETE FROM joblist", "DELETE FROM invoice",
                "DELETE FROM invamt", "DELETE FROM infor", "DELETE FROM infolist", "DELETE FROM inforlist");
        }

        /// <summary>
        /// Keeps row order, so each assertion on it checks the order of the report as well as its
        /// jobs.
        /// </summary>
        private static string[] Jobs(DataTable toTable) => toTable.Rows.Cast<DataRow>().Select(r => (string)r["JOBNUMB"]).ToArray();

        [Fact]
        public void JobbingListsStgcSwtcJobsOfPeriodWithWorkUserAndInvoice()
        {
            var loLdcommon = Db.Common();
            DataTable loTable = new Audit().AuditJobbing(From, To, 0, "", loLdcommon);

            Assert.Equal("Query Formed successfully: 2", loLdcommon.gcErrormessage);
            // J4 has the STGC prefix but is posted after To; J3 has neither that prefix nor a
            // posting in the period.
            Assert.Equal(new[] { "J1", "J2" }, Jobs(loTable));
            DataRow loRow = loTable.Rows[1];
            Assert.Equal(("Patent filing", "Meera", "Main list", 200m, "TradeMark", "Yes"),
                ((string)loRow["JOBWORKDESC"], (string)loRow["EXECUTEBY"], (string)loRow["LISTDESC"], (decimal)loRow["INVTBILL"], (string)loRow["CLASSDESC"], (string)loRow["DEVSPROCEDURE"]));
            // The call is expected to leave gcConn null once it has finished.
            Assert.Null(loLdcommon.gcConn);
        }

        [Fact]
        public void JobbingDeviceTakesEveryFileAndInvoiceDateInPeriod()
        {
            var loLdcommon = Db.Common();
            DataTable loTable = new Audit().getAuditJobbingDevice(From, To, 0, "", loLdcommon);

            // J3 is taken through its in-period invoice date. The expected order matches ascending
            // file number: OTHER before STGC before SWTC.
            Assert.Equal(new[] { "J3", "J1", "J2" }, Jobs(loTable));
            Assert.Equal("Query Formed successfully: 3", loLdcommon.gcErrormessage);
        }

        [Fact]
        public void BothReportsRunUnderAnotherCulture()
        {
            CultureInfo loCulture = CultureInfo.CurrentCulture;
            // German formatting writes dates differently, so matching rows here show that the
            // period bounds do not depend on the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(new[] { "J1", "J2" }, Jobs(new Audit().AuditJobbing(From, To, 0, "", Db.Common())));
                Assert.Equal(new[] { "J3", "J1", "J2" }, Jobs(new Audit().getAuditJobbingDevice(From, To, 0, "", Db.Common())));
            }
            finally
            {
                // CurrentCulture is per thread; restoring it in finally keeps the change from
                // reaching later tests on this thread even when an assertion fails.
                CultureInfo.CurrentCulture = loCulture;
            }
        }

        /// <summary>
        /// The second case passes two quoted codes: D2 matches J2's device and U1 matches the user
        /// of J1 and J3. The device report therefore also keeps J3, while J4 stays out by its
        /// dates.
        /// </summary>
        [Theory]
        [InlineData("U2", new[] { "J2" }, new[] { "J2" })]
        [InlineData("'D2','U1", new[] { "J1", "J2" }, new[] { "J3", "J1", "J2" })]
        public void OperatorFilterOnDeviceOrUserWithinFirmAndPeriod(string tcOperator, string[] taJobbing, string[] taDevice)
        {
            Assert.Equal(taJobbing, Jobs(new Audit().AuditJobbing(From, To, 0, tcOperator, Db.Common())));
            Assert.Equal(taDevice, Jobs(new Audit().getAuditJobbingDevice(From, To, 0, tcOperator, Db.Common())));
        }

        [Fact]
        public void ClosedConnectionReturnsNullWithMessage()
        {
            var loLdcommon = Db.Common();
            // With the connection closed before the call, both reports return null and set
            // gcErrormessage.
            loLdcommon.gcConn.Close();
            Assert.Null(new Audit().AuditJobbing(From, To, 0, "", loLdcommon));
            Assert.Equal("Connection closed", loLdcommon.gcErrormessage);

            // A new object is taken so that the second message cannot be the one left by the first
            // call.
            loLdcommon = Db.Common();
            loLdcommon.gcConn.Close();
            Assert.Null(new Audit().getAuditJobbingDevice(From, To, 0, "", loLdcommon));
            Assert.Equal("Connection closed", loLdcommon.gcErrormessage);
        }
    }
}
