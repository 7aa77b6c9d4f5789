/*
 * Runs two Oracle report queries that return job history rows for one firm and a date window as a
 * DataTable. Each row carries its job, budget, invoice, invoice-amount and lookup descriptions.
 * Both methods use the connection on the passed ldclasslibrary: they check that it is open and
 * that the process is 64-bit, add an optional operator filter, fill the table through an
 * OracleDataAdapter stored on that same object, and report the outcome in its gcErrormessage
 * field. On failure they log the message and the SQL through WriteToErrorLog and return null. The
 * finally block disposes and nulls both the adapter and the connection on the shared object on
 * every exit, so the caller must attach a new open connection before each call. AuditJobbing also
 * keeps only file numbers containing 'STGC' or 'SWTC'.
 */
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client; // Required for ODP.NET managed driver
using System.Reflection;
using Ldcommon; // Required for ldclasslibrary
using System.Text.RegularExpressions;

namespace Auditreports
{
    public partial class Audit : BLL.BllDisposable
    {
        /// <summary>
        /// Returns the filled table on success and null on any failure. In every case
        /// gcErrormessage holds the outcome text, and gcConn is left null afterwards.
        /// tnSelectioncriteria is accepted but the query text is built without it.
        /// </summary>
        public DataTable AuditJobbing(DateTime tdStartdate, DateTime tdEnddate, int tnSelectioncriteria, string tcOperator, Ldcommon.ldclasslibrary loLdcommon)
        {
            // Declared outside the try so the catch block can pass the SQL built so far to the
            // error log. A failure before the query is built logs an empty string.
            string lSql = string.Empty;
            try
            {
                // Created before the checks, but it is only returned after a successful Fill.
                // Early exits return null, not an empty table.
                DataTable loDataTable = new DataTable();

                // Requires the caller to have opened gcConn already; this method never opens it. A
                // closed or broken connection is reported as "Connection closed" and null is
                // returned.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Connection closed";
                    return null;
                }

                // Stops a 32-bit process running on a 64-bit OS, closing the connection first. On
                // a 32-bit OS both flags are false and the check passes.
                if (Environment.Is64BitOperatingSystem && Environment.Is64BitProcess == false)
                {
                    loLdcommon.gcErrormessage = "This application needs to be running as 64bit to execute successfully";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }

                // Builds an optional clause that matches the comma-separated operator codes
                // against either DEVOPER or OPRUSR. An empty or all-blank tcOperator adds nothing.
                // A null tcOperator makes Trim throw, which the catch turns into a null result.
                string lcOperator = string.Empty;
                if (!(tcOperator.Trim() == string.Empty))
                {
                    lcOperator += " AND (JOBHISTY.DEVOPER IN ('";
                    // Single quotes are stripped and each comma becomes a quote-comma-quote. For
                    // example "AB,CD" gives ('AB','CD'), making " AND (JOBHISTY.DEVOPER IN
                    // ('AB','CD') OR JOBHISTY.OPRUSR IN('AB','CD')) ". Spaces are kept, so "AB,
                    // CD" yields ' CD' with its leading space.
                    lcOperator += tcOperator.Replace("'", "").Replace(",", "','");
                    lcOperator += "')";

                    lcOperator += " OR JOBHISTY.OPRUSR IN('";
                    lcOperator += tcOperator.Replace("'", "").Replace(",", "','");
                    lcOperator += "')) ";
                }
                else
                {
                    lcOperator = "";
                }

                // The select list pairs history columns from jobhisty with the current values on
                // job; the job.* columns and the CURR-prefixed aliases come from job. Several
                // columns are pulled twice under the same name from both tables, so the adapter
                // makes the DataTable column names unique by adding suffixes.
                lSql += "SELECT jobhisty.jobnumb, jobhisty.jobwork, WORK.infordesc AS jobworkdesc,jobbudg.jobtotalbudg, ";
                lSql += "jobbudg.jobtotalact,jobhisty.docnumb,invoice.invdate,jobget.jobmissbi, invamti.INVISBILL,invoice.invexpo,invamti.INVIBILL,";
                lSql += "invamts.INVSBILL,invamtt.INVTBILL,jobhisty.nhorextra,jobhisty.WOFFEE,jobhisty.WVALUABL,jobhisty.WDISB, ";
                lSql += "jobhisty.estvalue,jobhisty.fact,jobhisty.dact,jobhisty.rate,";
                lSql += "jobhisty.OUTLAYL,job.jobopen,job.jobfileno,jobhisty.devoper AS devopername,jobhisty.oprusr,jobhisty.OPRUSREND,jobhisty.outlay, ";
                lSql += "inforuser.infordesc AS executeby,jobget.jobmissbe,joblist.listcode,infolist.infordesc AS listdesc, ";
                lSql += "jobhisty.estwoffe,jobhisty.estoutlay,jobhisty.estdisb,jobhisty.factual,job.in1desc,job.in2desc,job.in3desc,job.in4desc ,job.in5desc,job.in6desc,job.in7desc,job.in8desc,job.in9desc ";
                lSql += ",jobhisty.le1desc,jobhisty.le2desc,jobhisty.le3desc,jobhisty.le4desc,jobhisty. le5desc,jobhisty.le6desc,jobhisty.le7desc,jobhisty.le8desc,jobhisty.le9desc ";
                lSql += ",jobhisty.in1desc,jobhisty.in2desc,jobhisty.in3desc,jobhisty.in4desc ,jobhisty.in5desc ,jobhisty.in6desc ,jobhisty.in7desc,jobhisty.in8desc,jobhisty.in9desc ";
                lSql += ",job.le1desc,job.le2desc,job.le3desc,job.le4desc,job.le5desc,job.le6desc,job.le7desc ,job.le8desc,job.le9desc ";
                // The correlated subqueries look up a description in infor by code, infotype and
                // firm. They yield NULL when no row matches. Oracle raises an error if one of them
                // matches more than one row, and the catch block then handles it.
                lSql += ",(SELECT infordesc FROM infor WHERE infor.infocode = jobhisty.franback AND infor.infotype ='JOBFR' AND infor.firmnumb = jobhisty.firmnumb) AS franchisee ";
                lSql += ",(SELECT infordesc FROM INFOR WHERE INFOR.INFOCODE = JOBHISTY.JOBLEAD AND INFOR.INFOTYPE ='JOBLD' AND INFOR.FIRMNUMB = JOBHISTY.FIRMNUMB) AS lead ";
                lSql += ",jobhisty.in1font,jobhisty.in2font,jobhisty.in3font,jobhisty.in4font ,jobhisty.in5font ,jobhisty.in6font ,jobhisty.in7font ,jobhisty.in8font ,jobhisty.in9font ";
                lSql += ",jobhisty.le1font,jobhisty.le2font,jobhisty.le3font,jobhisty.le4font,jobhisty.le5font,jobhisty.le6font,jobhisty.le7font ,jobhisty.le8font ,jobhisty.le9font ";
                lSql += ",jobhisty.invnumb ";
                lSql += ",(SELECT infordesc FROM infor WHERE infor.infocode = JOB.JOBTYPE AND infor.infotype = 'JOBST' AND infor.firmnumb = JOBHISTY.firmnumb)AS jobsttypedesc ";
                lSql += ",(SELECT infortext FROM infor WHERE infor.infocode = jobhisty.deptcode AND infor.infotype = 'DEPTCODE' AND infor.firmnumb = jobhisty.firmnumb) AS deptidesc ";
                // The le9/in9 safety descriptions come from the history row here, and the
                // Currle9desc/Currin9desc pair below comes from the current job row. Both are
                // scoped to the history row's firm.
                lSql += ",(SELECT safety.infordesc FROM infor safety WHERE safety.infocode =  jobhisty.Le9 AND safety.infotype = 'CPDSAFE' AND safety.firmnumb = jobhisty.firmnumb) AS le9desc ";
                lSql += ",(SELECT safety.infordesc FROM infor safety WHERE safety.infocode =  jobhisty.In9 AND safety.infotype = 'CPDSAFE' AND safety.firmnumb = jobhisty.firmnumb) AS In9desc ";
                lSql += ",jobhisty.LE9LMIN   ";
                lSql += ",(SELECT safety.infordesc FROM infor safety WHERE safety.infocode = job.Le9 AND safety.infotype = 'CPDSAFE' AND safety.firmnumb = JOBHISTY.firmnumb) AS Currle9desc ";
                lSql += ",(SELECT safety.infordesc FROM infor safety WHERE safety.infocode = job.In9 AND safety.infotype = 'CPDSAFE' AND safety.firmnumb = JOBHISTY.firmnumb) AS Currin9desc ";
                lSql += ",jobhisty.nhorextraAFTERDISB,JOBGET.SOURCECUR,JOBGET.JOBSOURCE,JOBGET.RECRUITER ";
                // The Region subquery has no table alias on REGION or INFOCODE, so Oracle resolves
                // them against the tables in scope at that point.
                lSql += ",job.jobdisbamt,jobbudg.jobearnbv as jobEarnBV,job.jobfeeamt,invoice.invinputby,jobhisty.audjobresc,(SELECT INFORDESC FROM INFOR WHERE REGION= INFOCODE AND INFOTYPE='JOBSTREG' and firmnumb = JOBHISTY.firmnumb ) as Region ";
                lSql += ",JOBHISTY.EXCHRATE,JOBHISTY.CURRENCYUSED,JOBHISTY.ACCOUNTUSED,JOBHISTY.WhoPrintedExpense,JOBHISTY.contsauage AS contSausage,JOBHISTY.contpaysd AS contPaySD ";
                lSql += ",(SELECT infortext FROM infor WHERE INFOR.INFOCODE = JOBHISTY.CODE_JT_PREPAY AND INFOR.INFOTYPE ='CP_PREPAY' AND INFOR.firmnumb = JOBHISTY.firmnumb) AS code_jt_prepay_desc";
                lSql += ",jobhisty.ADDCHARGES, (SELECT STAFFNAME FROM STAFFMEMBER WHERE ACTIVECODE = JOBHISTY.ContsPartner AND firmnumb = JOBHISTY.FIRMNUMB ) AS OriginatingPartnerstr ";
                lSql += ",jobhisty.ben1desc,jobhisty.ben2desc,jobhisty.ben3desc,jobhisty.ben4desc,jobhisty.ben5desc,jobhisty.ben6desc,jobhisty.ben7desc,jobhisty.ben8desc,jobhisty.ben9desc ";
                lSql += ",job.ben1desc as currben1desc,job.ben2desc as currben2desc,job.ben3desc as currben3desc,job.ben4desc as currben4desc,job.ben5desc as currben5desc,job.ben6desc as currben6desc,job.ben7desc as currben7desc,job.ben8desc as currben8desc,job.ben9desc as currben9desc ";
                lSql += ",jobhisty.contsorigpart,jobhisty.contsreviwer,jobhisty.Wexpense ";
                // Maps the one-character class code to a label. Any code outside '1' to '5', or
                // NULL, gives NULL for classdesc.
                lSql += ",(CASE jobhisty.contclass WHEN '1' THEN 'Patent' WHEN '2' THEN 'TradeMark' WHEN '3' THEN 'Design' WHEN '4' THEN 'Copyright' WHEN '5' THEN 'Litigation' END) as classdesc ";
                // This method reads the flag from job, the current row; getAuditJobbingDevice
                // reads the same column from jobhisty.
                lSql += ",(CASE job.jobdevsp WHEN '0' THEN 'No' WHEN '1' THEN 'Yes' END) as devsprocedure ";
                lSql += ",job.jobAuthBy, job.jobActiDate as jobfileopen, job.JOBTRANSDT , jobhisty.firmnumb , job.REPPARTNER ";
                // Client code is built by concatenating claencod and claeinit. Oracle's || treats
                // a NULL part as empty, so a missing initial still returns the other part.
                lSql += ",jobhisty.client , (select claencod||claeinit from client where claecode = jobhisty.client) as clientcode  ";
                lSql += ",jobhisty.contshouse as houseclient ,(select claencod||claeinit from client where claecode = jobhisty.contshouse) as houseclientcode, jobhisty.cposition2  , (select clainame from client where claecode = jobhisty.client) as clienname, (select clainame from client where claecode = jobhisty.contshouse) as houseclienname , jobhisty.CLIENENCLIENINIT ";
                lSql += ",jobhisty.CLIENENCLIENCODE,job.jobbillmeth , JOBHISTY.le1amt, JOBHISTY.le2amt, JOBHISTY.le3amt, JOBHISTY.le4amt, JOBHISTY.le5amt, JOBHISTY.le6amt, JOBHISTY.le7amt, JOBHISTY.le8amt, JOBHISTY.le9amt ";
                lSql += ",JOB.LE1AMT AS CURRLE1AMT,  JOB.LE2AMT AS CURRLE2AMT, JOB.LE3AMT AS CURRLE3AMT, JOB.LE4AMT AS CURRLE4AMT, JOB.LE5AMT AS CURRLE5AMT, JOB.LE6AMT AS CURRLE6AMT, JOB.LE7AMT AS CURRLE7AMT, JOB.LE8AMT AS CURRLE8AMT, JOB.LE9AMT AS CURRLE9AMT ";
                lSql += ",JOBHISTY.in1amt, JOBHISTY.in2amt, JOBHISTY.in3amt, JOBHISTY.in4amt, JOBHISTY.in5amt, JOBHISTY.in6amt, JOBHISTY.in7amt, JOBHISTY.in8amt, JOBHISTY.in9amt ";
                lSql += ",JOB.in1amt AS CURRin1amt,  JOB.in2amt AS CURRin2amt, JOB.in3amt AS CURRin3amt, JOB.in4amt AS CURRin4amt, JOB.in5amt AS CURRin5amt, JOB.in6amt AS CURRin6amt, JOB.in7amt AS CURRin7amt, JOB.in8amt AS CURRin8amt, JOB.in9amt AS CURRin9amt ";
                lSql += ",jobhisty.ben1amt, jobhisty.ben2amt, jobhisty.ben3amt, jobhisty.ben4amt, jobhisty.ben5amt, jobhisty.ben6amt, jobhisty.ben7amt, jobhisty.ben8amt, jobhisty.ben9amt ";
                lSql += ",JOB.ben1amt AS CURRben1amt,  JOB.ben2amt AS CURRben2amt, JOB.ben3amt AS CURRben3amt, JOB.ben4amt AS CURRben4amt, JOB.ben5amt AS CURRben5amt, JOB.ben6amt AS CURRben6amt, JOB.ben7amt AS CURRben7amt, JOB.ben8amt AS CURRben8amt, JOB.ben9amt AS CURRben9amt ";
                // Every join is INNER. A history row is dropped if any joined table lacks a
                // matching row, for example an invoice without all three INVAMT types. A job with
                // several joblist rows returns one row per list entry.
                lSql += "FROM jobhisty ";
                lSql += "INNER JOIN job ON jobhisty.jobnumb = job.jobnumb ";
                lSql += "INNER JOIN jobbudg ON jobhisty.jobnumb = jobbudg.jobnumb ";
                lSql += "INNER JOIN invoice ON jobhisty.invnumb = invoice.invnumb ";
                lSql += "INNER JOIN jobget ON jobhisty.jobnumb = jobget.jobnumb ";
                lSql += "INNER JOIN joblist ON jobhisty.jobnumb = joblist.jobnumb ";
                lSql += "INNER JOIN infolist ON joblist.listcode = infolist.infocode ";
                // inforuser is matched on code and firm only, with no infotype condition. The WORK
                // alias adds infotype 'JOBWORK'.
                lSql += "INNER JOIN infor inforuser ON jobhisty.oprusr = inforuser.infocode AND inforuser.firmnumb = JOBHISTY.firmnumb ";
                lSql += "INNER JOIN INFOR WORK ON JOBHISTY.JOBWORK = WORK.INFOCODE AND WORK.INFOTYPE = 'JOBWORK' AND WORK.FIRMNUMB = JOBHISTY.FIRMNUMB ";
                // The condition compares infolist.infotype with inforlist.infotype, which ties
                // this join to the infolist join above.
                lSql += "INNER JOIN inforlist ON joblist.listcode = inforlist.infocode AND infolist.infotype = inforlist.infotype AND joblist.firmnumb = inforlist.firmnumb ";
                // INVAMT is joined three times under separate aliases, once per INVTYPE value.
                // This puts the three amount rows of one invoice side by side as columns on a
                // single output row.
                lSql += "INNER JOIN INVAMT invamti ON jobhisty.invnumb = invamti.INVNUMB AND invamti.INVTYPE = 'INVI' ";
                lSql += "INNER JOIN INVAMT invamts ON jobhisty.invnumb = invamts.INVNUMB AND invamts.INVTYPE = 'INVS' ";
                lSql += "INNER JOIN INVAMT invamtt ON jobhisty.invnumb = invamtt.INVNUMB AND invamtt.INVTYPE = 'INVT' ";
                // The dates are written in invariant culture as dd-MMM-yyyy HH:mm:ss so the month
                // abbreviation is English whatever the thread culture is. TO_TIMESTAMP parses it
                // with the matching DD-MON-YYYY HH24:MI:SS mask. BETWEEN includes both bounds.
                lSql = lSql + "WHERE ((JOBHISTY.POSTDATE BETWEEN TO_TIMESTAMP('" + tdStartdate.ToString("dd-MMM-yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "', 'DD-MON-YYYY HH24:MI:SS')";
                lSql = lSql + " AND TO_TIMESTAMP('" + tdEnddate.ToString("dd-MMM-yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "', 'DD-MON-YYYY HH24:MI:SS'))";
                // The outer parentheses wrap the OR. A row qualifies when either its posting date
                // or its invoice date falls in the window, and the firm, operator, file-number and
                // status conditions then apply to both cases.
                lSql = lSql + " OR (INVOICE.INVDATE BETWEEN TO_TIMESTAMP('" + tdStartdate.ToString("dd-MMM-yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "', 'DD-MON-YYYY HH24:MI:SS')";
                lSql = lSql + " AND TO_TIMESTAMP('" + tdEnddate.ToString("dd-MMM-yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "', 'DD-MON-YYYY HH24:MI:SS'))) ";
                // The firm number is inserted as raw text. The operator clause follows directly
                // and already starts with AND.
                lSql = lSql + "AND jobhisty.firmnumb = " + loLdcommon.gcFirmnumber + " " + lcOperator;
                lSql += Environment.NewLine;
                // This file-number filter is the only WHERE condition that AuditJobbing has and
                // getAuditJobbingDevice lacks. It tests jobhisty.JobFileNo, while the select list
                // returns job.jobfileno.
                lSql += " AND (jobhisty.JobFileNo LIKE '%STGC%' OR jobhisty.JobFileNo LIKE '%SWTC%') ";
                // Rows whose current job status is 'DEA' are excluded. The ORDER BY must stay last
                // in the statement text.
                lSql += " AND JOB.STATUS <> 'DEA' ORDER BY jobhisty.Jobfileno ";

                // The adapter is stored on the shared object rather than in a local, so the
                // finally block can dispose it on every path, including when Fill throws.
                loLdcommon.moDataadapter = new OracleDataAdapter(lSql, loLdcommon.gcConn);
                // Fill runs the query and loads all matching rows into loDataTable, creating its
                // columns from the result set.
                loLdcommon.moDataadapter.Fill(loDataTable);

                // The connection is closed as soon as the data is loaded. The finally block still
                // disposes it afterwards.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                lSql = null;
                // Success is signalled through gcErrormessage with the row count appended, for
                // example "Query Formed successfully: 42". Zero rows still count as success and
                // return an empty table.
                loLdcommon.gcErrormessage = "Query Formed successfully: " + loDataTable.Rows.Count.ToString();
                return loDataTable;
            }
            catch (Exception ex)
            {
                // Stays empty unless the stack trace contains "line" followed by digits, which
                // usually requires debug symbols.
                string lcLinenumber = string.Empty;

                if (Regex.IsMatch(ex.StackTrace, @"line (\d+)"))
                {
                    if (Regex.Match(ex.StackTrace, @"line (\d+)").Index > 0)
                    {
                        lcLinenumber = ex.StackTrace.Substring(ex.StackTrace.IndexOf("line", 0) + 5);
                    }
                }

                // Builds the user-facing message from the exception text, this method's name via
                // reflection, and the extracted position.
                loLdcommon.gcErrormessage = "Unable To Retrieve: " + ex.Message + Environment.NewLine + "Error Occured in Method: " + MethodBase.GetCurrentMethod().Name + " . Operation at: " + lcLinenumber;
                // Logs the method name, stack trace, message, firm and the SQL text built so far.
                // The empty string fills a parameter of WriteToErrorLog whose meaning is not
                // visible here.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "", lSql);

                // Closes the connection before returning null so a failed query does not leave it
                // open. The finally block then disposes it.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                return null;
            }
            finally
            {
                // This runs after every return above, including the early checks. When those
                // checks return, moDataadapter holds whatever the caller left on the shared
                // object.
                if (loLdcommon.moDataadapter != null)
                    loLdcommon.moDataadapter.Dispose();
                loLdcommon.moDataadapter = null;

                // Disposes and clears the caller's connection on every path. Any later call on the
                // same ldclasslibrary needs a new connection assigned and opened first.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }

        /// <summary>
        /// Same contract as AuditJobbing: null on failure, the outcome in gcErrormessage, and
        /// gcConn cleared afterwards. It returns the same column set without the STGC/SWTC
        /// file-number filter. tnSelectioncriteria is not used in the query.
        /// </summary>
        public DataTable getAuditJobbingDevice(DateTime tdStartdate, DateTime tdEnddate, int tnSelectioncriteria, string tcOperator, Ldcommon.ldclasslibrary loLdcommon)
        {
            string lSql = string.Empty;
            try
            {
                // Only returned after a successful Fill. The early checks return null instead.
                DataTable loDataTable = new DataTable();

                // The caller must open gcConn before calling; the method reports "Connection
                // closed" and returns null otherwise.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Connection closed";
                    return null;
                }

                // Same 64-bit guard as AuditJobbing: a 32-bit process on a 64-bit OS closes the
                // connection and returns null.
                if (Environment.Is64BitOperatingSystem && Environment.Is64BitProcess == false)
                {
                    loLdcommon.gcErrormessage = "This application needs to be running as 64bit to execute successfully";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }

                // The same optional operator clause as AuditJobbing. Quotes are stripped and
                // commas split the list, so "AB,CD" matches 'AB' or 'CD' in DEVOPER or OPRUSR.
                string lcOperator = string.Empty;
                if (!(tcOperator.Trim() == string.Empty))
                {
                    lcOperator += " AND (JOBHISTY.DEVOPER IN ('";
                    lcOperator += tcOperator.Replace("'", "").Replace(",", "','");
                    lcOperator += "')";

                    lcOperator += " OR JOBHISTY.OPRUSR IN('";
                    lcOperator += tcOperator.Replace("'", "").Replace(",", "','");
                    lcOperator += "')) ";
                }
                else
                {
                    lcOperator = "";
                }

                // The column list matches AuditJobbing except for the two lookups noted below. The
                // output table therefore has the same shape as AuditJobbing's for the same data.
                lSql += "SELECT jobhisty.jobnumb, jobhisty.jobwork, WORK.infordesc AS jobworkdesc,jobbudg.jobtotalbudg, ";
                lSql += "jobbudg.jobtotalact,jobhisty.docnumb,invoice.invdate,jobget.jobmissbi, invamti.INVISBILL,invoice.invexpo,invamti.INVIBILL, ";
                lSql += "invamts.INVSBILL,invamtt.INVTBILL,jobhisty.nhorextra,jobhisty.WOFFEE,jobhisty.WVALUABL,jobhisty.WDISB, ";
                lSql += "jobhisty.estvalue,jobhisty.fact,jobhisty.dact,jobhisty.rate,";
                lSql += "jobhisty.OUTLAYL,job.jobopen,job.jobfileno,jobhisty.devoper AS devopername,jobhisty.oprusr,jobhisty.OPRUSREND,jobhisty.outlay ";
                lSql += ",inforuser.infordesc AS executeby,jobget.jobmissbe,joblist.listcode,infolist.infordesc AS listdesc ";
                lSql += ",jobhisty.estwoffe,jobhisty.estoutlay,jobhisty.estdisb,jobhisty.factual,job.in1desc,job.in2desc,job.in3desc,job.in4desc ,job.in5desc,job.in6desc ,job.in7desc,job.in8desc,job.in9desc  ";
                lSql += ",jobhisty.le1desc,jobhisty.le2desc,jobhisty.le3desc,jobhisty.le4desc,jobhisty. le5desc ,jobhisty.le6desc,jobhisty.le7desc,jobhisty.le8desc,jobhisty.le9desc  ";
                lSql += ",jobhisty.in1desc,jobhisty.in2desc,jobhisty.in3desc,jobhisty.in4desc,jobhisty. in5desc ,jobhisty.in6desc ,jobhisty.in7desc,jobhisty.in8desc,jobhisty.in9desc  ";
                lSql += ",job.le1desc,job.le2desc,job.le3desc,job.le4desc,job.le5desc,job.le6desc,job.le7desc ,job.le8desc,job.le9desc  ";
                lSql += ",(SELECT infordesc FROM infor WHERE infor.infocode = jobhisty.franback AND infor.infotype ='JOBFR' AND infor.firmnumb = jobhisty.firmnumb) AS franchisee ";
                lSql += ",(SELECT infordesc FROM INFOR WHERE INFOR.INFOCODE = JOBHISTY.JOBLEAD AND INFOR.INFOTYPE ='JOBLD' AND INFOR.FIRMNUMB = JOBHISTY.FIRMNUMB) AS lead ";
                lSql += ",jobhisty.in1font,jobhisty.in2font,jobhisty.in3font ,jobhisty.in4font,jobhisty.in5font  ,jobhisty.in6font ,jobhisty.in7font ,jobhisty.in8font ,jobhisty.in9font  ";
                lSql += ",jobhisty.le1font,jobhisty.le2font,jobhisty.le3font,jobhisty.le4font,jobhisty.le5font,jobhisty.le6font,jobhisty.le7font ,jobhisty.le8font ,jobhisty.le9font  ";
                lSql += ",jobhisty.invnumb ";
                lSql += ",(SELECT infordesc FROM infor WHERE infor.infocode = job.jobtype AND infor.infotype = 'JOBST' AND infor.firmnumb = jobhisty.firmnumb)AS jobsttypedesc ";
                lSql += ",(SELECT infortext FROM infor WHERE infor.infocode = jobhisty.deptcode AND infor.infotype = 'DEPTCODE' AND infor.firmnumb = jobhisty.firmnumb) AS deptidesc ";
                lSql += ",(SELECT safety.infordesc FROM infor safety WHERE safety.infocode =  jobhisty.Le9 AND safety.infotype = 'CPDSAFE' AND safety.firmnumb = jobhisty.firmnumb) AS le9desc ";
                lSql += ",(SELECT safety.infordesc FROM infor safety WHERE safety.infocode =  jobhisty.In9 AND safety.infotype = 'CPDSAFE' AND safety.firmnumb = jobhisty.firmnumb) AS In9desc ";
                lSql += ",jobhisty.LE9LMIN   ";
                // Scopes the current safety lookups by job.firmnumb, while AuditJobbing uses
                // JOBHISTY.firmnumb.
                lSql += ",(SELECT safety.infordesc FROM infor safety WHERE safety.infocode = job.Le9 AND safety.infotype = 'CPDSAFE' AND safety.firmnumb = job.firmnumb) AS Currle9desc ";
                lSql += ",(SELECT safety.infordesc FROM infor safety WHERE safety.infocode = job.In9 AND safety.infotype = 'CPDSAFE' AND safety.firmnumb = job.firmnumb) AS Currin9desc ";
                lSql += ",jobhisty.nhorextraAFTERDISB,JOBGET.SOURCECUR,JOBGET.JOBSOURCE,JOBGET.RECRUITER ";
                lSql += ",job.jobdisbamt,jobbudg.jobearnbv as jobEarnBV,job.jobfeeamt,invoice.invinputby,jobhisty.audjobresc,(SELECT INFORDESC FROM INFOR WHERE REGION= INFOCODE AND INFOTYPE='JOBSTREG' and firmnumb = JOBHISTY.firmnumb ) as Region ";
                lSql += ",JOBHISTY.EXCHRATE,JOBHISTY.CURRENCYUSED,JOBHISTY.ACCOUNTUSED,JOBHISTY.WhoPrintedExpense,JOBHISTY.contsauage AS contSausage,JOBHISTY.contpaysd AS contPaySD "; 
                lSql += ",(SELECT infortext FROM infor WHERE INFOR.INFOCODE = JOBHISTY.CODE_JT_PREPAY AND INFOR.INFOTYPE ='CP_PREPAY' AND INFOR.firmnumb = JOBHISTY.firmnumb) AS code_jt_prepay_desc";
                lSql += ",jobhisty.ADDCHARGES, (SELECT STAFFNAME FROM STAFFMEMBER WHERE ACTIVECODE = JOBHISTY.ContsPartner AND firmnumb = JOBHISTY.FIRMNUMB ) AS OriginatingPartnerstr ";
                lSql += ",jobhisty.ben1desc,jobhisty.ben2desc,jobhisty.ben3desc,jobhisty.ben4desc,jobhisty.ben5desc,jobhisty.ben6desc ,jobhisty.ben7desc,jobhisty.ben8desc,jobhisty.ben9desc  ";
                lSql += ",job.ben1desc as currben1desc,job.ben2desc as currben2desc,job.ben3desc as currben3desc,job.ben4desc as currben4desc,job.ben5desc as currben5desc,job.ben6desc as currben6desc,job.ben7desc as currben7desc,job.ben8desc as currben8desc,job.ben9desc as currben9desc ";
                lSql += ",jobhisty.contsorigpart,jobhisty.contsreviwer,jobhisty.Wexpense ";
                lSql += ",(CASE jobhisty.contclass WHEN '1' THEN 'Patent' WHEN '2' THEN 'TradeMark' WHEN '3' THEN 'Design' WHEN '4' THEN 'Copyright' WHEN '5' THEN 'Litigation' END) as classdesc ";
                // Reads the flag from jobhisty; AuditJobbing reads job.jobdevsp. Values other than
                // '0' or '1' give NULL.
                lSql += ",(CASE jobhisty.jobdevsp WHEN '0' THEN 'No' WHEN '1' THEN 'Yes' END) as devsprocedure ";
                lSql += ",job.jobAuthBy, job.jobActiDate as jobfileopen, job.JOBTRANSDT , jobhisty.firmnumb , job.REPPARTNER ";
                lSql += ",jobhisty.client , (select claencod||claeinit from client where claecode = jobhisty.client) as clientcode  ";
                lSql += ",jobhisty.contshouse as houseclient ,(select claencod||claeinit from client where claecode = jobhisty.contshouse) as houseclientcode, jobhisty.cposition2  , (select clainame from client where claecode = jobhisty.client) as clienname, (select clainame from client where claecode = jobhisty.contshouse) as houseclienname , jobhisty.CLIENENCLIENINIT ";
                lSql += ",jobhisty.CLIENENCLIENCODE,job.jobbillmeth, jobhisty.le1amt, jobhisty.le2amt, jobhisty.le3amt, jobhisty.le4amt, jobhisty.le5amt, jobhisty.le6amt, jobhisty.le7amt, jobhisty.le8amt, jobhisty.le9amt  ";
                lSql += ",JOB.LE1AMT AS CURRLE1AMT,  JOB.LE2AMT AS CURRLE2AMT, JOB.LE3AMT AS CURRLE3AMT, JOB.LE4AMT AS CURRLE4AMT, JOB.LE5AMT AS CURRLE5AMT, JOB.LE6AMT AS CURRLE6AMT, JOB.LE7AMT AS CURRLE7AMT, JOB.LE8AMT AS CURRLE8AMT, JOB.LE9AMT AS CURRLE9AMT ";
                lSql += ",jobhisty.in1amt, jobhisty.in2amt, jobhisty.in3amt, jobhisty.in4amt, jobhisty.in5amt, jobhisty.in6amt, jobhisty.in7amt, jobhisty.in8amt, jobhisty.in9amt ";
                lSql += ",JOB.in1amt AS CURRin1amt,  JOB.in2amt AS CURRin2amt, JOB.in3amt AS CURRin3amt, JOB.in4amt AS CURRin4amt, JOB.in5amt AS CURRin5amt, JOB.in6amt AS CURRin6amt, JOB.in7amt AS CURRin7amt, JOB.in8amt AS CURRin8amt, JOB.in9amt AS CURRin9amt ";
                lSql += ",jobhisty.ben1amt, jobhisty.ben2amt, jobhisty.ben3amt, jobhisty.ben4amt, jobhisty.ben5amt, jobhisty.ben6amt, jobhisty.ben7amt, jobhisty.ben8amt, jobhisty.ben9amt ";
                lSql += ",JOB.ben1amt AS CURRben1amt,  JOB.ben2amt AS CURRben2amt, JOB.ben3amt AS CURRben3amt, JOB.ben4amt AS CURRben4amt, JOB.ben5amt AS CURRben5amt, JOB.ben6amt AS CURRben6amt, JOB.ben7amt AS CURRben7amt, JOB.ben8amt AS CURRben8amt, JOB.ben9amt AS CURRben9amt ";
                // Same INNER JOIN chain as AuditJobbing, so rows lacking any joined record,
                // including any of the three INVAMT types, are left out.
                lSql += "FROM jobhisty ";
                lSql += "INNER JOIN job ON jobhisty.jobnumb = job.jobnumb ";
                lSql += "INNER JOIN jobbudg ON jobhisty.jobnumb = jobbudg.jobnumb ";
                lSql += "INNER JOIN invoice ON jobhisty.invnumb = invoice.invnumb ";
                lSql += "INNER JOIN jobget ON jobhisty.jobnumb = jobget.jobnumb ";
                lSql += "INNER JOIN joblist ON jobhisty.jobnumb = joblist.jobnumb ";
                lSql += "INNER JOIN infolist ON joblist.listcode = infolist.infocode "; 
                lSql += "INNER JOIN infor inforuser ON jobhisty.oprusr = inforuser.infocode AND inforuser.firmnumb = JOBHISTY.firmnumb ";
                lSql += "INNER JOIN INFOR WORK ON JOBHISTY.JOBWORK = WORK.INFOCODE AND WORK.INFOTYPE = 'JOBWORK' AND WORK.FIRMNUMB = JOBHISTY.FIRMNUMB ";
                lSql += "INNER JOIN inforlist ON joblist.listcode = inforlist.infocode AND infolist.infotype = inforlist.infotype AND joblist.firmnumb = inforlist.firmnumb ";
                // One INVAMT alias per INVTYPE value, so each invoice contributes its three amount
                // rows as columns on one output row.
                lSql += "INNER JOIN INVAMT invamti ON jobhisty.invnumb = invamti.INVNUMB AND invamti.INVTYPE = 'INVI' ";
                lSql += "INNER JOIN INVAMT invamts ON jobhisty.invnumb = invamts.INVNUMB AND invamts.INVTYPE = 'INVS' ";
                lSql = lSql + "INNER JOIN INVAMT invamtt ON jobhisty.invnumb = invamtt.INVNUMB AND invamtt.INVTYPE = 'INVT' ";
                // Here the firm condition comes first and the date conditions follow with AND, so
                // the OR below must stay wrapped in its outer parentheses.
                lSql = lSql + " WHERE jobhisty.firmnumb = " + loLdcommon.gcFirmnumber + " ";
                // Dates use the same invariant dd-MMM-yyyy HH:mm:ss text parsed by TO_TIMESTAMP.
                // The window is inclusive at both ends, and a row qualifies when its posting date
                // or its invoice date falls inside it.
                lSql = lSql + " AND ((jobhisty.POSTDATE BETWEEN TO_TIMESTAMP('" + tdStartdate.ToString("dd-MMM-yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "', 'DD-MON-YYYY HH24:MI:SS')";
                lSql = lSql + " AND TO_TIMESTAMP('" + tdEnddate.ToString("dd-MMM-yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "', 'DD-MON-YYYY HH24:MI:SS'))";
                lSql = lSql + " OR (invoice.invdate BETWEEN TO_TIMESTAMP('" + tdStartdate.ToString("dd-MMM-yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "', 'DD-MON-YYYY HH24:MI:SS')";
                // The operator clause is appended directly after the date group. It is either
                // empty or starts with " AND (".
                lSql = lSql + " AND TO_TIMESTAMP('" + tdEnddate.ToString("dd-MMM-yyyy HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture) + "', 'DD-MON-YYYY HH24:MI:SS'))) " + lcOperator;
                // Only the 'DEA' status exclusion and the ordering follow; there is no file-number
                // filter in this method.
                lSql += " AND JOB.STATUS <> 'DEA' ORDER BY jobhisty.Jobfileno";

                // Kept on the shared object so the finally block can dispose it whether Fill
                // succeeds or throws.
                loLdcommon.moDataadapter = new OracleDataAdapter(lSql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loDataTable);

                // Closed straight after loading. The finally block disposes it and clears the
                // reference.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                lSql = null;
                // The row count goes into gcErrormessage; an empty result still takes this success
                // path.
                loLdcommon.gcErrormessage = "Query Formed successfully: " + loDataTable.Rows.Count.ToString();
                return loDataTable;
            }
            catch (Exception ex)
            {
                // Filled only when the stack trace carries a "line N" marker.
                string lcLinenumber = string.Empty;

                if (Regex.IsMatch(ex.StackTrace, @"line (\d+)"))
                {
                    if (Regex.Match(ex.StackTrace, @"line (\d+)").Index > 0)
                    {
                        lcLinenumber = ex.StackTrace.Substring(ex.StackTrace.IndexOf("line", 0) + 5);
                    }
                }

                // Builds the message from the exception text, this method's name and the extracted
                // position, then logs it together with the SQL text built so far.
                loLdcommon.gcErrormessage = "Unable To Retrieve: " + ex.Message + Environment.NewLine + "Error Occured in Method: " + MethodBase.GetCurrentMethod().Name + " . Operation at: " + lcLinenumber;
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "", lSql);

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                // Callers tell failure from an empty result by null, and read the reason from
                // gcErrormessage.
                return null;
            }
            finally
            {
                // Runs after every return, including the early checks, and releases the adapter
                // held on the shared object.
                if (loLdcommon.moDataadapter != null)
                    loLdcommon.moDataadapter.Dispose();
                loLdcommon.moDataadapter = null;

                // Disposes and nulls the caller's connection on every path, so each call needs a
                // freshly assigned and opened connection.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null; 
            }
        }
    }
}
