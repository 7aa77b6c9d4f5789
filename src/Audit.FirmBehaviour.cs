/*
 * Builds and runs an Oracle query that returns audit records for the current firm, joined to its
 * inventory accounts and merged-firm name, within a date range and optionally for one inventory
 * account code. The single method checks the shared connection and process bitness, decides
 * whether a second UNION branch is added, binds the firm number and optional account code by name,
 * fills a table named AuditFirm and wraps it in a DataSet. Status or error text goes back through
 * gcErrormessage on the ldclasslibrary argument, and the adapter and connection held there are
 * disposed and nulled before returning, so each call needs a fresh open connection.
 */
using System;
using System.Data;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Linq;
using Oracle.ManagedDataAccess.Client;
using Ldcommon;
using System.Diagnostics;

namespace Auditreports
{
    public partial class Audit : BLL.BllDisposable
    {
        /// <summary>
        /// Set on every call of getAuditFirmBehaviour before it is read; true when the account code
        /// is blank or contains the WHERE constant, which together with glRestrictAuditlogofLDBO
        /// selects the UNION branch and the in-memory date sort.
        /// </summary>
        private bool glcheckshiftaccountcode;

        /// <summary>
        /// Returns null on any failure, with the reason in loLdcommon.gcErrormessage; on success
        /// that field holds the row count, e.g. "Record Count = 12". The account code is used as a
        /// filter only when tnOperator equals the operators.Equals value.
        /// </summary>
        public DataSet getAuditFirmBehaviour(ldclasslibrary loLdcommon, DateTime tdAuditstartdate, DateTime tdAuditenddate, int tnOperator, string tcAccountcode)
        {
            string lcSqlCmd = string.Empty;
            DataSet loDataset = new DataSet();

            try
            {
                //Check for active connection
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    // Returning here still runs the finally block, which disposes the unopened
                    // connection.
                    loLdcommon.gcErrormessage = LdException.NO_ACTIVE_CONNECTION;
                    return null;
                }

                // A 32-bit process on a 64-bit OS is rejected before any query; on a 32-bit OS
                // this check passes.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = LdException.SET64BIT;
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }

                if (string.IsNullOrWhiteSpace(tcAccountcode))
                {
                    glcheckshiftaccountcode = true;
                }
                else
                {
                    // IndexOf greater than zero means the constant appears after the first
                    // character; a code that starts with it, at index 0, is treated as a plain
                    // code and sets the flag false.
                    if (tcAccountcode.IndexOf(LdConstant.WHERE) > 0)
                    {
                        glcheckshiftaccountcode = true;
                    }
                    else
                    {
                        glcheckshiftaccountcode = false;
                    }
                }

                //Create Dataset
                DataTable loDatatable = new DataTable();
                string lcInvAccCode = string.Empty;
                // The extra condition here and its bound parameter below sit under the same test,
                // since the command text and the parameter list must agree on Invaccountcode.
                if (tnOperator == Convert.ToInt16(operators.Equals))
                {
                    lcInvAccCode = "\r\n					AND B.Invaccountcode " + LdConstant.EQUALS + " :Invaccountcode";
                }
                // WHERE 1=1 lets every later filter be appended the same way, starting with AND.
                lcSqlCmd = @"
					SELECT  
					C.Firmname AS LDCName, 	
					A.Firmnumber, 	
					GET_SHIFTACCOUNTNAME(B.Firmnumber, B.Shiftaccountcode) AS Shiftaccountname, 
					B.Shiftaccountcode, 	
					B.Invaccountcode, 
					A.Auditfirmname, 
					A.Auditdate, 
					A.Audittime, 	
					NVL(A.Auditauthor, '') AS Auditauthor, 	
					B.Invaccountname, 	
					A.Isscheduledvisited, 	
					A.Ispreviouslyresolved, 	
					A.Messageforsalesrep, 	
					A.Problemcomments, 	
					A.Actiontaken, 	
					A.Resolutiondate, 	
					A.Resolutiontime, 
					A.Resolutionexplanation, 	
					A.Statedcitiesdelivery, 
					A.Statedcitiespickup, 	
					A.Followupdate, 	
					A.Followupauthor, 	
					A.Currentcitiesdelivery, 
					A.Currentcitiespickup, 	
					A.Deliveryschedulestatus, 	
					A.Deliveryscheduledate, 
					A.Deliveryscheduletime, 
					A.Variancetime, 	
					A.Pickupschedulestatus, 
					A.Pickupscheduledate, 	
					A.Pickupscheduletime, 	
					A.Availableleave, 	
					A.Takenleave, 
					A.Pendingleave, 	
					A.Barcodestatus, 	
					A.Cartoncountstatus, 	
					A.Shipmentvalidation, 
					A.Todaysequence, 
					A.Altsequence, 	
					A.Customersequencelog, 
					A.Pickupboxescount, 	
					A.BOLstatus, 
					A.DOXstatus, 
					A.PKGstatus, 
					A.SUBstatus, 
					A.Todaysfmvisit, 
					A.Todaystmvisit, 	
					A.Altfmvisit, 	
					A.Alttmvisit, 
					A.Varietystatus, 	
					A.Pieceversusweight, 
					A.Timesstatus 
					FROM ""AUDIT"" A
					INNER JOIN Invaccount B ON B.Firmnumber = A.Firmnumber
					INNER JOIN Adb.Mergedfirm C ON C.Firmnumber = A.Firmnumber
					WHERE 1=1";
                lcSqlCmd += @"
	                AND A.Firmnumber = :Firmnumber" + lcInvAccCode + "";
                // The start and end dates are formatted into the SQL text, so AppDTF_OracleWhere
                // plus TimeFromDay must produce text matching the 'DD/MM/YYYY HH24:MI:SS' mask
                // given to TO_DATE; TRUNC drops the time part of Auditdate before comparing.
                lcSqlCmd += @"
                    AND TRUNC(A.Auditdate) " + LdConstant.GT + " TO_DATE('" + tdAuditstartdate.ToString(LdConstant.AppDTF_OracleWhere) + LdConstant.TimeFromDay + "', 'DD/MM/YYYY HH24:MI:SS')";
                lcSqlCmd += @"
                    AND TRUNC(A.Auditdate) " + LdConstant.LT + " TO_DATE('" + tdAuditenddate.ToString(LdConstant.AppDTF_OracleWhere) + LdConstant.TimeFromDay + "', 'DD/MM/YYYY HH24:MI:SS')";
                if (loLdcommon.glRestrictAuditlogofLDBO && glcheckshiftaccountcode)
                {
                    // The second branch repeats the same select list and filters; UNION needs
                    // matching column counts and types, so any column added to the first select
                    // must be added here in the same position.
                    lcSqlCmd += @"
						UNION
						SELECT 
						C.Firmname AS LDCName, 
						A.Firmnumber,	
						GET_SHIFTACCOUNTNAME(B.Firmnumber, B.Shiftaccountcode) AS Shiftaccountname, 
						B.Shiftaccountcode, 	
						B.Invaccountcode, 
						A.Auditfirmname, 
						A.Auditdate, 
						A.Audittime, 	
						NVL(A.Auditauthor, '') AS Auditauthor, 	
						B.Invaccountname, 	
						A.Isscheduledvisited, 	
						A.Ispreviouslyresolved, 	
						A.Messageforsalesrep, 	
						A.Problemcomments, 	
						A.Actiontaken, 	
						A.Resolutiondate, 	
						A.Resolutiontime, 
						A.Resolutionexplanation, 	
						A.Statedcitiesdelivery, 
						A.Statedcitiespickup, 	
						A.Followupdate, 	
						A.Followupauthor, 	
						A.Currentcitiesdelivery, 
						A.Currentcitiespickup, 	
						A.Deliveryschedulestatus, 	
						A.Deliveryscheduledate, 
						A.Deliveryscheduletime, 
						A.Variancetime, 	
						A.Pickupschedulestatus, 
						A.Pickupscheduledate, 	
						A.Pickupscheduletime, 	
						A.Availableleave, 	
						A.Takenleave, 
						A.Pendingleave, 	
						A.Barcodestatus, 	
						A.Cartoncountstatus, 	
						A.Shipmentvalidation, 
						A.Todaysequence, 
						A.Altsequence, 	
						A.Customersequencelog, 
						A.Pickupboxescount, 	
						A.BOLstatus, 
						A.DOXstatus, 
						A.PKGstatus, 
						A.SUBstatus, 
						A.Todaysfmvisit, 
						A.Todaystmvisit, 	
						A.Altfmvisit, 	
						A.Alttmvisit, 
						A.Varietystatus, 	
						A.Pieceversusweight, 
						A.Timesstatus
						FROM ""AUDIT"" A
						INNER JOIN Invaccount B ON B.Firmnumber = A.Firmnumber 
						INNER JOIN Adb.Mergedfirm C ON C.Firmnumber = A.Firmnumber
						WHERE 1=1";
                    lcSqlCmd += @"
	                    AND A.Firmnumber = :Firmnumber" + lcInvAccCode + "";
                    lcSqlCmd += @"
						AND TRUNC(A.Auditdate) " + LdConstant.GT + " TO_DATE('" + tdAuditstartdate.ToString(LdConstant.AppDTF_OracleWhere) + LdConstant.TimeFromDay + "', 'DD/MM/YYYY HH24:MI:SS')";
                    lcSqlCmd += @"
						AND TRUNC(A.Auditdate) " + LdConstant.LT + " TO_DATE('" + tdAuditenddate.ToString(LdConstant.AppDTF_OracleWhere) + LdConstant.TimeFromDay + "', 'DD/MM/YYYY HH24:MI:SS')";
                    // ORDER BY 1, 2, 3 sorts by LDCName, Firmnumber and Shiftaccountname by
                    // position and applies to the whole UNION result.
                    lcSqlCmd += @"
						ORDER BY 1, 2, 3";
                }
                else
                {
                    lcSqlCmd += @"
						ORDER BY 1, 2, 3";
                }
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlCmd, loLdcommon.gcConn);
                // Binding by name lets :Firmnumber appear in both branches while the parameter is
                // added once; without it Oracle binds parameters by position.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                // A null firm number is sent as DBNull, so the equality filter on A.Firmnumber
                // then matches no rows.
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("Firmnumber", (object)loLdcommon.gcFirmnumber ?? DBNull.Value));
                if (tnOperator == Convert.ToInt16(operators.Equals))
                {
                    loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("Invaccountcode", (object)tcAccountcode ?? DBNull.Value));
                }
                loLdcommon.moDataadapter.Fill(loDatatable);

                if (loLdcommon.glRestrictAuditlogofLDBO && glcheckshiftaccountcode)
                {
                    // In the UNION case the SQL ordering is replaced by a descending sort on the
                    // audit date.
                    loDatatable.DefaultView.Sort = "AuditDate DESC";
                    // ToTable copies the view's rows in sorted order into a new table, which
                    // replaces the filled one.
                    loDatatable = loDatatable.DefaultView.ToTable();
                }

                //Adding Table Name
                loDatatable.TableName = "AuditFirm";

                //DataSet adding
                loDataset.Tables.Add(loDatatable);
                // Callers read the row count from gcErrormessage even on success.
                loLdcommon.gcErrormessage = string.Format("Record Count = {0}", loDatatable.Rows.Count);
                //Close an active connection
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                //Reset Connection object
                lcSqlCmd = null;
                return loDataset;
            }
            catch (Exception exp)
            {
                string lcOraclecode = string.Empty;
                // The Oracle code is taken from the stack trace: everything after the first "ORA-"
                // is kept, so a trace holding "ORA-" followed by a code and message yields that
                // code and message.
                if (Regex.IsMatch(exp.StackTrace, "ORA-"))
                {
                    // A match at index 0 leaves the code empty.
                    if (Regex.Match(exp.StackTrace, "ORA-").Index > 0)
                    {
                        lcOraclecode = exp.StackTrace.Substring(exp.StackTrace.IndexOf("ORA-", 0) + 4);
                    }
                }

                loLdcommon.gcErrormessage = "Error!!: " + exp.Message + System.Environment.NewLine + "Methodname:" + MethodInfo.GetCurrentMethod().Name + "Oraclecode:" + lcOraclecode;
                // The failing SQL text is logged along with the message; "202" is passed to
                // WriteToErrorLog as it stands.
                loLdcommon.WriteToErrorLog(MethodInfo.GetCurrentMethod().Name, exp.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "202", lcSqlCmd);
                //Close Connection
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // Runs after every return above, including the early ones, so the adapter and
                // connection are released and cleared on loLdcommon; callers must set up a new
                // connection before the next query.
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
