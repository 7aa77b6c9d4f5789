/*
 * Loads an audit Xml file into Oracle in one long run on the shared connection in loLdcommon.
 * After connection, process-bitness and file checks, it reads the file into a DataTable, sorts it
 * and runs a batch of fixed statements. It then opens a transaction and hands thirteen filtered
 * slices of the rows to worker threads, which insert them through ErrorlogApplicationsave on
 * connections of their own. Meanwhile the main thread walks the remaining rows grouped by report
 * code, runs per-row lookup queries and writes each group with array-bound statements inside the
 * transaction. It then waits for the workers, starts and waits for five more loLdcommon threads,
 * runs a closing batch and commits, with loLdcommon.gcErrormessage serving as the shared error
 * channel between all threads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using BLL;
using Oracle.ManagedDataAccess.Client;
using System.Threading;
using System.Reflection;
using System.IO;
using System.Text.RegularExpressions;

namespace Auditreports
{
    public partial class Audit : BllDisposable
    {

        #region "Branchmismatch"

        #region "branchmismatch Xml File save"
        /// <summary>
        /// Returns true only after the transaction commits; on any early check or exception it
        /// returns false with the reason left in loLdcommon.gcErrormessage. The caller must hand
        /// over a connection that is already open, because nothing here opens it. Whatever the
        /// outcome, the finally block closes gcConn if it is still open, so a later call needs a
        /// reopened connection.
        /// </summary>
        public bool AuditBranchmismatchsave(string tcBranchXmlfile, Ldcommon.ldclasslibrary loLdcommon)
        {
            // Holds every row of the Xml file, then is replaced by its sorted copy; all slices
            // handed to threads and the main loop are cut from this sorted table.
            DataTable lodatatable = new DataTable();

            // This first command runs the fixed statements before any transaction exists; it is
            // replaced by a new command once the transaction begins.
            OracleCommand lcCommand = loLdcommon.gcConn.CreateCommand();
            // Stays null until BeginTransaction runs, so the catch and finally blocks test it for
            // null: a failure while reading the file or running the first batch happens before it
            // exists.
            OracleTransaction lcUpdtranrep = null;
            // Holds the most recently built SQL text, which can be either a lookup query or an
            // insert statement; the catch passes it to WriteToErrorLog so the log shows the
            // statement that was in flight when the exception was raised.
            string lcErrorInsert = string.Empty;
            try
            {
                //Check Weher Database Connection open or not --Start
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    // The method does not open the connection itself; a closed connection ends it
                    // here without touching anything, and there is nothing to close.
                    loLdcommon.gcErrormessage = A.Msg.cMsglbldatabaseNotConnection;
                    return false;
                }
                //Check Weher Database Connection open or not --End

                //32 or 64 bit Environment check --Start
                if (Environment.Is64BitOperatingSystem == true)
                {
                    // Only a 32-bit process on a 64-bit operating system is refused. A 32-bit
                    // operating system skips this check entirely, and a 64-bit process passes it.
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = A.Msg.cMsglbl64bitEnvironment;
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            // Each early exit closes the connection itself before returning; the
                            // finally block would also close it, so the two closes never conflict.
                            loLdcommon.gcConn.Close();
                        }
                        return false;
                    }
                }
                //32 or 64 bit Environment check --End

                //File existence check
                if (!System.IO.File.Exists(tcBranchXmlfile))
                {
                    // The path is placed between the two message parts so the user sees exactly
                    // which file was not found.
                    loLdcommon.gcErrormessage = A.Msg.cMsglblXmlFilealert + tcBranchXmlfile + A.Msg.cMsglblXmlFilealert1;
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return false;
                }

                //Xml file load into datatable
                lodatatable.ReadXml(tcBranchXmlfile);
                // An Xml file that loads but yields zero rows stops the run here, before any
                // statement touches the database. DataTable.ReadXml does not infer a schema, so a
                // file without an inline schema throws instead and ends up in the catch.
                if (lodatatable.Rows.Count == 0)
                {
                    loLdcommon.gcErrormessage = A.Msg.cMsglblNorecords;
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return false;
                }

                // DataView.ToTable returns a new table in the view's sort order, so after this
                // reassignment the row order of lodatatable follows cMsgBranchAuditsort. The
                // grouping loop further down flushes a group whenever the report code changes from
                // one row to the next. It therefore relies on rows of one code being adjacent,
                // which this sort is what arranges.
                lodatatable.DefaultView.Sort = A.Msg.cMsgBranchAuditsort;
                lodatatable = lodatatable.DefaultView.ToTable();

                // These fixed statements run on the first command before BeginTransaction, so they
                // are not part of lcUpdtranrep and its Rollback in the catch does not undo them.
                // They run strictly in sequence, and any failure jumps straight to the catch.
                lcCommand.CommandText = A.Msg.cMsgBranchdelete01;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();
                lcCommand.CommandText = A.Msg.cMsgBranchdelete02;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();
                lcCommand.CommandText = A.Msg.cMsgBranchdelete03;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();
                lcCommand.CommandText = A.Msg.cMsgBranchdelete04;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();
                lcCommand.CommandText = A.Msg.cMsgBranchdelete05;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();
                lcCommand.CommandText = A.Msg.cMsgBranchdelete06;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();
                lcCommand.CommandText = A.Msg.cMsgBranchdelete07;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();
                lcCommand.CommandText = A.Msg.cMsgBranchdelete08;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();
                lcCommand.CommandText = A.Msg.cMsgBranchdelete09;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();
                lcCommand.CommandText = A.Msg.cMsgBranchdelete10;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();
                lcCommand.CommandText = A.Msg.cMsgBranchdelete11;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();
                lcCommand.CommandText = A.Msg.cMsgBranchdelete12;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();
                // cMsgBranchdelete04 runs a second time here, after cMsgBranchdelete12 and before
                // cMsgBranchdelete13.
                lcCommand.CommandText = A.Msg.cMsgBranchdelete04;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();
                lcCommand.CommandText = A.Msg.cMsgBranchdelete13;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();
                lcCommand.CommandText = A.Msg.cMsgBranchdelete14;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();
                lcCommand.CommandText = A.Msg.cMsgBranchdelete15;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();
                lcCommand.CommandText = A.Msg.cMsgBranchdelete16;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();
                lcCommand.CommandText = A.Msg.cMsgBranchdelete17;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();
                lcCommand.CommandText = A.Msg.cMsgBranchdelete18;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();

                // The first five lists (LiRefnumber, LiActdate, LiSlno, LiCode, LiDescription)
                // collect the rows of the current report-code group for the group statements.
                // LiType, LiMeta, LiValue and LiVouchdescription collect the side entries produced
                // by the cMsgBmcode3 lookups. Within each set, entries at the same index describe
                // one source row. Every bound statement takes ArrayBindCount from one list, so
                // each other list it binds must have at least that many entries.
                List<string> LiRefnumber = new List<string>();
                List<string> LiActdate = new List<string>();
                List<string> LiSlno = new List<string>();
                List<string> LiCode = new List<string>();
                List<string> LiDescription = new List<string>();
                List<string> LiType = new List<string>();
                List<string> LiMeta = new List<string>();
                List<string> LiValue = new List<string>();
                List<string> LiVouchdescription = new List<string>();

                // A fresh command is created so the Transaction property can be attached;
                // statements run through it until the Commit belong to lcUpdtranrep.
                lcCommand = loLdcommon.gcConn.CreateCommand();
                lcCommand.CommandType = CommandType.Text;
                // From here until the Commit, every statement sent through lcCommand is part of
                // this transaction. The worker threads insert through connections of their own, so
                // their rows are outside it.
                lcUpdtranrep = loLdcommon.gcConn.BeginTransaction();
                lcCommand.Transaction = lcUpdtranrep;

                // The eight parameters are created once and reused by every bound execution below;
                // only their Value arrays change each time. Each use sets BindByName, so
                // placeholders in the SQL text are matched by these constant names. That is why
                // the order of the Parameters.Add calls (description first) does not have to
                // follow the order of the placeholders in the statement.
                OracleParameter pRefnumber = new OracleParameter(A.Msg.cMsgActualrefnumber, OracleDbType.Char, 10, ParameterDirection.Input);
                OracleParameter pActdate = new OracleParameter(A.Msg.cMsgActualactdate, OracleDbType.Char, 10, ParameterDirection.Input);
                OracleParameter pSlno = new OracleParameter(A.Msg.cMsgActualslno, OracleDbType.Char, 14, ParameterDirection.Input);
                OracleParameter pCode = new OracleParameter(A.Msg.cMsgActualauditreportcode, OracleDbType.Char, 4, ParameterDirection.Input);
                OracleParameter pdiscription = new OracleParameter(A.Msg.cMsgActualdescription, OracleDbType.Char, 4, ParameterDirection.Input);
                OracleParameter pType = new OracleParameter(A.Msg.cMsgActualtype, OracleDbType.Char, 10, ParameterDirection.Input);
                OracleParameter pMeta = new OracleParameter(A.Msg.cMsgActualmeta, OracleDbType.Char, 10, ParameterDirection.Input);
                OracleParameter pValue = new OracleParameter(A.Msg.cMsgActualvalue, OracleDbType.Char, 4, ParameterDirection.Input);

                // Each worker variable starts as null; both wait loops treat a null thread the
                // same as a finished one.
                Thread t1 = null;
                // The row filter selects one report slice, and ToTable(name, false) copies all
                // columns of the matching rows into a new, separately named table. Because it is a
                // copy, the thread keeps its own snapshot even though RowFilter is changed again
                // right after. The lambda captures that local table, not the shared view.
                lodatatable.DefaultView.RowFilter = A.Msg.cMsgDuplicatesVouchersreportcode;
                DataTable loDuplicateVoucher = lodatatable.DefaultView.ToTable(A.Msg.cMsgDuplicateVouchersTable, false);
                t1 = new Thread(() => ErrorlogApplicationDuplicateVoucher(loDuplicateVoucher, loLdcommon)) { Name = A.Msg.cMsgDuplicateVouchersThread };
                // Each worker is started and followed by a five-second pause. With thirteen
                // workers, the main thread spends at least 65 seconds here before the grouping
                // loop begins, while the started workers keep running in parallel with each other
                // and with the main thread.
                t1.Start();
                Thread.Sleep(5000);

                Thread t2 = null;
                lodatatable.DefaultView.RowFilter = A.Msg.cMsgDuplicateAppvouchersreportcode;
                DataTable loDuplicateAppVoucher = lodatatable.DefaultView.ToTable(A.Msg.cMsgDuplicateappVouchersTable, false);
                // Every wrapper passes to ErrorlogApplicationsave the same constant used here as
                // the thread's Name, so a thread's name and the code its rows are written under
                // are one string.
                t2 = new Thread(() => ErrorlogApplicationDuplicateAppVoucher(loDuplicateAppVoucher, loLdcommon)) { Name = A.Msg.cMsgDuplicateappVouchersThread };
                t2.Start();
                Thread.Sleep(5000);

                Thread t3 = null;
                lodatatable.DefaultView.RowFilter = A.Msg.cMsgNoauditDocsreportcode;
                DataTable loNoAuditDocs = lodatatable.DefaultView.ToTable(A.Msg.cMsgNoAuditDocsTable, false);
                t3 = new Thread(() => ErrorlogApplicationNoAuditDocs(loNoAuditDocs, loLdcommon)) { Name = A.Msg.cMsgNoAuditDocsThread };
                t3.Start();
                Thread.Sleep(5000);

                Thread t4 = null;
                lodatatable.DefaultView.RowFilter = A.Msg.cMsgNoauditrvouchreportcode;
                DataTable loNoAuditDocvoch = lodatatable.DefaultView.ToTable(A.Msg.cMsgNoAuditDocsvouvTable, false);
                t4 = new Thread(() => ErrorlogApplicationNoAuditDocvoch(loNoAuditDocvoch, loLdcommon)) { Name = A.Msg.cMsgNoAuditDocsvouvThread };
                t4.Start();
                Thread.Sleep(5000);

                Thread t5 = null;
                lodatatable.DefaultView.RowFilter = A.Msg.cMsgDivertedbanktransactionsreportcode;
                DataTable loDivertedbanktransactions = lodatatable.DefaultView.ToTable(A.Msg.cMsgDivertedbanktransactionsTable, false);
                t5 = new Thread(() => ErrorlogApplicationDivertedbanktransactions(loDivertedbanktransactions, loLdcommon)) { Name = A.Msg.cMsgDivertedbanktransactionsThread };
                t5.Start();
                Thread.Sleep(5000);

                Thread t6 = null;
                lodatatable.DefaultView.RowFilter = A.Msg.cMsgAlertMeritreportcode;
                DataTable loAlertMerit = lodatatable.DefaultView.ToTable(A.Msg.cMsgAlertMeritTable, false);
                t6 = new Thread(() => ErrorlogApplicationAlertMerit(loAlertMerit, loLdcommon)) { Name = A.Msg.cMsgAlertMeritThread };
                t6.Start();
                Thread.Sleep(5000);

                Thread t7 = null;
                lodatatable.DefaultView.RowFilter = A.Msg.cMsgDuplicateDocnoreportcode;
                DataTable loDuplicateDocno = lodatatable.DefaultView.ToTable(A.Msg.cMsgDuplciateDocnoTable, false);
                t7 = new Thread(() => ErrorlogApplicationDuplicateDocno(loDuplicateDocno, loLdcommon)) { Name = A.Msg.cMsgDuplicateDocnoThread };
                t7.Start();
                Thread.Sleep(5000);

                Thread t8 = null;
                lodatatable.DefaultView.RowFilter = A.Msg.cMsgUnaudavconozerosreportcode;
                DataTable loUnauditdavconozeros = lodatatable.DefaultView.ToTable(A.Msg.cMsgUnauditdavconozerosTable, false);
                t8 = new Thread(() => ErrorlogApplicationUnauditdavconozeros(loUnauditdavconozeros, loLdcommon)) { Name = A.Msg.cMsgUnauditdavconozerosThread };
                t8.Start();
                Thread.Sleep(5000);

                Thread t9 = null;
                lodatatable.DefaultView.RowFilter = A.Msg.cMsgBSANotinBSApplicationreportcode;
                DataTable loBSANotinBSApplication = lodatatable.DefaultView.ToTable(A.Msg.cMsgBSANotinBSApplicationTable, false);
                t9 = new Thread(() => ErrorlogApplicationBSANotinBSApplication(loBSANotinBSApplication, loLdcommon)) { Name = A.Msg.cMsgBSANotinBSApplicationThread };
                t9.Start();
                Thread.Sleep(5000);

                Thread t10 = null;
                lodatatable.DefaultView.RowFilter = A.Msg.cMsgPVouchersnotinbsareportcode;
                DataTable loPVouchersnotinbsa = lodatatable.DefaultView.ToTable(A.Msg.cMsgPVouchersnotinbsaTable, false);
                t10 = new Thread(() => ErrorlogApplicationPVouchersnotinbsa(loPVouchersnotinbsa, loLdcommon)) { Name = A.Msg.cMsgPVouchersnotinbsaThread };
                t10.Start();
                Thread.Sleep(5000);

                Thread t11 = null;
                lodatatable.DefaultView.RowFilter = A.Msg.cMsgRVouchersnotinbsareportcode;
                DataTable loRVouchersnotinbsa = lodatatable.DefaultView.ToTable(A.Msg.cMsgRVouchersnotinbsaTable, false);
                t11 = new Thread(() => ErrorlogApplicationRVouchersnotinbsa(loRVouchersnotinbsa, loLdcommon)) { Name = A.Msg.cMsgRVouchersnotinbsaThread };
                t11.Start();
                Thread.Sleep(5000);

                Thread t12 = null;
                lodatatable.DefaultView.RowFilter = A.Msg.cMsgJVouchersnotinbsareportcode;
                DataTable loJVouchersnotinbsa = lodatatable.DefaultView.ToTable(A.Msg.cMsgJVouchersnotinbsaTable, false);
                // cMsgJVouchersnotinbsaThread, used here as a thread name, is also used later by
                // the main thread as the code for its second cMsgBmcode4 and cMsgBmcode5 group
                // statements.
                t12 = new Thread(() => ErrorlogApplicationJVouchersnotinbsa(loJVouchersnotinbsa, loLdcommon)) { Name = A.Msg.cMsgJVouchersnotinbsaThread };
                t12.Start();
                Thread.Sleep(5000);

                Thread t13 = null;
                lodatatable.DefaultView.RowFilter = A.Msg.cMsgBVouchersnotinbsareportcode;
                DataTable loBVouchersnotinbsa = lodatatable.DefaultView.ToTable(A.Msg.cMsgBVouchersnotinbsaTable, false);
                // cMsgBVouchersnotinbsaThread likewise doubles as the code of the third statement
                // built for cMsgBmcode4 and cMsgBmcode5 groups.
                t13 = new Thread(() => ErrorlogApplicationBVouchersnotinbsa(loBVouchersnotinbsa, loLdcommon)) { Name = A.Msg.cMsgBVouchersnotinbsaThread };
                t13.Start();
                Thread.Sleep(5000);

                // The remaining report codes are processed on the main thread, inside the
                // transaction. The slice keeps the sorted order, which is the order the grouping
                // loop depends on.
                lodatatable.DefaultView.RowFilter = A.Msg.cMsgBranchmismatchreportcodes;
                DataTable loBranchtable = lodatatable.DefaultView.ToTable(A.Msg.cMsgBranchmismatchTable, false);
                // Set to true only by the cMsgBmcode4 and cMsgBmcode5 cases, just before the
                // flush, to tell the flush that its statement also needs the pSlno array; the
                // flush resets it to false after executing.
                bool llSlnobind = false;
                string lcAuditcode = string.Empty;
                // The activity date of the last cMsgBmcode3 row whose lookup ran. A cMsgBmcode3
                // row that repeats that date adds nothing to any list. The value is not reset when
                // the group changes.
                string lcLastactdate = string.Empty;
                int lnh = 0;
                // On entry to each pass, lcAuditcode holds the trimmed code of the previous row.
                // It is empty on the first pass, so no flush happens before the first row has been
                // collected.
                while (lnh <= loBranchtable.Rows.Count - 1)
                {
                    if (!string.IsNullOrEmpty(lcAuditcode))
                    {
                        // This is a control break: when the current row's code differs from the
                        // stored one, the previous group is written before the current row is
                        // collected. Example with codes A, A, B: the third pass first writes the A
                        // group with its two entries, clears the lists, then collects B. The last
                        // group has no following row to trigger this, which is why the same switch
                        // is repeated after the loop.
                        if (lcAuditcode != Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cMsgAuditReportcode]))
                        {
                            switch (lcAuditcode.Trim())
                            {
                                // For cMsgBmcode1 and cMsgBmcode2 the case only builds the text:
                                // INSERT INTO the code, a column list, then a SELECT from the
                                // code's table with a WHERE and an extra code-specific condition.
                                // The shared flush below executes it, with llSlnobind false, so
                                // pSlno is not bound.
                                case A.Msg.cMsgBmcode1:
                                    {
                                        lcErrorInsert = string.Empty;
                                        lcErrorInsert = A.Msg.cMsgBminsertinto + Convert.ToString(lcAuditcode).Trim() + A.Msg.cMsgNullValues;
                                        lcErrorInsert += A.Msg.cMsgBmcode1columns;
                                        lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmselect + lcAuditcode.Trim() + A.Msg.cMsgBmfrom + lcAuditcode.Trim() + A.Msg.cMsgBmwhere;
                                        lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmand + lcAuditcode.Trim() + A.Msg.cMsgBmcode1condition;
                                        break;
                                    }
                                case A.Msg.cMsgBmcode2:
                                    {
                                        lcErrorInsert = string.Empty;
                                        lcErrorInsert = A.Msg.cMsgBminsertinto + Convert.ToString(lcAuditcode).Trim() + A.Msg.cMsgNullValues;
                                        lcErrorInsert += A.Msg.cMsgBmcode2columns;
                                        lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmselect + lcAuditcode.Trim() + A.Msg.cMsgBmfrom + lcAuditcode.Trim() + A.Msg.cMsgBmwhere;
                                        lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmand + lcAuditcode.Trim() + A.Msg.cMsgBmcode2condition;
                                        break;
                                    }
                                // If the group produced side entries, the statement from
                                // cMsgBmcode3bind1 to cMsgBmcode3bind4 runs first with the LiType,
                                // LiValue and LiMeta arrays, and its count is taken from LiType.
                                // Those three lists receive entries together with
                                // LiVouchdescription, which is the list checked here. The group
                                // insert built next is left for the flush.
                                case A.Msg.cMsgBmcode3:
                                    {
                                        if (LiVouchdescription.Count > 0)
                                        {
                                            lcErrorInsert = string.Empty;
                                            lcErrorInsert = A.Msg.cMsgBmcode3bind1;
                                            lcErrorInsert += A.Msg.cMsgBmcode3bind2;
                                            lcErrorInsert += A.Msg.cMsgBmcode3bind3;
                                            lcErrorInsert += A.Msg.cMsgBmcode3bind4;
                                            lcCommand.CommandText = lcErrorInsert;
                                            lcCommand.CommandType = CommandType.Text;
                                            lcCommand.BindByName = true;
                                            lcCommand.ArrayBindCount = LiType.Count();
                                            pType.Value = LiType.ToArray();
                                            pMeta.Value = LiMeta.ToArray();
                                            pValue.Value = LiValue.ToArray();
                                            lcCommand.Parameters.Clear();
                                            lcCommand.Parameters.Add(pType);
                                            lcCommand.Parameters.Add(pValue);
                                            lcCommand.Parameters.Add(pMeta);
                                            lcCommand.ExecuteNonQuery();
                                        }
                                        lcErrorInsert = string.Empty;
                                        lcErrorInsert = lcErrorInsert + A.Msg.cMsgBminsertinto + Convert.ToString(lcAuditcode).Trim() + A.Msg.cMsgNullValues;
                                        lcErrorInsert += A.Msg.cMsgBmcode3columns;
                                        lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmselect + lcAuditcode.Trim() + A.Msg.cMsgBmcode3from + lcAuditcode.Trim() + A.Msg.cMsgBmcode3where;
                                        lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmand + lcAuditcode.Trim() + A.Msg.cMsgBmcode3condition;
                                        break;
                                    }
                                // A cMsgBmcode4 group is written with three statements from the
                                // same lists, so all three share one ArrayBindCount. The first
                                // targets the group's own code and binds description, ref number,
                                // code and slno but no date. The second targets
                                // cMsgJVouchersnotinbsaThread and also binds the date. The third
                                // targets cMsgBVouchersnotinbsaThread and is only built here, then
                                // executed by the flush with slno. With no collected rows none
                                // run.
                                case A.Msg.cMsgBmcode4:
                                    {
                                        if (LiRefnumber.Count > 0)
                                        {
                                            // Overwriting lcAuditcode inside the switch does not
                                            // disturb the grouping, because the row branch that
                                            // follows assigns it again from the current row.
                                            lcAuditcode = A.Msg.cMsgBmcode4;
                                            lcErrorInsert = string.Empty;
                                            lcErrorInsert = A.Msg.cMsgBminsertinto + Convert.ToString(lcAuditcode).Trim() + A.Msg.cMsgNullValues;
                                            lcErrorInsert += A.Msg.cMsgBmalertcolumns;
                                            lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmselect + lcAuditcode.Trim() + A.Msg.cMsgBmalertfrom;
                                            lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmand + lcAuditcode.Trim() + A.Msg.cMsgBmalertwhere;
                                            lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmand + lcAuditcode.Trim() + A.Msg.cMsgBmalertcondition;
                                            // The financial year is spliced into the text as a
                                            // plain number string, not bound, so each of these
                                            // statements is tied to loLdcommon.gnFinancialyear at
                                            // build time.
                                            lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmand + lcAuditcode.Trim() + A.Msg.cMsgBmalertyear + loLdcommon.gnFinancialyear.ToString() + A.Msg.cMsgNullValues;
                                            lcCommand.CommandText = lcErrorInsert;
                                            lcCommand.CommandType = CommandType.Text;
                                            lcCommand.BindByName = true;
                                            lcCommand.ArrayBindCount = LiRefnumber.Count();
                                            pRefnumber.Value = LiRefnumber.ToArray();
                                            pCode.Value = LiCode.ToArray();
                                            pdiscription.Value = LiDescription.ToArray();
                                            pSlno.Value = LiSlno.ToArray();
                                            lcCommand.Parameters.Clear();
                                            lcCommand.Parameters.Add(pdiscription);
                                            lcCommand.Parameters.Add(pRefnumber);
                                            lcCommand.Parameters.Add(pCode);
                                            lcCommand.Parameters.Add(pSlno);
                                            lcCommand.ExecuteNonQuery();

                                            // The second statement reuses the same arrays under
                                            // another code and adds pActdate, which the first
                                            // statement did not bind.
                                            lcAuditcode = A.Msg.cMsgJVouchersnotinbsaThread;
                                            lcErrorInsert = string.Empty;
                                            lcErrorInsert = A.Msg.cMsgBminsertinto + Convert.ToString(lcAuditcode).Trim() + A.Msg.cMsgNullValues;
                                            lcErrorInsert += A.Msg.cMsgBmalertcolumns;
                                            lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmselect + lcAuditcode.Trim() + A.Msg.cMsgBmfrom + lcAuditcode.Trim() + A.Msg.cMsgBmwhere;
                                            lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmand + lcAuditcode.Trim() + A.Msg.cMsgBmalertwhere;
                                            lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmalertjoin + lcAuditcode.Trim() + A.Msg.cMsgBmalertjoincondition;
                                            lcErrorInsert += A.Msg.cMsgBmalertvouchercondition;
                                            lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmalertvoucheryear + loLdcommon.gnFinancialyear.ToString() + A.Msg.cMsgNullValues;
                                            lcCommand.CommandText = lcErrorInsert;
                                            lcCommand.CommandType = CommandType.Text;
                                            lcCommand.BindByName = true;
                                            lcCommand.ArrayBindCount = LiRefnumber.Count();
                                            pRefnumber.Value = LiRefnumber.ToArray();
                                            pActdate.Value = LiActdate.ToArray();
                                            pCode.Value = LiCode.ToArray();
                                            pdiscription.Value = LiDescription.ToArray();
                                            pSlno.Value = LiSlno.ToArray();
                                            lcCommand.Parameters.Clear();
                                            lcCommand.Parameters.Add(pdiscription);
                                            lcCommand.Parameters.Add(pRefnumber);
                                            lcCommand.Parameters.Add(pActdate);
                                            lcCommand.Parameters.Add(pCode);
                                            lcCommand.Parameters.Add(pSlno);
                                            lcCommand.ExecuteNonQuery();

                                            // Only the text is built for this third statement;
                                            // setting llSlnobind makes the flush below bind pSlno
                                            // when it executes it.
                                            lcAuditcode = A.Msg.cMsgBVouchersnotinbsaThread;
                                            lcErrorInsert = string.Empty;
                                            lcErrorInsert = A.Msg.cMsgBminsertinto + Convert.ToString(lcAuditcode).Trim() + A.Msg.cMsgNullValues;
                                            lcErrorInsert += A.Msg.cMsgBmalertcolumns;
                                            lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmselect + lcAuditcode.Trim() + A.Msg.cMsgBmfrom + lcAuditcode.Trim() + A.Msg.cMsgBmwhere;
                                            lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmand + lcAuditcode.Trim() + A.Msg.cMsgBmalertwhere;
                                            lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmalertjoin + lcAuditcode.Trim() + A.Msg.cMsgBmalertjoincondition;
                                            lcErrorInsert += A.Msg.cMsgBmalertdocvoucondition;
                                            lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmalertdocvouyear + loLdcommon.gnFinancialyear.ToString() + A.Msg.cMsgNullValues;
                                            llSlnobind = true;
                                        }
                                        break;
                                    }
                                // A cMsgBmcode5 group follows the same three-statement shape as
                                // cMsgBmcode4, but uses cMsgBmcode5where, cMsgBmcode5joincondition
                                // and cMsgBmcode5voucheryear for the first two statements. The
                                // third statement, built for cMsgBVouchersnotinbsaThread, still
                                // ends with cMsgBmalertdocvouyear, just as the cMsgBmcode4 case
                                // does.
                                case A.Msg.cMsgBmcode5:
                                    {
                                        if (LiRefnumber.Count > 0)
                                        {
                                            lcAuditcode = A.Msg.cMsgBmcode5;
                                            lcErrorInsert = string.Empty;
                                            lcErrorInsert = A.Msg.cMsgBminsertinto + Convert.ToString(lcAuditcode).Trim() + A.Msg.cMsgNullValues;
                                            lcErrorInsert += A.Msg.cMsgBmalertcolumns;
                                            lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmselect + lcAuditcode.Trim() + A.Msg.cMsgBmfrom + lcAuditcode.Trim() + A.Msg.cMsgBmcode5where;
                                            lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmand + lcAuditcode.Trim() + A.Msg.cMsgBmalertwhere;
                                            lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmand + lcAuditcode.Trim() + A.Msg.cMsgBmalertyear + loLdcommon.gnFinancialyear.ToString() + A.Msg.cMsgNullValues;
                                            lcCommand.CommandText = lcErrorInsert;
                                            lcCommand.CommandType = CommandType.Text;
                                            lcCommand.BindByName = true;
                                            lcCommand.ArrayBindCount = LiRefnumber.Count();
                                            pRefnumber.Value = LiRefnumber.ToArray();
                                            pCode.Value = LiCode.ToArray();
                                            pdiscription.Value = LiDescription.ToArray();
                                            pSlno.Value = LiSlno.ToArray();
                                            lcCommand.Parameters.Clear();
                                            lcCommand.Parameters.Add(pdiscription);
                                            lcCommand.Parameters.Add(pRefnumber);
                                            lcCommand.Parameters.Add(pCode);
                                            lcCommand.Parameters.Add(pSlno);
                                            lcCommand.ExecuteNonQuery();

                                            lcAuditcode = A.Msg.cMsgJVouchersnotinbsaThread;
                                            lcErrorInsert = string.Empty;
                                            lcErrorInsert = A.Msg.cMsgBminsertinto + Convert.ToString(lcAuditcode).Trim() + A.Msg.cMsgNullValues;
                                            lcErrorInsert += A.Msg.cMsgBmalertcolumns;
                                            lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmselect + lcAuditcode.Trim() + A.Msg.cMsgBmfrom + lcAuditcode.Trim() + A.Msg.cMsgBmwhere;
                                            lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmand + lcAuditcode.Trim() + A.Msg.cMsgBmalertwhere;
                                            lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmalertjoin + lcAuditcode.Trim() + A.Msg.cMsgBmcode5joincondition;
                                            lcErrorInsert += A.Msg.cMsgBmalertvouchercondition;
                                            lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmcode5voucheryear + loLdcommon.gnFinancialyear.ToString() + A.Msg.cMsgNullValues;
                                            lcCommand.CommandText = lcErrorInsert;
                                            lcCommand.CommandType = CommandType.Text;
                                            lcCommand.BindByName = true;
                                            lcCommand.ArrayBindCount = LiRefnumber.Count();
                                            pRefnumber.Value = LiRefnumber.ToArray();
                                            pActdate.Value = LiActdate.ToArray();
                                            pCode.Value = LiCode.ToArray();
                                            pdiscription.Value = LiDescription.ToArray();
                                            pSlno.Value = LiSlno.ToArray();
                                            lcCommand.Parameters.Clear();
                                            lcCommand.Parameters.Add(pdiscription);
                                            lcCommand.Parameters.Add(pRefnumber);
                                            lcCommand.Parameters.Add(pActdate);
                                            lcCommand.Parameters.Add(pCode);
                                            lcCommand.Parameters.Add(pSlno);
                                            lcCommand.ExecuteNonQuery();

                                            lcAuditcode = A.Msg.cMsgBVouchersnotinbsaThread;
                                            lcErrorInsert = string.Empty;
                                            lcErrorInsert = A.Msg.cMsgBminsertinto + Convert.ToString(lcAuditcode).Trim() + A.Msg.cMsgNullValues;
                                            lcErrorInsert += A.Msg.cMsgBmalertcolumns;
                                            lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmselect + lcAuditcode.Trim() + A.Msg.cMsgBmfrom + lcAuditcode.Trim() + A.Msg.cMsgBmwhere;
                                            lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmand + lcAuditcode.Trim() + A.Msg.cMsgBmalertwhere;
                                            lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmalertjoin + lcAuditcode.Trim() + A.Msg.cMsgBmcode5joincondition;
                                            lcErrorInsert += A.Msg.cMsgBmalertdocvoucondition;
                                            lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmcode5docvouyear + loLdcommon.gnFinancialyear.ToString() + A.Msg.cMsgNullValues;
                                            llSlnobind = true;
                                        }
                                        break;
                                    }
                            }

                            // The flush runs only if there is text and LiRefnumber holds entries.
                            // lcErrorInsert can still hold a lookup query from the row branches,
                            // for example when a cMsgBmcode4 or cMsgBmcode5 group collected
                            // nothing and skipped its case, and the count check is what stops that
                            // text from being executed. One ExecuteNonQuery inserts one row per
                            // array entry: three collected rows give arrays of three and a single
                            // round trip.
                            if (!string.IsNullOrWhiteSpace(lcErrorInsert) && LiRefnumber.Count > 0)
                            {
                                lcCommand.CommandText = lcErrorInsert;
                                lcCommand.CommandType = CommandType.Text;
                                lcCommand.BindByName = true;
                                lcCommand.ArrayBindCount = LiRefnumber.Count();
                                pRefnumber.Value = LiRefnumber.ToArray();
                                pActdate.Value = LiActdate.ToArray();
                                pSlno.Value = LiSlno.ToArray();
                                pCode.Value = LiCode.ToArray();
                                pdiscription.Value = LiDescription.ToArray();
                                lcCommand.Parameters.Clear();
                                lcCommand.Parameters.Add(pdiscription);
                                lcCommand.Parameters.Add(pRefnumber);
                                lcCommand.Parameters.Add(pActdate);
                                lcCommand.Parameters.Add(pCode);
                                // pSlno is bound only when llSlnobind marks a cMsgBmcode4 or
                                // cMsgBmcode5 statement. A cMsgBmcode3 row that lands in the main
                                // lists adds nothing to LiSlno, so for such a group that list can
                                // be shorter than ArrayBindCount.
                                if (llSlnobind)
                                {
                                    lcCommand.Parameters.Add(pSlno);
                                }
                                lcCommand.ExecuteNonQuery();
                                llSlnobind = false;
                                // Only the five main lists are cleared here, so the next group
                                // starts empty; the clear happens only when the flush actually
                                // executed.
                                LiRefnumber.Clear(); LiActdate.Clear(); LiSlno.Clear(); LiCode.Clear(); LiDescription.Clear();
                            }
                        }
                    }

                    // A cMsgBmcode4 row triggers a lookup query assembled from many fixed
                    // fragments, some of them repeated, with the firm number, the financial year
                    // and this row's date spliced in. The rows returned decide how many entries
                    // this source row contributes to the main lists.
                    if (Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cMsgAuditReportcode]).Trim() == A.Msg.cMsgBmcode4)
                    {
                        DataTable loAlertdoc = new DataTable();
                        lcErrorInsert = string.Empty;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry01;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry02;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry03;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry04;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry05;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry06;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry07;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry08;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry09;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry04;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry05;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry06;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry07;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry10;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry11;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry12;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry13;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry14;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry15;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry16;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry11;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry17;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry13;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry14;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry15;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry18;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry19;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry20;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry21;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry22;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry23;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry24;
                        // gcFirmnumber and gnFinancialyear are inserted as raw text. Among the
                        // values spliced into this query, only the row's date goes through
                        // SqlLiteralText.
                        lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmcode4qry25 + loLdcommon.gcFirmnumber + A.Msg.cMsgBmvalueend;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry26;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry27;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry28;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry29;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry30;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry31;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry32;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry33;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry34;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry35;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry36;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry37;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry38;
                        lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmcode4qry39 + loLdcommon.gnFinancialyear.ToString() + A.Msg.cMsgNullValues;
                        // SqlLiteralText doubles every single quote, so a date cell read as 0'1 is
                        // written into the query as 0''1.
                        lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmcode4qry40 + SqlLiteralText(Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cMsgActualcolumaactdate])) + A.Msg.cMsgBmcode4qry41;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry42;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry43;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry44;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry45;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry46;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry47;
                        lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmcode4qry48 + loLdcommon.gcFirmnumber + A.Msg.cMsgBmvalueend;
                        lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmcode4qry49 + loLdcommon.gnFinancialyear.ToString() + A.Msg.cMsgNullValues;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry50;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry51;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry52;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry53;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry54;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry55;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry56;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry57;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry58;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry59;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry60;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry61;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry55;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry56;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry57;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry58;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry62;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry63;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry64;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry04;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry05;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry65;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry07;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry66;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry67;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry68;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry69;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry70;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry71;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry72;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry73;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry74;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry75;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry76;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry77;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry78;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry79;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry80;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry75;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry76;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry77;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry81;
                        // moDataadapter is a field on loLdcommon and is replaced by a new adapter
                        // for each lookup. The query runs on the shared gcConn, so it sees that
                        // connection's session.
                        loLdcommon.moDataadapter = new OracleDataAdapter(lcErrorInsert, loLdcommon.gcConn);
                        loLdcommon.moDataadapter.Fill(loAlertdoc);
                        if (loAlertdoc.Rows.Count > 0)
                        {
                            for (int lnx = 0; lnx <= loAlertdoc.Rows.Count - 1; lnx++)
                            {
                                // The test compares the total row count with the count column of
                                // row 0 on every pass, so it gives the same answer for every lnx:
                                // either every lookup row is added or none is. Example: three rows
                                // with 3 in the first row's count column add three entries, each
                                // with its own slno; with 2 there, no entry is added.
                                if (loAlertdoc.Rows.Count == Convert.ToInt32(loAlertdoc.Rows[0][A.Msg.cMsgActualcolumacount]))
                                {
                                    LiSlno.Add(Convert.ToString(loAlertdoc.Rows[lnx][A.Msg.cMsgActualcolumaSlno]));
                                    LiActdate.Add(Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cMsgActualcolumaactdate]));
                                    LiCode.Add(Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cMsgActualcolumaCode]));
                                    LiDescription.Add(Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cDiscription]));
                                    LiRefnumber.Add(Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cMsgActualcolumaRefnumber]));
                                }
                            }
                        }
                        else
                        {
                            // When the lookup returns nothing, the source row is still recorded
                            // once, with cMsgNullValues as its slno, so LiSlno stays the same
                            // length as the other four lists.
                            LiSlno.Add(A.Msg.cMsgNullValues);
                            LiActdate.Add(Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cMsgActualcolumaactdate]));
                            LiCode.Add(Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cMsgActualcolumaCode]));
                            LiDescription.Add(Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cDiscription]));
                            LiRefnumber.Add(Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cMsgActualcolumaRefnumber]));
                        }
                        lcAuditcode = Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cMsgAuditReportcode]).Trim();
                        loAlertdoc?.Dispose(); loAlertdoc = null;
                    }
                    else if (Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cMsgAuditReportcode]).Trim() == A.Msg.cMsgBmcode3)
                    {
                        // cMsgBmcode3 rows are handled only when their date differs from the last
                        // handled cMsgBmcode3 date. A run of such rows with the same date
                        // therefore costs one lookup, and only the first row of the run is
                        // recorded.
                        if (lcLastactdate != Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cMsgActualcolumaactdate]))
                        {
                            DataTable loDupapp = new DataTable();
                            lcErrorInsert = string.Empty;
                            lcErrorInsert = A.Msg.cMsgBmcode3qry1;
                            lcErrorInsert += A.Msg.cMsgBmcode3qry2;
                            lcErrorInsert += A.Msg.cMsgBmcode3qry3;
                            lcErrorInsert += A.Msg.cMsgBmcode3qry4;
                            // The ref number, date and description of the row are each escaped
                            // with SqlLiteralText and closed with cMsgBmvalueend before the next
                            // fragment is added.
                            lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmcode3qry5 + SqlLiteralText(Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cMsgActualcolumaRefnumber])) + A.Msg.cMsgBmvalueend;
                            lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmcode3qry6 + SqlLiteralText(Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cMsgActualcolumaactdate])) + A.Msg.cMsgBmvalueend;
                            lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmcode3qry7 + SqlLiteralText(Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cDiscription])) + A.Msg.cMsgBmvalueend;
                            loLdcommon.moDataadapter = new OracleDataAdapter(lcErrorInsert, loLdcommon.gcConn);
                            loLdcommon.moDataadapter.Fill(loDupapp);
                            // More than one lookup row sends every lookup row to the side lists,
                            // each paired with this source row's date, description and ref number.
                            if (loDupapp.Rows.Count > 1)
                            {
                                for (int lnz = 0; lnz <= loDupapp.Rows.Count - 1; lnz++)
                                {
                                    LiMeta.Add(Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cMsgActualcolumaactdate]));
                                    LiValue.Add(Convert.ToString(loDupapp.Rows[lnz][A.Msg.cMsgActualcolumavalue]));
                                    LiVouchdescription.Add(Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cDiscription]));
                                    LiType.Add(Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cMsgActualcolumaRefnumber]));
                                }
                            }
                            else
                            {
                                // With exactly one lookup row, it goes to the side lists only if
                                // its value differs from the row's description. String.Equals is
                                // ordinal and case-sensitive, so a value X1 against a description
                                // x1 counts as different.
                                if (loDupapp.Rows.Count == 1 && !Convert.ToString(loDupapp.Rows[0][A.Msg.cMsgActualcolumavalue]).Equals(Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cDiscription])))
                                {
                                    LiMeta.Add(Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cMsgActualcolumaactdate]));
                                    LiValue.Add(Convert.ToString(loDupapp.Rows[0][A.Msg.cMsgActualcolumavalue]));
                                    LiVouchdescription.Add(Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cDiscription]));
                                    LiType.Add(Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cMsgActualcolumaRefnumber]));
                                }
                                else
                                {
                                    // No lookup rows, or one row whose value equals the
                                    // description, puts the source row into the main lists. LiSlno
                                    // gets no entry, which the flush's llSlnobind check accounts
                                    // for.
                                    LiActdate.Add(Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cMsgActualcolumaactdate]));
                                    LiCode.Add(Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cMsgActualcolumaCode]));
                                    LiDescription.Add(Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cDiscription]));
                                    LiRefnumber.Add(Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cMsgActualcolumaRefnumber]));
                                }
                            }
                            lcAuditcode = Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cMsgAuditReportcode]).Trim();
                            // The date is remembered only when the lookup actually ran, so the
                            // skip test always compares against the last processed date.
                            lcLastactdate = Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cMsgActualcolumaactdate]);
                        }
                    }
                    else if (Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cMsgAuditReportcode]).Trim() == A.Msg.cMsgBmcode5)
                    {
                        DataTable loAlertvou = new DataTable();
                        lcErrorInsert = string.Empty;
                        lcErrorInsert = A.Msg.cMsgBmcode5qry01;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry02;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry03;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry03;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry04;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry06;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry05;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry06;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry07;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry03;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry04;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry06;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry05;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry08;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry09;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry10;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry13;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry11;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry12;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry13;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry14;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry15;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry09;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry16;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry13;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry17;
                        lcErrorInsert += A.Msg.cMsgBmcode4qry13;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry13;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry14;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry18;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry19;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry20;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry21;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry22;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry23;
                        lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmcode5qry24 + loLdcommon.gcFirmnumber + A.Msg.cMsgBmvalueend;
                        lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmcode5qry25 + loLdcommon.gnFinancialyear.ToString() + A.Msg.cMsgNullValues;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry26;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry27;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry28;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry29;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry30;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry31;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry32;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry33;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry34;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry35;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry36;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry37;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry38;
                        lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmcode5qry39 + SqlLiteralText(Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cMsgActualcolumaactdate])) + A.Msg.cMsgBmcode5qry40;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry41;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry42;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry43;
                        lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmcode5qry44 + loLdcommon.gnFinancialyear.ToString() + A.Msg.cMsgNullValues;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry45;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry46;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry47;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry48;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry49;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry50;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry51;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry52;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry53;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry54;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry55;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry56;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry57;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry58;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry52;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry53;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry54;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry59;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry60;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry61;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry62;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry63;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry64;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry65;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry66;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry67;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry68;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry69;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry70;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry71;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry72;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry73;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry74;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry75;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry76;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry77;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry76;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry65;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry78;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry79;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry80;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry81;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry76;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry82;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry76;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry65;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry78;
                        lcErrorInsert += A.Msg.cMsgBmcode5qry83;
                        loLdcommon.moDataadapter = new OracleDataAdapter(lcErrorInsert, loLdcommon.gcConn);
                        loLdcommon.moDataadapter.Fill(loAlertvou);
                        if (loAlertvou.Rows.Count > 0)
                        {
                            int lnb = 0;
                            while (lnb <= loAlertvou.Rows.Count - 1)
                            {
                                // Unlike the cMsgBmcode4 branch, this test is made on each lookup
                                // row separately. A row is kept if the total row count equals its
                                // count column, or if its count is 0 and both its Drcount and
                                // Crcount columns are 1. Example with two rows: a first row with
                                // count 2 is kept; a second row with count 0, Drcount 1 and
                                // Crcount 1 is kept too. With no lookup rows this branch records
                                // nothing, where cMsgBmcode4 records a placeholder.
                                if (loAlertvou.Rows.Count == Convert.ToInt32(loAlertvou.Rows[lnb][A.Msg.cMsgActualcolumacount])
                                    || (Convert.ToInt32(loAlertvou.Rows[lnb][A.Msg.cMsgActualcolumacount]) == 0
                                        && Convert.ToInt32(loAlertvou.Rows[lnb][A.Msg.cMsgActualcolumaDrcount]) == 1
                                        && Convert.ToInt32(loAlertvou.Rows[lnb][A.Msg.cMsgActualcolumaCrcount]) == 1))
                                {
                                    LiSlno.Add(Convert.ToString(loAlertvou.Rows[lnb][A.Msg.cMsgActualcolumaSlno]));
                                    LiActdate.Add(Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cMsgActualcolumaactdate]));
                                    LiCode.Add(Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cMsgActualcolumaCode]));
                                    LiDescription.Add(Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cDiscription]));
                                    LiRefnumber.Add(Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cMsgActualcolumaRefnumber]));
                                }
                                lnb++;
                            }
                        }
                        loAlertvou?.Dispose(); loAlertvou = null;
                    }
                    else
                    {
                        // Any other report code contributes exactly one entry per row, with
                        // cMsgNullValues as slno, so LiSlno stays aligned with LiRefnumber.
                        LiSlno.Add(A.Msg.cMsgNullValues);
                        LiActdate.Add(Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cMsgActualcolumaactdate]));
                        LiCode.Add(Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cMsgActualcolumaCode]));
                        LiDescription.Add(Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cDiscription]));
                        LiRefnumber.Add(Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cMsgActualcolumaRefnumber]));
                    }
                    // Runs after every branch, including a cMsgBmcode3 row skipped for its date,
                    // so the next pass always compares against this row's trimmed code.
                    lcAuditcode = Convert.ToString(loBranchtable.Rows[lnh][A.Msg.cMsgAuditReportcode]).Trim();
                    lnh++;
                }

                // The last group is written here, because the loop only writes a group when a
                // later row has a different code. With no rows at all, lcAuditcode stays empty and
                // LiRefnumber has no entries, so nothing is executed.
                switch (lcAuditcode.Trim())
                {
                    case A.Msg.cMsgBmcode1:
                        {
                            lcErrorInsert = string.Empty;
                            lcErrorInsert = A.Msg.cMsgBminsertinto + Convert.ToString(lcAuditcode).Trim() + A.Msg.cMsgNullValues;
                            lcErrorInsert += A.Msg.cMsgBmcode1columns;
                            lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmselect + lcAuditcode.Trim() + A.Msg.cMsgBmfrom + lcAuditcode.Trim() + A.Msg.cMsgBmwhere;
                            lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmand + lcAuditcode.Trim() + A.Msg.cMsgBmcode1condition;
                            break;
                        }
                    case A.Msg.cMsgBmcode2:
                        {
                            lcErrorInsert = string.Empty;
                            lcErrorInsert = A.Msg.cMsgBminsertinto + Convert.ToString(lcAuditcode).Trim() + A.Msg.cMsgNullValues;
                            lcErrorInsert += A.Msg.cMsgBmcode2columns;
                            lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmselect + lcAuditcode.Trim() + A.Msg.cMsgBmfrom + lcAuditcode.Trim() + A.Msg.cMsgBmwhere;
                            lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmand + lcAuditcode.Trim() + A.Msg.cMsgBmcode2condition;
                            break;
                        }
                    case A.Msg.cMsgBmcode3:
                        {
                            // For the final group the side statement is taken from
                            // cMsgBmcode3bindfinal1 and cMsgBmcode3bindfinal2 instead of the four
                            // cMsgBmcode3bind fragments used inside the loop; the arrays and their
                            // count are bound the same way.
                            if (LiVouchdescription.Count > 0)
                            {
                                lcErrorInsert = string.Empty;
                                lcErrorInsert = A.Msg.cMsgBmcode3bindfinal1;
                                lcErrorInsert += A.Msg.cMsgBmcode3bindfinal2;
                                lcCommand.CommandText = lcErrorInsert;
                                lcCommand.CommandType = CommandType.Text;
                                lcCommand.BindByName = true;
                                lcCommand.ArrayBindCount = LiType.Count();
                                pType.Value = LiType.ToArray();
                                pMeta.Value = LiMeta.ToArray();
                                pValue.Value = LiValue.ToArray();
                                lcCommand.Parameters.Clear();
                                lcCommand.Parameters.Add(pType);
                                lcCommand.Parameters.Add(pValue);
                                lcCommand.Parameters.Add(pMeta);
                                lcCommand.ExecuteNonQuery();
                            }
                            lcErrorInsert = string.Empty;
                            lcErrorInsert = A.Msg.cMsgBminsertinto + Convert.ToString(lcAuditcode).Trim() + A.Msg.cMsgNullValues;
                            lcErrorInsert += A.Msg.cMsgBmcode3columns;
                            lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmselect + lcAuditcode.Trim() + A.Msg.cMsgBmcode3from + lcAuditcode.Trim() + A.Msg.cMsgBmcode3where;
                            lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmand + lcAuditcode.Trim() + A.Msg.cMsgBmcode3condition;
                            break;
                        }
                    case A.Msg.cMsgBmcode4:
                        {
                            if (LiRefnumber.Count > 0)
                            {
                                lcAuditcode = A.Msg.cMsgBmcode4;
                                lcErrorInsert = string.Empty;
                                lcErrorInsert = A.Msg.cMsgBminsertinto + Convert.ToString(lcAuditcode).Trim() + A.Msg.cMsgNullValues;
                                lcErrorInsert += A.Msg.cMsgBmalertcolumns;
                                lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmselect + lcAuditcode.Trim() + A.Msg.cMsgBmalertfrom;
                                lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmand + lcAuditcode.Trim() + A.Msg.cMsgBmalertwhere;
                                lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmand + lcAuditcode.Trim() + A.Msg.cMsgBmalertcondition;
                                lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmand + lcAuditcode.Trim() + A.Msg.cMsgBmalertyear + loLdcommon.gnFinancialyear.ToString() + A.Msg.cMsgNullValues;
                                lcCommand.CommandText = lcErrorInsert;
                                lcCommand.CommandType = CommandType.Text;
                                lcCommand.BindByName = true;
                                lcCommand.ArrayBindCount = LiRefnumber.Count();
                                pRefnumber.Value = LiRefnumber.ToArray();
                                pCode.Value = LiCode.ToArray();
                                pdiscription.Value = LiDescription.ToArray();
                                pSlno.Value = LiSlno.ToArray();
                                lcCommand.Parameters.Clear();
                                lcCommand.Parameters.Add(pdiscription);
                                lcCommand.Parameters.Add(pRefnumber);
                                lcCommand.Parameters.Add(pCode);
                                lcCommand.Parameters.Add(pSlno);
                                lcCommand.ExecuteNonQuery();

                                lcAuditcode = A.Msg.cMsgJVouchersnotinbsaThread;
                                lcErrorInsert = string.Empty;
                                lcErrorInsert = A.Msg.cMsgBminsertinto + Convert.ToString(lcAuditcode).Trim() + A.Msg.cMsgNullValues;
                                lcErrorInsert += A.Msg.cMsgBmalertcolumns;
                                lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmselect + lcAuditcode.Trim() + A.Msg.cMsgBmfrom + lcAuditcode.Trim() + A.Msg.cMsgBmwhere;
                                lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmand + lcAuditcode.Trim() + A.Msg.cMsgBmalertwhere;
                                lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmalertjoin + lcAuditcode.Trim() + A.Msg.cMsgBmalertjoincondition;
                                lcErrorInsert += A.Msg.cMsgBmalertvouchercondition;
                                lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmalertvoucheryear + loLdcommon.gnFinancialyear.ToString() + A.Msg.cMsgNullValues;
                                lcCommand.CommandText = lcErrorInsert;
                                lcCommand.CommandType = CommandType.Text;
                                lcCommand.BindByName = true;
                                lcCommand.ArrayBindCount = LiRefnumber.Count();
                                pRefnumber.Value = LiRefnumber.ToArray();
                                pActdate.Value = LiActdate.ToArray();
                                pCode.Value = LiCode.ToArray();
                                pdiscription.Value = LiDescription.ToArray();
                                pSlno.Value = LiSlno.ToArray();
                                lcCommand.Parameters.Clear();
                                lcCommand.Parameters.Add(pdiscription);
                                lcCommand.Parameters.Add(pRefnumber);
                                lcCommand.Parameters.Add(pActdate);
                                lcCommand.Parameters.Add(pCode);
                                lcCommand.Parameters.Add(pSlno);
                                lcCommand.ExecuteNonQuery();

                                lcAuditcode = A.Msg.cMsgBVouchersnotinbsaThread;
                                lcErrorInsert = string.Empty;
                                lcErrorInsert = A.Msg.cMsgBminsertinto + Convert.ToString(lcAuditcode).Trim() + A.Msg.cMsgNullValues;
                                lcErrorInsert += A.Msg.cMsgBmalertcolumns;
                                lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmselect + lcAuditcode.Trim() + A.Msg.cMsgBmfrom + lcAuditcode.Trim() + A.Msg.cMsgBmwhere;
                                lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmand + lcAuditcode.Trim() + A.Msg.cMsgBmalertwhere;
                                lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmalertjoin + lcAuditcode.Trim() + A.Msg.cMsgBmalertjoincondition;
                                lcErrorInsert += A.Msg.cMsgBmalertdocvoucondition;
                                lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmalertdocvouyear + loLdcommon.gnFinancialyear.ToString() + A.Msg.cMsgNullValues;
                                llSlnobind = true;
                            }
                            break;
                        }
                    case A.Msg.cMsgBmcode5:
                        {
                            if (LiRefnumber.Count > 0)
                            {
                                lcAuditcode = A.Msg.cMsgBmcode5;
                                lcErrorInsert = string.Empty;
                                lcErrorInsert = A.Msg.cMsgBminsertinto + Convert.ToString(lcAuditcode).Trim() + A.Msg.cMsgNullValues;
                                lcErrorInsert += A.Msg.cMsgBmalertcolumns;
                                lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmselect + lcAuditcode.Trim() + A.Msg.cMsgBmfrom + lcAuditcode.Trim() + A.Msg.cMsgBmcode5where;
                                lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmand + lcAuditcode.Trim() + A.Msg.cMsgBmalertwhere;
                                lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmand + lcAuditcode.Trim() + A.Msg.cMsgBmalertyear + loLdcommon.gnFinancialyear.ToString() + A.Msg.cMsgNullValues;
                                lcCommand.CommandText = lcErrorInsert;
                                lcCommand.CommandType = CommandType.Text;
                                lcCommand.BindByName = true;
                                lcCommand.ArrayBindCount = LiRefnumber.Count();
                                pRefnumber.Value = LiRefnumber.ToArray();
                                pCode.Value = LiCode.ToArray();
                                pdiscription.Value = LiDescription.ToArray();
                                pSlno.Value = LiSlno.ToArray();
                                lcCommand.Parameters.Clear();
                                lcCommand.Parameters.Add(pdiscription);
                                lcCommand.Parameters.Add(pRefnumber);
                                lcCommand.Parameters.Add(pCode);
                                lcCommand.Parameters.Add(pSlno);
                                lcCommand.ExecuteNonQuery();

                                lcAuditcode = A.Msg.cMsgJVouchersnotinbsaThread;
                                lcErrorInsert = string.Empty;
                                lcErrorInsert = A.Msg.cMsgBminsertinto + Convert.ToString(lcAuditcode).Trim() + A.Msg.cMsgNullValues;
                                lcErrorInsert += A.Msg.cMsgBmalertcolumns;
                                lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmselect + lcAuditcode.Trim() + A.Msg.cMsgBmfrom + lcAuditcode.Trim() + A.Msg.cMsgBmwhere;
                                lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmand + lcAuditcode.Trim() + A.Msg.cMsgBmalertwhere;
                                lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmalertjoin + lcAuditcode.Trim() + A.Msg.cMsgBmcode5joincondition;
                                lcErrorInsert += A.Msg.cMsgBmalertvouchercondition;
                                lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmcode5voucheryear + loLdcommon.gnFinancialyear.ToString() + A.Msg.cMsgNullValues;
                                lcCommand.CommandText = lcErrorInsert;
                                lcCommand.CommandType = CommandType.Text;
                                lcCommand.BindByName = true;
                                lcCommand.ArrayBindCount = LiRefnumber.Count();
                                pRefnumber.Value = LiRefnumber.ToArray();
                                pActdate.Value = LiActdate.ToArray();
                                pCode.Value = LiCode.ToArray();
                                pdiscription.Value = LiDescription.ToArray();
                                pSlno.Value = LiSlno.ToArray();
                                lcCommand.Parameters.Clear();
                                lcCommand.Parameters.Add(pdiscription);
                                lcCommand.Parameters.Add(pRefnumber);
                                lcCommand.Parameters.Add(pActdate);
                                lcCommand.Parameters.Add(pCode);
                                lcCommand.Parameters.Add(pSlno);
                                lcCommand.ExecuteNonQuery();

                                lcAuditcode = A.Msg.cMsgBVouchersnotinbsaThread;
                                lcErrorInsert = string.Empty;
                                lcErrorInsert = A.Msg.cMsgBminsertinto + Convert.ToString(lcAuditcode).Trim() + A.Msg.cMsgNullValues;
                                lcErrorInsert += A.Msg.cMsgBmalertcolumns;
                                lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmselect + lcAuditcode.Trim() + A.Msg.cMsgBmfrom + lcAuditcode.Trim() + A.Msg.cMsgBmwhere;
                                lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmand + lcAuditcode.Trim() + A.Msg.cMsgBmalertwhere;
                                lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmalertjoin + lcAuditcode.Trim() + A.Msg.cMsgBmcode5joincondition;
                                lcErrorInsert += A.Msg.cMsgBmalertdocvoucondition;
                                lcErrorInsert = lcErrorInsert + A.Msg.cMsgBmalertdocvouyear + loLdcommon.gnFinancialyear.ToString() + A.Msg.cMsgNullValues;
                                llSlnobind = true;
                            }
                            break;
                        }
                }

                // This final flush binds the same parameters as the in-loop flush. Its LiRefnumber
                // check again keeps any leftover lookup text from being executed when nothing was
                // collected.
                if (!string.IsNullOrWhiteSpace(lcErrorInsert))
                {
                    if (LiRefnumber.Count > 0)
                    {
                        lcCommand.CommandText = lcErrorInsert;
                        lcCommand.CommandType = CommandType.Text;
                        lcCommand.BindByName = true;
                        lcCommand.ArrayBindCount = LiRefnumber.Count();
                        pSlno.Value = LiSlno.ToArray();
                        pRefnumber.Value = LiRefnumber.ToArray();
                        pActdate.Value = LiActdate.ToArray();
                        pCode.Value = LiCode.ToArray();
                        pdiscription.Value = LiDescription.ToArray();
                        lcCommand.Parameters.Clear();
                        lcCommand.Parameters.Add(pdiscription);
                        lcCommand.Parameters.Add(pRefnumber);
                        lcCommand.Parameters.Add(pActdate);
                        lcCommand.Parameters.Add(pCode);
                        if (llSlnobind)
                        {
                            lcCommand.Parameters.Add(pSlno);
                        }
                        lcCommand.ExecuteNonQuery();
                    }
                }

                // The main thread waits here for the thirteen workers. A worker counts as finished
                // when it is null, Stopped or Unstarted; the comparisons are exact, so any other
                // state keeps the loop waiting.
                while (true)
                {
                    //if all threads are dead then switch to commit else to status
                    if (((t1 == null)
                        || ((t1 != null) && (t1.ThreadState == System.Threading.ThreadState.Stopped)) || ((t1 != null) && (t1.ThreadState == System.Threading.ThreadState.Unstarted)))
                        && ((t2 == null)
                        || ((t2 != null) && (t2.ThreadState == System.Threading.ThreadState.Stopped)) || ((t2 != null) && (t2.ThreadState == System.Threading.ThreadState.Unstarted)))
                        && ((t3 == null)
                        || ((t3 != null) && (t3.ThreadState == System.Threading.ThreadState.Stopped)) || ((t3 != null) && (t3.ThreadState == System.Threading.ThreadState.Unstarted)))
                        && ((t4 == null)
                        || ((t4 != null) && (t4.ThreadState == System.Threading.ThreadState.Stopped)) || ((t4 != null) && (t4.ThreadState == System.Threading.ThreadState.Unstarted)))
                        && ((t5 == null)
                        || ((t5 != null) && (t5.ThreadState == System.Threading.ThreadState.Stopped)) || ((t5 != null) && (t5.ThreadState == System.Threading.ThreadState.Unstarted)))
                        && ((t6 == null)
                        || ((t6 != null) && (t6.ThreadState == System.Threading.ThreadState.Stopped)) || ((t6 != null) && (t6.ThreadState == System.Threading.ThreadState.Unstarted)))
                        && ((t7 == null)
                        || ((t7 != null) && (t7.ThreadState == System.Threading.ThreadState.Stopped)) || ((t7 != null) && (t7.ThreadState == System.Threading.ThreadState.Unstarted)))
                        && ((t8 == null)
                        || ((t8 != null) && (t8.ThreadState == System.Threading.ThreadState.Stopped)) || ((t8 != null) && (t8.ThreadState == System.Threading.ThreadState.Unstarted)))
                        && ((t9 == null)
                        || ((t9 != null) && (t9.ThreadState == System.Threading.ThreadState.Stopped)) || ((t9 != null) && (t9.ThreadState == System.Threading.ThreadState.Unstarted)))
                        && ((t10 == null)
                        || ((t10 != null) && (t10.ThreadState == System.Threading.ThreadState.Stopped)) || ((t10 != null) && (t10.ThreadState == System.Threading.ThreadState.Unstarted)))
                        && ((t11 == null)
                        || ((t11 != null) && (t11.ThreadState == System.Threading.ThreadState.Stopped)) || ((t11 != null) && (t11.ThreadState == System.Threading.ThreadState.Unstarted)))
                        && ((t12 == null)
                        || ((t12 != null) && (t12.ThreadState == System.Threading.ThreadState.Stopped)) || ((t12 != null) && (t12.ThreadState == System.Threading.ThreadState.Unstarted)))
                        && ((t13 == null)
                        || ((t13 != null) && (t13.ThreadState == System.Threading.ThreadState.Stopped)) || ((t13 != null) && (t13.ThreadState == System.Threading.ThreadState.Unstarted))))
                    {
                        break;
                    }

                    // A message from any worker ends the wait early, unless its first two
                    // characters equal cMsgUserAbortion, in which case the loop keeps waiting for
                    // the workers. Substring(0, 2) throws for a message of only one character, and
                    // that exception goes to the catch.
                    if (!string.IsNullOrEmpty(loLdcommon.gcErrormessage))
                    {
                        if (loLdcommon.gcErrormessage.Substring(0, 2) != A.Msg.cMsgUserAbortion)
                        {
                            // Only threads whose state is exactly Running are aborted; the loop
                            // then exits without waiting for them to stop.
                            if (t1.ThreadState == System.Threading.ThreadState.Running) { t1.Abort(); }
                            if (t2.ThreadState == System.Threading.ThreadState.Running) { t2.Abort(); }
                            if (t3.ThreadState == System.Threading.ThreadState.Running) { t3.Abort(); }
                            if (t4.ThreadState == System.Threading.ThreadState.Running) { t4.Abort(); }
                            if (t5.ThreadState == System.Threading.ThreadState.Running) { t5.Abort(); }
                            if (t6.ThreadState == System.Threading.ThreadState.Running) { t6.Abort(); }
                            if (t7.ThreadState == System.Threading.ThreadState.Running) { t7.Abort(); }
                            if (t8.ThreadState == System.Threading.ThreadState.Running) { t8.Abort(); }
                            if (t9.ThreadState == System.Threading.ThreadState.Running) { t9.Abort(); }
                            if (t10.ThreadState == System.Threading.ThreadState.Running) { t10.Abort(); }
                            if (t11.ThreadState == System.Threading.ThreadState.Running) { t11.Abort(); }
                            if (t12.ThreadState == System.Threading.ThreadState.Running) { t12.Abort(); }
                            if (t13.ThreadState == System.Threading.ThreadState.Running) { t13.Abort(); }
                            break;
                        }
                    }
                    // Workers are polled every thirty seconds, so a worker that has finished can
                    // go unnoticed for up to thirty seconds.
                    Thread.Sleep(30000);
                }
                // The worker's message is thrown as an exception so the catch handles it: it logs
                // the message, rolls back lcUpdtranrep and re-runs cMsgEnabelTrigger.
                if (!string.IsNullOrEmpty(loLdcommon.gcErrormessage) && loLdcommon.gcErrormessage.Substring(0, 2) != A.Msg.cMsgUserAbortion) throw new Exception(loLdcommon.gcErrormessage);

                Thread tP = null;
                // The five loLdcommon methods run on their own threads, each started and followed
                // by a thirty-second pause, so at least 150 seconds pass before the error check
                // below runs.
                tP = new Thread(loLdcommon.SaveProcessThStartbranchmision) { Name = "tpized" };
                tP.Start();
                Thread.Sleep(30000);
                Thread tS = null;
                tS = new Thread(loLdcommon.SaveProcessThstatus) { Name = "tstatus" };
                tS.Start();
                Thread.Sleep(30000);
                Thread tScr = null;
                tScr = new Thread(loLdcommon.SaveProcessThSchStatusdesrcpt) { Name = "tschdescr" };
                tScr.Start();
                Thread.Sleep(30000);
                Thread tW = null;
                tW = new Thread(loLdcommon.SaveProcessThSchStatusWrkngenrlldgr) { Name = "twrkn" };
                tW.Start();
                Thread.Sleep(30000);
                Thread tcP = null;
                tcP = new Thread(loLdcommon.SaveProcessThCreateProcessID) { Name = "tbcreate" };
                tcP.Start();
                Thread.Sleep(30000);
                // A non-abort message raised while the five threads were being started ends the
                // run here, through the catch.
                if (!string.IsNullOrEmpty(loLdcommon.gcErrormessage) && loLdcommon.gcErrormessage.Substring(0, 2) != A.Msg.cMsgUserAbortion) throw new Exception(loLdcommon.gcErrormessage);
                // Clearing the message drops any text left by a user abortion, so the second wait
                // loop reacts only to messages written after this point.
                loLdcommon.gcErrormessage = "";
                // This loop applies the same rules as the first one to the five loLdcommon
                // threads: wait for every thread to be null, Stopped or Unstarted, and abort the
                // Running ones when a non-abort message appears.
                while (true)
                {
                    //if all threads are dead then switch to commit else to status
                    if (((tP == null) || ((tP != null) && (tP.ThreadState == System.Threading.ThreadState.Stopped)) || ((tP != null) && (tP.ThreadState == System.Threading.ThreadState.Unstarted)))
                        && ((tS == null) || ((tS != null) && (tS.ThreadState == System.Threading.ThreadState.Stopped)) || ((tS != null) && (tS.ThreadState == System.Threading.ThreadState.Unstarted)))
                        && ((tScr == null) || ((tScr != null) && (tScr.ThreadState == System.Threading.ThreadState.Stopped)) || ((tScr != null) && (tScr.ThreadState == System.Threading.ThreadState.Unstarted)))
                        && ((tW == null) || ((tW != null) && (tW.ThreadState == System.Threading.ThreadState.Stopped)) || ((tW != null) && (tW.ThreadState == System.Threading.ThreadState.Unstarted)))
                        && ((tcP == null) || ((tcP != null) && (tcP.ThreadState == System.Threading.ThreadState.Stopped)) || ((tcP != null) && (tcP.ThreadState == System.Threading.ThreadState.Unstarted))))
                    {
                        break;
                    }

                    if (!string.IsNullOrEmpty(loLdcommon.gcErrormessage))
                    {
                        if (loLdcommon.gcErrormessage.Substring(0, 2) != A.Msg.cMsgUserAbortion)
                        {
                            if (tP.ThreadState == System.Threading.ThreadState.Running) { tP.Abort(); }
                            if (tS.ThreadState == System.Threading.ThreadState.Running) { tS.Abort(); }
                            if (tScr.ThreadState == System.Threading.ThreadState.Running) { tScr.Abort(); }
                            if (tW.ThreadState == System.Threading.ThreadState.Running) { tW.Abort(); }
                            if (tcP.ThreadState == System.Threading.ThreadState.Running) { tcP.Abort(); }
                            break;
                        }
                    }
                    Thread.Sleep(30000);
                }
                if (!string.IsNullOrEmpty(loLdcommon.gcErrormessage) && loLdcommon.gcErrormessage.Substring(0, 2) != A.Msg.cMsgUserAbortion) throw new Exception(loLdcommon.gcErrormessage);

                // The command still carries array-bound parameters and a non-zero ArrayBindCount
                // from the group statements. Clearing both makes the closing statements run once
                // each, as plain statements.
                lcCommand.Parameters.Clear(); lcCommand.ArrayBindCount = 0;
                // The closing batch runs inside lcUpdtranrep, between cMsgDisableTrigger and
                // cMsgEnabelTrigger. cMsgBranchfinal04 runs twice: after cMsgBranchfinal03 and
                // again after cMsgBranchfinal12.
                lcCommand.CommandText = A.Msg.cMsgDisableTrigger;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();

                lcCommand.CommandText = A.Msg.cMsgnsertdocvou;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();

                lcCommand.CommandText = A.Msg.cMsgBranchfinal03;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();
                lcCommand.CommandText = A.Msg.cMsgBranchfinal04;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();
                lcCommand.CommandText = A.Msg.cMsgBranchfinal05;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();
                lcCommand.CommandText = A.Msg.cMsgBranchfinal06;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();
                lcCommand.CommandText = A.Msg.cMsgBranchfinal07;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();
                lcCommand.CommandText = A.Msg.cMsgBranchfinal08;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();
                lcCommand.CommandText = A.Msg.cMsgBranchfinal09;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();
                lcCommand.CommandText = A.Msg.cMsgBranchfinal10;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();
                lcCommand.CommandText = A.Msg.cMsgBranchfinal11;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();
                lcCommand.CommandText = A.Msg.cMsgBranchfinal12;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();
                lcCommand.CommandText = A.Msg.cMsgBranchfinal04;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();
                lcCommand.CommandText = A.Msg.cMsgBranchfinal13;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();
                lcCommand.CommandText = A.Msg.cMsgBranchfinal14;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();
                lcCommand.CommandText = A.Msg.cMsgBranchfinal15;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();
                lcCommand.CommandText = A.Msg.cMsgBranchfinal16;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();
                lcCommand.CommandText = A.Msg.cMsgBranchfinal17;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();

                // cMsgEnabelTrigger is also run by the catch, so it is issued on the error path as
                // well.
                lcCommand.CommandText = A.Msg.cMsgEnabelTrigger;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();


                if (lcUpdtranrep != null)
                {
                    // Everything the main thread executed through lcCommand since BeginTransaction
                    // becomes permanent here. The first batch of fixed statements and the worker
                    // inserts were never part of this transaction.
                    lcUpdtranrep.Commit();
                }

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                lcUpdtranrep?.Dispose(); lcUpdtranrep = null;

                lcCommand?.Parameters?.Clear();
                // Setting the command and transaction to null after disposal means the finally
                // block's null-conditional calls do nothing on the success path.
                lcCommand?.Dispose(); lcCommand = null;
                loPVouchersnotinbsa?.Dispose(); loPVouchersnotinbsa = null;
                lodatatable?.Dispose(); lodatatable = null;
                loDuplicateDocno?.Dispose(); loDuplicateDocno = null;
                loUnauditdavconozeros?.Dispose(); loUnauditdavconozeros = null;
                loRVouchersnotinbsa?.Dispose();
                loDuplicateVoucher?.Dispose(); loDuplicateVoucher = null;
                loNoAuditDocvoch?.Dispose(); loNoAuditDocvoch = null;
                loNoAuditDocs?.Dispose(); loNoAuditDocs = null;
                loBSANotinBSApplication?.Dispose(); loBSANotinBSApplication = null;
                loBVouchersnotinbsa?.Dispose(); loBVouchersnotinbsa = null;
                loDuplicateAppVoucher?.Dispose(); loDuplicateAppVoucher = null;
                loAlertMerit?.Dispose(); loAlertMerit = null;
                loDivertedbanktransactions?.Dispose(); loDivertedbanktransactions = null;
                loJVouchersnotinbsa?.Dispose(); loJVouchersnotinbsa = null;
                loBranchtable?.Dispose(); loBranchtable = null;

                // The success message replaces whatever text was left in gcErrormessage, and it is
                // the caller's signal that the run committed.
                loLdcommon.gcErrormessage = A.Msg.cMsgTransactionSucceeded;
                return true;
            }
            catch (Exception ex)
            {
                //catch error

                string Error = string.Empty;
                // The position text is extracted only when cMsgLdcommonLdcommoncs matches the
                // stack trace at an index above zero; otherwise Error stays empty.
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, A.Msg.cMsgLdcommonLdcommoncs))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, A.Msg.cMsgLdcommonLdcommoncs).Index > 0)
                    {
                        // The text is cut from six characters past the first occurrence of
                        // cMsgLineSmall. If that string is absent, IndexOf returns -1 and the cut
                        // starts at index 5.
                        Error = ex.StackTrace.Substring((ex.StackTrace.IndexOf(A.Msg.cMsgLineSmall, 0) + 6));
                    }
                }

                // The message combines the exception text, this method's name and the extracted
                // position, and it replaces any earlier content of gcErrormessage.
                loLdcommon.gcErrormessage = A.Msg.cMsgStaerrormsg + " " + ex.Message + Environment.NewLine + A.Msg.cMsgMethodNamealert + " " + System.Reflection.MethodBase.GetCurrentMethod().Name + A.Msg.cMsgLineNumberalert + " " + Error;

                // lcErrorInsert is logged with the error, so the entry carries the last SQL text
                // that was built before the failure.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, "", A.Msg.cMsgNullValues, lcErrorInsert);

                // Rollback runs only if the transaction was started and still has a connection; a
                // failure before BeginTransaction skips it.
                if ((lcUpdtranrep != null) && ((lcUpdtranrep.Connection != null)))
                    lcUpdtranrep.Rollback();


                // Parameters and ArrayBindCount are reset before cMsgEnabelTrigger runs, for the
                // same reason as on the success path. This runs on every failure, including ones
                // raised before cMsgDisableTrigger was ever executed.
                lcCommand.Parameters.Clear(); lcCommand.ArrayBindCount = 0;
                lcCommand.CommandText = A.Msg.cMsgEnabelTrigger;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.ExecuteNonQuery();


                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                return false;
            }
            finally
            {
                // The finally block runs on every exit, including the early returns, and closes
                // the connection whenever it is still open.
                lcUpdtranrep?.Dispose();
                lcCommand?.Dispose();
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
            }
        }

        /// <summary>
        /// Doubles every single quote so a value can be placed inside a quoted literal in the SQL
        /// text: ab'c becomes ab''c. A null input is returned as null, and concatenating it into a
        /// string adds nothing.
        /// </summary>
        private static string SqlLiteralText(string tcValue)
        {
            return tcValue == null ? tcValue : tcValue.Replace("'", "''");
        }
        #endregion

        #region "Errorlog Application"
        // The 13 report workers: each writes its slice of the Xml file into its report's table TBM_<report code>, on its own connection.
        private void ErrorlogApplicationDuplicateVoucher(DataTable loTable, Ldcommon.ldclasslibrary loLdcommon)
        {
            // This is a thread entry point: it only fixes the code string passed to
            // ErrorlogApplicationsave, and that string matches the Name given to the thread that
            // runs it.
            ErrorlogApplicationsave(loTable, loLdcommon, A.Msg.cMsgDuplicateVouchersThread);
        }

        private void ErrorlogApplicationDuplicateAppVoucher(DataTable loTable, Ldcommon.ldclasslibrary loLdcommon)
        {
            ErrorlogApplicationsave(loTable, loLdcommon, A.Msg.cMsgDuplicateappVouchersThread);
        }

        private void ErrorlogApplicationNoAuditDocs(DataTable loTable, Ldcommon.ldclasslibrary loLdcommon)
        {
            ErrorlogApplicationsave(loTable, loLdcommon, A.Msg.cMsgNoAuditDocsThread);
        }

        private void ErrorlogApplicationNoAuditDocvoch(DataTable loTable, Ldcommon.ldclasslibrary loLdcommon)
        {
            ErrorlogApplicationsave(loTable, loLdcommon, A.Msg.cMsgNoAuditDocsvouvThread);
        }

        private void ErrorlogApplicationDivertedbanktransactions(DataTable loTable, Ldcommon.ldclasslibrary loLdcommon)
        {
            ErrorlogApplicationsave(loTable, loLdcommon, A.Msg.cMsgDivertedbanktransactionsThread);
        }

        private void ErrorlogApplicationAlertMerit(DataTable loTable, Ldcommon.ldclasslibrary loLdcommon)
        {
            ErrorlogApplicationsave(loTable, loLdcommon, A.Msg.cMsgAlertMeritThread);
        }

        private void ErrorlogApplicationDuplicateDocno(DataTable loTable, Ldcommon.ldclasslibrary loLdcommon)
        {
            ErrorlogApplicationsave(loTable, loLdcommon, A.Msg.cMsgDuplicateDocnoThread);
        }

        private void ErrorlogApplicationUnauditdavconozeros(DataTable loTable, Ldcommon.ldclasslibrary loLdcommon)
        {
            ErrorlogApplicationsave(loTable, loLdcommon, A.Msg.cMsgUnauditdavconozerosThread);
        }

        private void ErrorlogApplicationBSANotinBSApplication(DataTable loTable, Ldcommon.ldclasslibrary loLdcommon)
        {
            ErrorlogApplicationsave(loTable, loLdcommon, A.Msg.cMsgBSANotinBSApplicationThread);
        }

        private void ErrorlogApplicationPVouchersnotinbsa(DataTable loTable, Ldcommon.ldclasslibrary loLdcommon)
        {
            ErrorlogApplicationsave(loTable, loLdcommon, A.Msg.cMsgPVouchersnotinbsaThread);
        }

        private void ErrorlogApplicationRVouchersnotinbsa(DataTable loTable, Ldcommon.ldclasslibrary loLdcommon)
        {
            ErrorlogApplicationsave(loTable, loLdcommon, A.Msg.cMsgRVouchersnotinbsaThread);
        }

        private void ErrorlogApplicationJVouchersnotinbsa(DataTable loTable, Ldcommon.ldclasslibrary loLdcommon)
        {
            ErrorlogApplicationsave(loTable, loLdcommon, A.Msg.cMsgJVouchersnotinbsaThread);
        }

        private void ErrorlogApplicationBVouchersnotinbsa(DataTable loTable, Ldcommon.ldclasslibrary loLdcommon)
        {
            ErrorlogApplicationsave(loTable, loLdcommon, A.Msg.cMsgBVouchersnotinbsaThread);
        }

        /// <summary>
        /// Writes one worker's slice with a single array-bound insert on a connection of its own.
        /// It never throws: any exception is turned into a message in loLdcommon.gcErrormessage,
        /// which the main thread's wait loop reads.
        /// </summary>
        private void ErrorlogApplicationsave(DataTable loTable, Ldcommon.ldclasslibrary loLdcommon, string lcAuditcode)
        {
            try
            {
                // An empty slice ends the worker at once, without opening a connection, so a
                // report code with no rows costs nothing.
                if (loTable.Rows.Count == 0)
                    return;
                // The four lists are filled from every row in order, so entries at one index come
                // from the same row and all four lists have the same length.
                List<string> LiRefnumber = new List<string>();
                List<string> LiActdate = new List<string>();
                List<string> LiCode = new List<string>();
                List<string> LiDescription = new List<string>();
                foreach (DataRow loRow in loTable.Rows)
                {
                    LiRefnumber.Add(Convert.ToString(loRow[A.Msg.cMsgActualcolumaRefnumber]));
                    LiActdate.Add(Convert.ToString(loRow[A.Msg.cMsgActualcolumaactdate]));
                    LiCode.Add(Convert.ToString(loRow[A.Msg.cMsgActualcolumaCode]));
                    LiDescription.Add(Convert.ToString(loRow[A.Msg.cDiscription]));
                }
                using OracleConnection loConn = new OracleConnection(loLdcommon.gcConn.ConnectionString + "Password=" + loLdcommon.gcPassword + "");
                // The new connection uses the shared connection's string with a Password entry
                // appended from gcPassword. No transaction is begun on it, so lcUpdtranrep's
                // Rollback in the main method does not undo what is written here.
                loConn.Open();
                using OracleCommand lcCommand = loConn.CreateCommand();
                // The table name is the code string passed in, so each wrapper's constant decides
                // which table the rows go to.
                lcCommand.CommandText = A.Msg.cMsgBminsertinto + lcAuditcode + A.Msg.cMsgErrorlogvalues;
                lcCommand.CommandType = CommandType.Text;
                lcCommand.BindByName = true;
                // ArrayBindCount equals the row count, and every bound array has that same length,
                // so one ExecuteNonQuery inserts one row per slice entry: 40 rows in the slice
                // means 40 inserted rows in one round trip.
                lcCommand.ArrayBindCount = LiRefnumber.Count;
                // This OracleParameter constructor takes the array itself as the parameter value,
                // and BindByName matches each array to the placeholder with the same constant
                // name.
                lcCommand.Parameters.Add(new OracleParameter(A.Msg.cMsgActualauditreportcode, OracleDbType.Char, LiCode.ToArray(), ParameterDirection.Input));
                lcCommand.Parameters.Add(new OracleParameter(A.Msg.cMsgActualdescription, OracleDbType.Char, LiDescription.ToArray(), ParameterDirection.Input));
                lcCommand.Parameters.Add(new OracleParameter(A.Msg.cMsgActualrefnumber, OracleDbType.Char, LiRefnumber.ToArray(), ParameterDirection.Input));
                lcCommand.Parameters.Add(new OracleParameter(A.Msg.cMsgActualactdate, OracleDbType.Char, LiActdate.ToArray(), ParameterDirection.Input));
                lcCommand.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                // The main thread's wait loop reads this message. When its first two characters
                // differ from cMsgUserAbortion, the loop aborts any workers still Running and the
                // main method throws, which rolls back lcUpdtranrep.
                loLdcommon.gcErrormessage = A.Msg.cMsgStaerrormsg + " " + ex.Message;
            }
        }
        #endregion

        #endregion
    }
}
