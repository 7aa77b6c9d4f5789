// Tests of AuditBranchmismatchsave (src/Audit.BranchmismatchSave.cs): an audit-exception Xml file into the mismatch tables.
using System;
using System.Data;
using System.IO;
using System.Linq;
using Oracle.ManagedDataAccess.Client;
using Xunit;

namespace Auditreports.Tests
{
    /// <summary>
    /// Each instance writes its own temporary Xml file and seeds tvoucher and tdocvou. Dispose
    /// empties the voucher, log and process tables and every tbm_ table, then removes the file.
    /// </summary>
    public class BranchmismatchSaveTests : IDisposable
    {
        /// <summary>
        /// Each report code has a table named tbm_ plus the code. Here the list only drives the
        /// cleanup in Dispose.
        /// </summary>
        private static readonly string[] Codes = "DUPV DUPA NADC NADV DBTR ALMR DUPD UAVZ BSNA PVNB RVNB JVNB BVNB BM01 BM02 BM03 BM04 BM05".Split(' ');
        /// <summary>
        /// A Guid in the name gives each test instance its own file.
        /// </summary>
        private readonly string mcXmlfile = Path.Combine(Path.GetTempPath(), "branchmismatch_" + Guid.NewGuid().ToString("N") + ".xml");

        public BranchmismatchSaveTests()
        {
            Dispose();
            // V001 has a debit line S1 and a credit line S2 on B1. V002 has only S3, and V003 has
            // S4 on B3. V004 has S5 and S6, and V005 has S7, whose tdocvou line is on B2.
            Db.Exec("INSERT INTO tvoucher (cfirmnumber, nfinancialyear, cvoucherno, dvoudate, cslno, cbranchcode, cdrcr) VALUES " +
                "('1', 2025, 'V001', DATE '2026-03-05', 'S1', 'B1', 'D'), ('1', 2025, 'V001', DATE '2026-03-05', 'S2', 'B1', 'C'), " +
                "('1', 2025, 'V002', DATE '2026-03-06', 'S3', 'B1', 'D'), ('1', 2025, 'V003', DATE '2026-03-07', 'S4', 'B3', 'D'), " +
                "('1', 2025, 'V004', DATE '2026-03-08', 'S5', 'B1', 'D'), ('1', 2025, 'V004', DATE '2026-03-08', 'S6', 'B1', 'C'), " +
                "('1', 2025, 'V005', DATE '2026-03-09', 'S7', 'B1', 'D')",
                "INSERT INTO tdocvou VALUES ('1', 2025, 'V005', DATE '2026-03-09', 'S7', 'B2')");
        }

        public void Dispose()
        {
            Db.Exec(new[] { "DELETE FROM tvoucher", "DELETE FROM tdocvou", "DELETE FROM tvoucherlog", "DELETE FROM tbmprocess" }
                .Concat(Codes.Select(c => "DELETE FROM tbm_" + c)).ToArray());
            // File.Delete does not throw for a missing file, so the constructor's first call to
            // Dispose works.
            File.Delete(mcXmlfile);
        }

        // The Xml file as the audit tool writes it: one row an exception, with its schema.
        private void WriteXml(params string[] taRows)
        {
            var loTable = new DataTable("Branchaudit");
            // The table and column names are the ones the save reads. Values are split on spaces,
            // so no value can contain one.
            foreach (string lcColumn in new[] { "REPORTCODE", "ACTDATE", "DESCRIPTION", "REFNUMBER" }) loTable.Columns.Add(lcColumn);
            foreach (string lcRow in taRows) loTable.Rows.Add(lcRow.Split(' '));
            // Writing the schema lets a file with no rows still be read with its columns, which
            // the empty-file test relies on.
            loTable.WriteXml(mcXmlfile, XmlWriteMode.WriteSchema);
        }

        private static string Rows(string tcSql)
        {
            var loTable = new DataTable();
            // The check reads through its own connection, so it sees only what the save committed,
            // not the connection under test.
            using (OracleConnection loConn = Db.Open()) new OracleDataAdapter(tcSql, loConn).Fill(loTable);
            // Each row becomes trimmed values joined by spaces, with DBNull as "-", and rows are
            // joined by commas. No rows gives "".
            return string.Join(",", loTable.Rows.Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray.Select(v => v is DBNull ? "-" : Convert.ToString(v).Trim()))));
        }

        [Fact]
        public void SaveWritesMismatchTablesAndResolvesBranches()
        {
            // Dates are day/month/year. The descriptions are the branch the audit tool reports for
            // each voucher.
            WriteXml("BM01 05/03/2026 B2 V001", "BM02 05/03/2026 B2 V001", "BM03 06/03/2026 B2 V002", "BM03 07/03/2026 B3 V003",
                "BM04 09/03/2026 B5 V005", "BM05 08/03/2026 B4 V004", "DUPV 05/03/2026 B1 V001", "NADV 07/03/2026 B3 V003");
            var loLdcommon = Db.Common();
            // 2025 matches nfinancialyear on every seeded voucher line.
            loLdcommon.gnFinancialyear = 2025;
            loLdcommon.gcPassword = Db.Password;

            Assert.True(new Audit().AuditBranchmismatchsave(mcXmlfile, loLdcommon));

            Assert.Equal("Transaction Succeeded", loLdcommon.gcErrormessage);
            // The save is expected to close the shared connection itself.
            Assert.Equal(ConnectionState.Closed, loLdcommon.gcConn.State);
            // debit / credit line on another branch, the other branch of V002 and the confirmed line of V003, document and voucher alerts
            Assert.Equal("BM01 B2 V001 S1 B1", Rows("SELECT creportcode, cdescription, crefnumber, cslno, cbranchcode FROM tbm_bm01"));
            // BM01 resolves to the debit line S1 and BM02 to the credit line S2 of V001, following
            // cdrcr D and C.
            Assert.Equal("BM02 B2 V001 S2 B1", Rows("SELECT creportcode, cdescription, crefnumber, cslno, cbranchcode FROM tbm_bm02"));
            // V002 is saved with no description and no line number, only its branch B1. V003
            // resolves to its line S4 on B3.
            Assert.Equal("BM03 - V002 - B1,BM03 B3 V003 S4 B3", Rows("SELECT creportcode, cdescription, crefnumber, cslno, cbranchcode FROM tbm_bm03 ORDER BY crefnumber"));
            // BM04 keeps the file's branch B5 as the description, with the line S7 and the
            // document branch B2 from tdocvou.
            Assert.Equal("B5 S7 B2", Rows("SELECT cdescription, cslno, cbranchcode FROM tbm_bm04"));
            Assert.Equal("S5,S6", Rows("SELECT cslno FROM tbm_bm05 ORDER BY cslno"));
            // BM05 and BM04 rows are also copied into tbm_jvnb, and only the BM04 line goes into
            // tbm_bvnb.
            Assert.Equal("BM05 S5,BM05 S6,BM04 S7", Rows("SELECT creportcode, cslno FROM tbm_jvnb ORDER BY cslno"));
            Assert.Equal("S7", Rows("SELECT cslno FROM tbm_bvnb"));
            Assert.Equal("DUPV V001 05/03/2026,NADV V003 07/03/2026", Rows("SELECT creportcode, crefnumber, TO_CHAR(dactdate, 'DD/MM/YYYY') FROM tbm_dupv UNION ALL SELECT creportcode, crefnumber, TO_CHAR(dactdate, 'DD/MM/YYYY') FROM tbm_nadv"));
            // the finals: the file's branch on the mismatched lines (V002 stays), the missing document line, the report code, no trigger log
            Assert.Equal("S1 B2 DUPV,S2 B2 DUPV,S3 B1 -,S4 B3 -,S5 B4 -,S6 B4 -,S7 B5 -", Rows("SELECT cslno, cbranchcode, cauditcode FROM tvoucher ORDER BY cslno"));
            // S4 gets a tdocvou line on B3, and S7's document line moves from B2 to B5.
            Assert.Equal("S4 B3,S7 B5", Rows("SELECT cslno, cbranchcode FROM tdocvou ORDER BY cslno"));
            // The save changed tvoucher, yet nothing was logged, which shows the trigger was off
            // during the save.
            Assert.Equal("", Rows("SELECT cslno FROM tvoucherlog"));
            // Process 1 records five steps, read in the order of dstep.
            Assert.Equal("1 STARTBRANCHMISMATCH,1 STATUS,1 SCHSTATUSDESCRIPTION,1 SCHSTATUSWORKINGLEDGER,1 CREATEPROCESSID",
                Rows("SELECT nprocessid, cstep FROM tbmprocess ORDER BY dstep"));
            // the trigger is on again
            Db.Exec("UPDATE tvoucher SET cbranchcode = 'B9' WHERE cslno = 'S3'");
            // An update after the save is logged, so the trigger was switched back on.
            Assert.Equal("S3 B9", Rows("SELECT cslno, cbranchcode FROM tvoucherlog"));
        }

        // A report slice still being written when the next starts: each worker writes on its own connection, so both slices are saved whole.
        [Fact]
        public void LongSlicesOfTwoReportsAreSavedWhole()
        {
            // 60000 DUPV rows and 20000 DUPA rows make two report slices large enough to overlap
            // in time.
            WriteXml(Enumerable.Range(0, 60000).Select(i => "DUPV 05/03/2026 B1 D" + i).Concat(Enumerable.Range(0, 20000).Select(i => "DUPA 05/03/2026 B1 A" + i)).ToArray());
            var loLdcommon = Db.Common();
            loLdcommon.gnFinancialyear = 2025;
            loLdcommon.gcPassword = Db.Password;

            // The error message is passed as the failure text, so a failed save shows why.
            Assert.True(new Audit().AuditBranchmismatchsave(mcXmlfile, loLdcommon), loLdcommon.gcErrormessage);

            Assert.Equal("60000 20000", Rows("SELECT (SELECT COUNT(*) FROM tbm_dupv), (SELECT COUNT(*) FROM tbm_dupa) FROM dual"));
        }

        // A worker that cannot write its slice (a date with the month first) fails the save: rolled back, no finals applied, connection closed.
        [Fact]
        public void FailedWorkerFailsTheSaveAndAppliesNothing()
        {
            // 03/15/2026 read as day/month has no month 15, so the DUPV slice cannot be written.
            WriteXml("BM01 05/03/2026 B2 V001", "DUPV 03/15/2026 B1 V001", "NADV 07/03/2026 B3 V003");
            var loLdcommon = Db.Common();
            loLdcommon.gnFinancialyear = 2025;
            loLdcommon.gcPassword = Db.Password;

            Assert.False(new Audit().AuditBranchmismatchsave(mcXmlfile, loLdcommon));

            Assert.StartsWith("Error :", loLdcommon.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loLdcommon.gcConn.State);
            // None of the slices, including the valid BM01 one, and no process steps remain after
            // the rollback.
            Assert.Equal("", Rows("SELECT cslno FROM tbm_bm01 UNION ALL SELECT cslno FROM tbm_dupv UNION ALL SELECT cstep FROM tbmprocess"));
            // tvoucher and tdocvou still hold exactly the seeded values.
            Assert.Equal("S1 B1 -,S2 B1 -,S3 B1 -,S4 B3 -,S5 B1 -,S6 B1 -,S7 B1 -", Rows("SELECT cslno, cbranchcode, cauditcode FROM tvoucher ORDER BY cslno"));
            Assert.Equal("S7 B2", Rows("SELECT cslno, cbranchcode FROM tdocvou ORDER BY cslno"));
        }

        [Fact]
        public void MissingEmptyFileAndClosedConnectionReturnFalseWithMessage()
        {
            var loLdcommon = Db.Common();
            // The constructor never writes the file, so it does not exist yet.
            Assert.False(new Audit().AuditBranchmismatchsave(mcXmlfile, loLdcommon));
            Assert.Equal("Xml file " + mcXmlfile + " not found", loLdcommon.gcErrormessage);

            // A file with the schema and no rows counts as empty, not missing.
            WriteXml();
            loLdcommon = Db.Common();
            Assert.False(new Audit().AuditBranchmismatchsave(mcXmlfile, loLdcommon));
            Assert.Equal("No records in the Xml file", loLdcommon.gcErrormessage);
            Assert.Equal(ConnectionState.Closed, loLdcommon.gcConn.State);

            WriteXml("BM01 05/03/2026 B2 V001");
            loLdcommon = Db.Common();
            // A valid file is used here, so the closed connection is the only cause of failure.
            loLdcommon.gcConn.Close();
            Assert.False(new Audit().AuditBranchmismatchsave(mcXmlfile, loLdcommon));
            Assert.Equal("Database connection is not open", loLdcommon.gcErrormessage);
        }
    }
}
