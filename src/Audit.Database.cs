/*
 * Pulls audit rows for a date range from Oracle through the shared connection and data adapter
 * held on the passed Ldcommon.ldclasslibrary object, and returns them as a DataTable. It validates
 * the connection and process bitness, then builds one SQL string. A user filter narrows the rows
 * to one operator, and blank or admin operators can get a second UNION ALL block. Results and
 * errors are reported through gcErrormessage. The shared connection and adapter are always
 * disposed and set to null on exit, so the caller must supply a fresh connection before the next
 * call.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using BLL;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;

namespace Auditreports
{
    /// <summary>
    /// Used to gather audit information from LDAUDIT.
    /// </summary>
    public partial class Audit : BllDisposable
    {
        /// <summary>
        /// Set on every call from tcOperator and read only inside Auditdatabase, where it decides
        /// whether the UNION ALL block and the later in-memory sort are used.
        /// </summary>
        private bool IsSOCUser;

        /// <summary>
        /// This method gathers Audit information from LDAUDIT.
        /// </summary>
        /// <param name="tdStartdate">A Start date parameter.</param>
        /// <param name="tdEnddate">A End date parameter.</param>
        /// <param name="tcOperator">The operator name.</param>
        /// <param name="loLdcommon">The Common class.</param>
        public DataTable Auditdatabase(DateTime tdStartdate, DateTime tdEnddate, string tcOperator, Ldcommon.ldclasslibrary loLdcommon)
        {
            DataTable AuditData = new DataTable();
            string SqlStatement = string.Empty;
            try
            {
                // Returns null without querying when the connection is not already open; the
                // finally block still disposes it.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = Constants.Dbconnecterror;
                    return null;
                }
                // Rejects a 32-bit process on a 64-bit OS, setting gcErrormessage and returning
                // null before any SQL is built.
                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = Constants.Incompatibleprocess;
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                // A blank operator, or one containing Constants.IsAdminUser as a substring, counts
                // as an SOC user.
                if (string.IsNullOrWhiteSpace(tcOperator))
                    IsSOCUser = true;
                else if (tcOperator.IndexOf(Constants.IsAdminUser) >= 0)
                    IsSOCUser = true;
                else
                    IsSOCUser = false;
                string strOperator = string.Empty;
                if (!string.IsNullOrWhiteSpace(tcOperator))
                {
                    // Case-insensitive contains match with quotes doubled, e.g. operator "ab"
                    // becomes LIKE UPPER('%ab%').
                    strOperator = "AND (UPPER(OPERATOR) LIKE UPPER('%" + tcOperator.Replace(Constants.SingleQuote, "''") + "%'))";
                }
                else
                {
                    strOperator = Constants.EmptyString;
                }
                SqlStatement = "SELECT  /*+ full(a) parallel(a,8) use_hash(1) */ ";
                SqlStatement += " ADTIMESTAMP , ";
                SqlStatement += " ADFILENO, ";
                SqlStatement += " ADP1COMPONENT, ";
                SqlStatement += " ADEVENTTYPE, ";
                SqlStatement += " ADP2COMPONENT, ";
                SqlStatement += " ADLEVELIDTYPE, ";
                SqlStatement += " ADLEVELID, ";
                SqlStatement += " ADADDITIONALINFO, ";
                SqlStatement += " ISAUDIT, ";
                SqlStatement += " OPERATOR, ";
                SqlStatement += " MACHINE, ";
                SqlStatement += " REFKEY, ";
                SqlStatement += " JUSTIFICATION, ";
                SqlStatement += " IPADDRESS, ";
                SqlStatement += " CFFLAG, ";
                SqlStatement += " PRODUCTVERSION ";
                SqlStatement += " FROM " + Constants.m_VisitModuleLocatorAccessed;
                // Keeps only rows whose locatorfilename matches a distinct standardfile in
                // userlocator.
                SqlStatement += " WHERE EXISTS (SELECT 1 FROM ";
                SqlStatement += "(select distinct standardfile from userlocator) B where/* + */ ";
                SqlStatement = SqlStatement + " locatorfilename = B.standardfile) " + strOperator;
                // Both dates are formatted with Constants.DateFormatString in the invariant
                // culture and embedded as string literals. BETWEEN includes both end points.
                SqlStatement = SqlStatement + " AND/* +gateway(user_private_cons) */  ADTIMESTAMP between '" + tdStartdate.ToString(Constants.DateFormatString, System.Globalization.CultureInfo.InvariantCulture) + "'";
                SqlStatement = SqlStatement + " and '" + tdEnddate.ToString(Constants.DateFormatString, System.Globalization.CultureInfo.InvariantCulture) + "'";
                // Restrict Audit Log for SOC/LD Admin
                if (loLdcommon.glRestrictAuditlogofLDBO && IsSOCUser)
                {
                    SqlStatement += " UNION ALL SELECT ";
                    SqlStatement += " ADTIMESTAMP, ";
                    SqlStatement += " ADFILENO, ";
                    SqlStatement += " ADP1COMPONENT, ";
                    SqlStatement += " ADEVENTTYPE, ";
                    SqlStatement += " ADP2COMPONENT, ";
                    SqlStatement += " ADLEVELIDTYPE, ";
                    SqlStatement += " ADLEVELID, ";
                    SqlStatement += " ADADDITIONALINFO, ";
                    SqlStatement += " ISAUDIT, ";
                    SqlStatement += " OPERATOR, ";
                    SqlStatement += " MACHINE, ";
                    SqlStatement += " REFKEY, ";
                    SqlStatement += " JUSTIFICATION, ";
                    SqlStatement += " IPADDRESS, ";
                    SqlStatement += " CFFLAG, ";
                    SqlStatement += " PRODUCTVERSION ";
                    SqlStatement += " FROM " + Constants.m_MethodBlobAccessed;
                    SqlStatement += " WHERE EXISTS (SELECT 1 FROM ";
                    SqlStatement += "(select distinct standardfile from userlocator) B where/* + */ ";
                    SqlStatement += " locatorfilename = B.standardfile) ";
                    SqlStatement = SqlStatement + " AND/* +gateway(user_private_cons) */  ADTIMESTAMP between '" + tdStartdate.ToString(Constants.DateFormatString, System.Globalization.CultureInfo.InvariantCulture) + "'";
                    SqlStatement = SqlStatement + " and '" + tdEnddate.ToString(Constants.DateFormatString, System.Globalization.CultureInfo.InvariantCulture) + "'";
                    // Sorts the combined result by its ninth column, ISAUDIT. Timestamp order is
                    // restored in memory after the fill.
                    SqlStatement += " Order by 9 desc ";
                }
                else
                {
                    // Without the union, rows are ordered by the first column, ADTIMESTAMP, newest
                    // first.
                    SqlStatement += " Order by";
                    SqlStatement += " 1 desc ";
                }
                // The adapter is stored on loLdcommon so the finally block can dispose it whether
                // the fill succeeds or throws.
                loLdcommon.moDataadapter = new OracleDataAdapter(SqlStatement, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(AuditData);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                if (loLdcommon.glRestrictAuditlogofLDBO && IsSOCUser)
                {
                    // Re-sorts the union result by timestamp, newest first, and copies the view
                    // into a new table so the returned rows follow that order.
                    AuditData.DefaultView.Sort = "ADTIMESTAMP DESC";
                    AuditData = AuditData.DefaultView.ToTable();
                }
                SqlStatement = null;
                // On success the message reports the number of rows returned.
                loLdcommon.gcErrormessage = Constants.AuditGeneratemsg + AuditData.Rows.Count.ToString();
                return AuditData;
            }
            catch (Exception ex)
            {
                string expectedpart = string.Empty;
                // Only when the ReportGeneratemod pattern matches past the start of the stack
                // trace does the message include the trace text that begins six characters after
                // the first Constants.StackTraceLine.
                if (Regex.IsMatch(ex.StackTrace, Constants.ReportGeneratemod))
                {
                    if (Regex.Match(ex.StackTrace, Constants.ReportGeneratemod).Index > 0)
                    {
                        expectedpart = ex.StackTrace.Substring(ex.StackTrace.IndexOf(Constants.StackTraceLine, 0) + 6);
                    }
                }
                loLdcommon.gcErrormessage = Constants.ErrorOccured + ex.Message + Environment.NewLine + Constants.Reportmodule + System.Reflection.MethodBase.GetCurrentMethod().Name + Constants.AtLine + expectedpart;
                // Logs the SQL built so far, which can be empty if the failure happened before any
                // SQL was built.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, "", Constants.NonSqlstatement, SqlStatement);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // Callers must treat null as failure and read gcErrormessage for the reason.
                return null;
            }
            finally
            {
                // Runs after every return path, including the early null returns.
                if (loLdcommon.moDataadapter != null)
                    loLdcommon.moDataadapter.Dispose();
                loLdcommon.moDataadapter = null;
                if (loLdcommon.gcConn != null)
                    loLdcommon.gcConn.Dispose();
                // After this, loLdcommon.gcConn is null, so the next call needs a new connection
                // assigned first.
                loLdcommon.gcConn = null;
            }
        }
    }
}
