/*
 * Builds and runs an Oracle query that returns audit log rows for one firm over a date range,
 * optionally filtered by logon id or method name, as a DataTable. Auditmenu works through the
 * connection, adapter and message fields of the passed-in loLdcommon object: it reads the
 * connection, stores its adapter there, and reports a row count or error text in gcErrormessage.
 * The mbDisableDirectclientloggingOnLDBO field is set from the operator text early in each call
 * and read twice later in that same call. Once the try block exits, the finally block disposes the
 * adapter and connection on loLdcommon and sets both to null, so a new connection must be supplied
 * before the next call.
 */
using System;
using System.Data;
using System.Reflection;
using Oracle.ManagedDataAccess.Client;

namespace Auditreports
{
    public partial class Audit : BLL.BllDisposable
    {
        #region PrivateData
        /// <summary>
        /// Combined with glRestrictAuditlogofLDBO, decides both whether a second pair of audit
        /// tables is unioned in and whether the result is re-sorted in memory; both checks must see
        /// the same value.
        /// </summary>
        private bool mbDisableDirectclientloggingOnLDBO;
        #endregion
        #region Constructors
       
        public Audit()
        {


        }
        #endregion

        /// <summary>
        /// Returns null on failure with the reason in gcErrormessage. tnSelectioncriteria 1 filters
        /// by exact LogonId, 2 by a Methodname LIKE pattern, and any other value adds no filter
        /// even when tcOperator is given.
        /// </summary>
        public System.Data.DataTable Auditmenu(DateTime tdStartdate, DateTime tdEnddate, int tnSelectioncriteria, string tcOperator, Ldcommon.ldclasslibrary loLdcommon)
        {
            // Declared outside the try so the catch can pass whatever query text was built so far
            // to the error log.
            string lcSql = string.Empty;

            try
            {
                // This early return still runs the finally block, so the connection is disposed
                // even though no query ran.
                if (loLdcommon.gcConn.State != ConnectionState.Open) { loLdcommon.gcErrormessage = Ldcommon.LDResMngValidation.GetLDValidationMessageText(1); return null; }
                // A 32-bit process on a 64-bit OS is refused with message 205 and the connection
                // is closed.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {

                        loLdcommon.gcErrormessage = Ldcommon.LDResMngValidation.GetLDValidationMessageText(205);
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();

                        }
                        return null;
                    }
                }

                // An empty operator, or one containing "HGME" anywhere (e.g. "XHGME1"), sets the
                // flag; any other operator clears it.
                if (string.IsNullOrWhiteSpace(tcOperator))
                {
                    this.mbDisableDirectclientloggingOnLDBO = true;
                }
                else if (tcOperator.IndexOf("HGME") >= 0)
                {
                    this.mbDisableDirectclientloggingOnLDBO = true;
                }
                else
                {
                    this.mbDisableDirectclientloggingOnLDBO = false;
                }
                string lcWhere = string.Empty;
                string lcOperatorValue = null;

                if (tnSelectioncriteria == 1)
                {
                    //Selection criteria =1 is users
                    if (!string.IsNullOrWhiteSpace(tcOperator))
                    {
                        // The value goes in as the bind variable :lcOperator and is added as a
                        // parameter below only when lcOperatorValue is set, so the placeholder and
                        // the parameter always appear together.
                        lcWhere += " AND ud.LogonId=:lcOperator ";
                        lcOperatorValue = tcOperator;
                    }
                    else
                    {
                        lcWhere = string.Empty;
                    }
                }
                else
                {
                    //Selection criteria =2  is Methodnames
                    if (!string.IsNullOrWhiteSpace(tcOperator))
                    {
                        if (tnSelectioncriteria == 2)
                        {
                            lcWhere += " AND  ud.Methodname like :lcOperator ";
                            // Single quotes are stripped before binding, so "Get'Order%" becomes
                            // "GetOrder%". Any % or _ the caller includes still act as wildcards.
                            lcOperatorValue = tcOperator.Replace("'", "");
                        }
                    }
                    else
                    {
                        lcWhere = string.Empty;
                    }
                }


                //Start building fetch string
                lcSql = "SELECT ud.LogonId,";
                lcSql = lcSql + "accountnumber,";
                lcSql = lcSql + "categorycode,";
                lcSql = lcSql + "quickcode,";
                lcSql = lcSql + "ordernumber,";
                lcSql = lcSql + "companyid,";
                lcSql = lcSql + "contactnumber,";
                lcSql = lcSql + "docrefnumber,";
                lcSql = lcSql + "documentname,";
                lcSql = lcSql + "offnumber,";
                lcSql = lcSql + "messageid,";
                lcSql = lcSql + "a.methodname, lineagent, eventlocation,tracenumber,eventdatetime";
                lcSql = lcSql + " FROM gne_ucaudituser ud,";
                lcSql = lcSql + " gne_ucauditaddoninfo ua, gne_ucaudittab a";
                // The same lcWhere text is placed in both branches of the union. With BindByName
                // set, the one :lcOperator parameter serves every occurrence.
                lcSql = lcSql + " WHERE ud.firmnumber =" + loLdcommon.gcFirmnumber + " " + lcWhere;
                // The invariant culture keeps the month abbreviation in English to match Oracle's
                // DD-MON-YYYY mask. The range runs from midnight of the start day to 23:59:59 of
                // the end day, so the whole end day is included.
                lcSql = lcSql + " AND eventdatetime >= TO_DATE ('" + tdStartdate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + " 00:00:00','DD-MON-YYYY hh24:mi:ss')";
                lcSql = lcSql + " AND eventdatetime <= TO_DATE ('" + tdEnddate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + " 23:59:59','DD-MON-YYYY hh24:mi:ss')";
                // The three tables are comma-joined on auditid.
                lcSql = lcSql + " AND ud.auditid = ua.auditid";
                lcSql = lcSql + " AND ua.auditid = a.auditid ";

                // With both flags set, the query becomes a UNION ALL of the same columns from a
                // second pair of audit tables, with each branch excluding one method name. There
                // is no ORDER BY here; ordering is done in memory after the fill.
                if (loLdcommon.glRestrictAuditlogofLDBO && this.mbDisableDirectclientloggingOnLDBO)
                {
                    lcSql = lcSql + " AND   a.methodname not like  'WslabelmailfileMsgMailfiledeletesrequests'";
                    lcSql = lcSql + " UNION ALL ";
                    lcSql = lcSql + "SELECT ud.LogonId,";
                    lcSql = lcSql + "accountnumber,";
                    lcSql = lcSql + "categorycode,";
                    lcSql = lcSql + "quickcode,";
                    lcSql = lcSql + "ordernumber,";
                    lcSql = lcSql + "companyid,";
                    lcSql = lcSql + "contactnumber,";
                    lcSql = lcSql + "docrefnumber,";
                    lcSql = lcSql + "documentname,";
                    lcSql = lcSql + "offnumber,";
                    lcSql = lcSql + "messageid,";
                    lcSql = lcSql + "a.methodname, lineagent, eventlocation,tracenumber,eventdatetime";
                    lcSql = lcSql + " FROM gne_ucaudituser ud,";
                    lcSql = lcSql + " GNE_LOGAUDITADDONINFO ua, GNE_LOGAUDITTAB a";
                    lcSql = lcSql + " WHERE ud.firmnumber =" + loLdcommon.gcFirmnumber + " " + lcWhere;
                    lcSql = lcSql + " AND eventdatetime >= TO_DATE ('" + tdStartdate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + " 00:00:00','DD-MON-YYYY hh24:mi:ss')";
                    lcSql = lcSql + " AND eventdatetime <= TO_DATE ('" + tdEnddate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + " 23:59:59','DD-MON-YYYY hh24:mi:ss')";
                    lcSql = lcSql + " AND ud.auditid = ua.auditid";
                    lcSql = lcSql + " AND ua.auditid = a.auditid ";
                    lcSql = lcSql + " AND   a.methodname not like  'WslabelmailfileMsgMailfileinsertordermediasrequests'";
                }
                else
                {
                    // Otherwise only the first table pair is read, two method names are excluded,
                    // and rows are ordered by logonid, then accountnumber, then newest event
                    // first.
                    lcSql = lcSql + " AND   a.methodname not like  'SendEMail'";
                    lcSql = lcSql + " AND   a.methodname not like  'CheckLogoncredentialsCom'";
                    lcSql += " order by logonid, accountnumber, eventdatetime desc";
                }


                OracleDataAdapter loAdapter = new OracleDataAdapter(lcSql, loLdcommon.gcConn);
                // Makes ODP.NET match parameters by name instead of by position.
                loAdapter.SelectCommand.BindByName = true;
                if (lcOperatorValue != null)
                {
                    OracleParameter loOperatorParameter = new OracleParameter("lcOperator", OracleDbType.Varchar2);
                    loOperatorParameter.Value = lcOperatorValue;
                    loAdapter.SelectCommand.Parameters.Add(loOperatorParameter);
                }
                // Kept on the shared object so the finally block can dispose it even if Fill
                // throws.
                loLdcommon.moDataadapter = loAdapter;
                System.Data.DataTable loDatatable = new DataTable();
                loLdcommon.moDataadapter.Fill(loDatatable);
                // Closing here is followed by disposal in the finally block.
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                //Sort the data if Ldbo audit log
                if (loLdcommon.glRestrictAuditlogofLDBO && this.mbDisableDirectclientloggingOnLDBO)
                {
                    //Sort on this field as logged on is no unique value
                    loDatatable.DefaultView.Sort = "eventdatetime";
                    // ToTable copies the rows in view order (ascending eventdatetime), because
                    // setting DefaultView.Sort alone does not reorder the Rows collection.
                    loDatatable = loDatatable.DefaultView.ToTable();
                }
                // For example, "Number of rows found :12".
                loLdcommon.gcErrormessage = "Number of rows found :" + loDatatable.Rows.Count;
                lcSql = null;
                return loDatatable;
            }
            catch (Exception exception)
            {

                string strline = string.Empty;
                if (System.Text.RegularExpressions.Regex.IsMatch(exception.StackTrace, ":line"))
                {

                    if (System.Text.RegularExpressions.Regex.Match(exception.StackTrace, ":line").Index > 0)
                    {
                        strline = exception.StackTrace.Substring((exception.StackTrace.IndexOf(":line ", 0) + 6));

                    }

                }
                loLdcommon.gcErrormessage = "Error : " + exception.Message + Environment.NewLine + "Error occured in the procedure : " + MethodInfo.GetCurrentMethod().Name + System.Environment.NewLine + "Line number : " + strline;
                // Passes the query text so the log shows what was being run when the failure
                // happened.
                loLdcommon.WriteToErrorLog(MethodInfo.GetCurrentMethod().Name, exception.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "AuditReport", lcSql);
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }

            finally
            {
                // Runs after every return from the try or catch and leaves both the adapter and
                // connection on loLdcommon null.
                if (loLdcommon.moDataadapter != null)
                {
                    loLdcommon.moDataadapter.Dispose();
                }
                loLdcommon.moDataadapter = null;
                if (loLdcommon.gcConn != null)
                {
                    loLdcommon.gcConn.Dispose();
                }
                loLdcommon.gcConn = null;
            }
        }
    }
}
