/*
 * Builds audit reports from an Oracle database: one public method returns user logon rows for a
 * date range and an optional operator list, the other returns application parameter changes for a
 * date range. Both need the caller's ldclasslibrary object to hold an open connection. They use
 * its gsSqldateformat to embed dates in the SQL and set its gcErrormessage to either a row count
 * or an error text. In their finally blocks both close and dispose that connection and its
 * adapter, so the object needs a new connection before each call. The library's
 * glRestrictAuditlogofLDBO setting switches both methods to queries that leave out 'LDBO'
 * operators and re-sort the rows in memory, oldest first. A private helper remaps the characters
 * of a string; on failure it logs the error and returns null.
 */
using System;
using System.Linq;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.Reflection;
using Microsoft.VisualBasic;
using System.Text.RegularExpressions;

namespace Auditreports
{
    public partial class Audit : BLL.BllDisposable
    {
        /// <summary>
        /// Set at the start of each AuditUserLogon call and read twice later in that same call:
        /// once to pick the union query and once to decide on the in-memory re-sort. Its value
        /// carries no meaning between calls.
        /// </summary>
        private bool mbApplyLdborestriction;
        /// <summary>
        /// Returns null for null, empty or whitespace input. Otherwise it drops the first
        /// character, remaps each remaining character through two lookup strings and proper-cases
        /// the result, so a one-character input gives an empty string. On any exception it logs
        /// through loError, closes that connection if it is open, and returns null. tnError is
        /// never read.
        /// </summary>
        private string RationalizeOperatorname(string tcValue, int tnError, Ldcommon.ldclasslibrary loError)
        {
        
            try
            {
                string lcreturn = null;
                string lcSoundex = null;
                string lcString = null;
                int lnFind = 0;
                int fnCounter = 0;
                int fnCounter2 = 0;
                int fnCounter3 = 0;
                string lcLetter = null;
                int lnLetter = 0;
                string lcResult = null;
                if (string.IsNullOrWhiteSpace(tcValue) == false)
                {
                    // The alphanumeric string is the output alphabet; below, it is rotated so that
                    // it starts at the input's first character.
                    lcSoundex = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
                    lcString = "12320120022455012623010202000";
                    // InStr is 1-based and binary (case-sensitive) here, so a lowercase or
                    // non-alphanumeric first character gives 0 and no rotation happens.
                    lnFind = Strings.InStr(lcSoundex, tcValue.Substring(0, 1), CompareMethod.Binary);
                    // Doubling lets a 36-character window start at any position without running
                    // off the end. Example: a first character 'C' gives lnFind 13, and the window
                    // becomes "CDEF...Z0123456789AB".
                    lcSoundex += lcSoundex;
                    if (lnFind > 0)
                    {
                        // When lnFind is 0 the doubled string is kept unrotated. lnLetter never
                        // exceeds the lookup string's length, so only the start of the string is
                        // ever read.
                        lcSoundex = lcSoundex.Substring((lnFind - 1), 36);
                    }
                    lcreturn = "";
                    // The loop runs from index 1 to Len-1, so the first character only chooses the
                    // rotation and never appears in the output.
                    fnCounter2 = Strings.Len(tcValue) - 1;
                    fnCounter3 = 1;
                    for (fnCounter = fnCounter3; fnCounter <= fnCounter2; fnCounter++)
                    {
                        lcLetter = Strings.UCase(tcValue.Substring(fnCounter, 1));
                        // If the character is found, its position in the lookup string picks the
                        // character at the same position in the rotated alphabet. InStr returns
                        // the first match only.
                        lnLetter = Strings.InStr(lcString, lcLetter, CompareMethod.Binary);
                        if (lnLetter != 0)
                        {
                            lcResult = lcSoundex.Substring(lnLetter - 1, 1);
                        }
                        else
                        {
                            // Characters absent from the lookup string pass through uppercased.
                            // Example: for "Ab", 'B' is not found, so the text before
                            // proper-casing is "B".
                            lcResult = lcLetter;
                        }
                        lcreturn += lcResult;
                    }
                    // ProperCase capitalizes the first letter of each word and lowercases the
                    // rest, so "XYZ" becomes "Xyz".
                    lcreturn = Strings.StrConv(lcreturn, VbStrConv.ProperCase, 0);
                }
                return lcreturn;
            }
            catch (Exception ex)
            {
                int lnlinenumber = 0;
                // The stack trace holds "line N" only when debug symbols are present; otherwise
                // lnlinenumber stays 0.
                if (Regex.IsMatch(ex.StackTrace, "line [0-9]+"))
                {
                    if (Regex.Match(ex.StackTrace, "line [0-9]+").Index > 0)
                    {
                        lnlinenumber = Convert.ToInt32(Regex.Match(ex.StackTrace, "line ([0-9]+)").Groups[1].Value);
                    }
                }
                loError.gcErrormessage = "ERROR: " + ex.Message + Environment.NewLine + "Function: (" + MethodBase.GetCurrentMethod().Name + Constants.vbCrLf + "Line number : " + lnlinenumber;
                // Closing here keeps the shared connection from staying open after a failure.
                if(loError.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loError.gcConn.Close();
                }
                loError.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loError.gcErrormessage, "", "", "");
                // A failure returns null just as blank input does; only loError.gcErrormessage
                // tells the two apart.
                return null;
               
              
            }
            
        }
        /// <summary>
        /// Function:  AuditUserLogon
        /// Purpose :  Fetches information about a user logon and returns a 
        /// datatable. Please pass Operator login variable in ALL Caps. 
        /// </summary>
        public DataTable AuditUserLogon(System.DateTime tdStartdate, System.DateTime tdEnddate, string tcOperator, Ldcommon.ldclasslibrary loLdcommon)
        {
            // Declared outside the try so the catch block can pass the SQL built so far to the
            // error log.
            string strsql = string.Empty;
            try
            {
                DataTable loTable = new DataTable();
                // The caller must open loLdcommon.gcConn before the call. The finally block still
                // disposes it on this early return.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    
                    loLdcommon.gcErrormessage = "Invalid connection!";
                    return null;
                }

                // A 32-bit process on a 64-bit OS is refused with a message and null. On a 32-bit
                // OS the check is skipped.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess != true)
                    {
                        loLdcommon.gcErrormessage = "In order to run service the application pool running InitWebapi must be set to run in 64BIT mode. Please correct this issue. Process will now abort!";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                // This is a case-sensitive substring test on the raw list, so "LDBO" anywhere,
                // even inside a longer name, sets the flag, while "ldbo" does not. The flag takes
                // effect only together with glRestrictAuditlogofLDBO.
                if (tcOperator.IndexOf("LDBO") >= 0)
                {
                    mbApplyLdborestriction = true;
                }
                else
                {
                    mbApplyLdborestriction = false;
                }


                string lcuseridstatement = string.Empty;
                string[] laOperator = new string[0];
                // A blank list adds no username filter, so every user's logons in the range are
                // returned.
                if (!(tcOperator.Trim() == string.Empty))
                {
                    // Entries are neither trimmed nor uppercased, yet they are compared with
                    // upper(Username), so they must be passed in capitals without spaces. Example:
                    // "AB,CD" gives "in (:op0,:op1)", bound to "AB" and "CD".
                    laOperator = tcOperator.Split(',');
                    lcuseridstatement = lcuseridstatement + "and upper(Logon.Username) in (:op" + string.Join(",:op", Enumerable.Range(0, laOperator.Length)) + ") " + Environment.NewLine;
                }
                else
                {
                    lcuseridstatement = "";
                }
                strsql = " select Firstname, Middlename, Lastname, displayname, logon.username, " + Environment.NewLine;
                strsql += "  logon.logontimeStamp, Logon.Clientipaddress, Logon.Clientcomputername, " + Environment.NewLine;
                strsql += "  Logon.computersid, Logon.Firmsid" + Environment.NewLine;
                strsql += "   from gssusers, gssuserlog Logon" + Environment.NewLine;
                strsql += "  where gssusers.firmid= Logon.firmsid" + Environment.NewLine;
                strsql += "  And gssusers.userid = Logon.computersid" + Environment.NewLine;
                // "1=1" lets the optional username clause begin with "and" whether or not it is
                // present.
                strsql += "  and  ( 1=1 " + lcuseridstatement;
                // The start date gets the time 00:00:00 and the end date gets 23:59:59, so the
                // range covers the whole of both days.
                strsql = strsql + "  and logontimestamp >= to_date ('" + tdStartdate.ToString(loLdcommon.gsSqldateformat) + ";%00:00:00','MM/dd/YYYY  hh24:mi:ss')" + Environment.NewLine;
                strsql = strsql + "  and logontimestamp <= to_date ('" + tdEnddate.ToString(loLdcommon.gsSqldateformat) + ";%23:59:59','MM/dd/YYYY  hh24:mi:ss')" + Environment.NewLine;
                // Only when the library setting and the operator test are both true does the query
                // become a union of two selects, each limited to users whose operatorname is not
                // 'LDBO'. The union has no ORDER BY, so its rows are sorted after the fill.
                if (loLdcommon.glRestrictAuditlogofLDBO && mbApplyLdborestriction)
                {
                    strsql += "   and Logon.username in " + Environment.NewLine;
                    strsql += "   (select username from gssusers where UPPER(operatorname) <> 'LDBO')" + Environment.NewLine;
                    strsql += " ) union ( select Firstname, Middlename, Lastname, displayname, logon.username, " + Environment.NewLine;
                    strsql += "  logon.logontimeStamp, Logon.Clientipaddress, Logon.Clientcomputername, " + Environment.NewLine;
                    strsql += "  Logon.computersid, Logon.Firmsid" + Environment.NewLine;
                    strsql += "   from gssusers, gssuserlog Logon" + Environment.NewLine;
                    strsql += "  where gssusers.firmid= Logon.firmsid" + Environment.NewLine;
                    strsql += "  And gssusers.userid = Logon.computersid" + Environment.NewLine;
                    strsql += "  " + lcuseridstatement + "   and Logon.username in (select username from gssusers where UPPER(operatorname) <> 'LDBO')" + Environment.NewLine;
                    strsql = strsql + "  and  (logontimestamp >= To_Date('" + tdStartdate.ToString(loLdcommon.gsSqldateformat) + ";%00:00:00','MM/dd/YYYY  hh24:mi:ss')" + Environment.NewLine;
                    strsql = strsql + "  and logontimestamp <= To_Date('" + tdEnddate.ToString(loLdcommon.gsSqldateformat) + ";%23:59:59','MM/dd/YYYY  hh24:mi:ss')" + Environment.NewLine;
                    strsql += ")) " + Environment.NewLine;
                }
                else
                {
                    // Closes the parenthesis opened at "( 1=1" and orders the rows by firm, then
                    // by logon time.
                    strsql += ") ";
                    strsql += "order by FiRMSID asc, logontimestamp Asc" + Environment.NewLine;
                }
                loLdcommon.moDataadapter = new OracleDataAdapter(strsql, loLdcommon.gcConn);
                // BindByName matches the :opN placeholders to parameters by name rather than by
                // position.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                // Adds one parameter per split entry, each named to match a placeholder built from
                // Enumerable.Range above.
                for (int lnOperator = 0; lnOperator < laOperator.Length; lnOperator++)
                {
                    loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("op" + lnOperator, laOperator[lnOperator]));
                }
                loLdcommon.moDataadapter.Fill(loTable);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // Sorts through DefaultView into a new table because the union rows come back
                // unordered. This sort is by logon time only, not by firm first.
                if (loLdcommon.glRestrictAuditlogofLDBO && mbApplyLdborestriction)
                {
                    loTable.DefaultView.Sort = "logontimestamp ASC";
                    loTable = loTable.DefaultView.ToTable();
                }
                // gcErrormessage doubles as a status field and reports the row count on success.
                loLdcommon.gcErrormessage = "Rows returned: " + loTable.Rows.Count;
               
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                strsql = null;
                return loTable;
            }
            catch (Exception ex)
            {
                string lnlinenumber = string.Empty;
                if (Regex.IsMatch(ex.StackTrace, "line [0-9]+"))
                {
                    if (Regex.Match(ex.StackTrace, "line [0-9]+").Index > 0)
                    {
                        lnlinenumber =  Regex.Match(ex.StackTrace, "line ([0-9]+)").Groups[1].Value;
                    }
                }
                // The message carries the exception text, the method name and the extracted line
                // number; the SQL itself goes to the log as the last argument below.
                loLdcommon.gcErrormessage = "ERROR: " + ex.Message + Environment.NewLine + "Function: (" + MethodBase.GetCurrentMethod().Name +"Line number : " + lnlinenumber;
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "LD", strsql);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // Runs after every return, including the early ones, so the adapter and connection
                // are always disposed and gcConn is left null. The caller must supply a new
                // connection before the next call.
                if (loLdcommon.moDataadapter != null)
                {
                    loLdcommon.moDataadapter.Dispose();
                }
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
        /// <summary>
        ///   Function: AuditUserModification
        ///   Purpose : Lists changes to application parameters between a selected date range.
        /// </summary>
        /// <returns>Datatable</returns>

        public DataTable AuditUserModification(System.DateTime tdStartdate, System.DateTime tdEnddate, Ldcommon.ldclasslibrary loLdcommon)
        {
               // Kept outside the try so the SQL that was run reaches the error log.
               string    strsql = string.Empty;
            try
            {
             
                DataTable loTable = new DataTable();
              
                    // The same connection precondition and 64-bit check as in AuditUserLogon
                    // apply. The finally block disposes the connection on these early returns too.
                    if (loLdcommon.gcConn.State != ConnectionState.Open)
                    {
                        
                        loLdcommon.gcErrormessage = "Invalid connection!";
                        return null;
                    }
                    if (Environment.Is64BitOperatingSystem)
                    {
                        if (Environment.Is64BitProcess != true)
                        {
                            loLdcommon.gcErrormessage = "In order to run service the application pool running InitWebapi must be set to run in 64BIT mode. Please correct this issue. Process will now abort!";
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                            {
                                loLdcommon.gcConn.Close();
                            }
                            return null;
                        }
                    }
                   
                    
                // The restricted branch builds the same query plus a filter that leaves out 'LDBO'
                // operators. Unlike AuditUserLogon, the choice depends only on the library
                // setting, not on any operator argument.
                if (!loLdcommon.glRestrictAuditlogofLDBO)
                {
                    strsql = "select distinct gssusers.LASTNAME, gssusers.FIRSTNAME, gssusers.MIDDLENAME," + Environment.NewLine;
                    strsql += "GSSAPPL_PARAMS.TABLE_NAME, GSSAPPL_PARAMS.FIELD_NAME, " + Environment.NewLine;
                    strsql += "GSSAPPL_PARAMS.RECORD_ID, GSSAPPL_PARAMS.OLD_VALUE, GSSAPPL_PARAMS.NEW_VALUE, " + Environment.NewLine;
                    strsql += "(OPERATION || ';' || gssusers.DISPLAYNAME) as Type, " + Environment.NewLine;
                    strsql += "GSSAPPL_PARAMS.TIMESTAMP, " + Environment.NewLine;
                    strsql += "GSSAPPL_PARAMS.OPERATION, " + Environment.NewLine;
                    strsql += "gssusers.DISPLAYNAME" + Environment.NewLine;
                    // Joining gssuserlog on userid alone repeats each change once for every logon
                    // row of that user; select distinct collapses those repeats.
                    strsql += "from GSSAPPL_PARAMS, gssusers, gssuserlog Logon " + Environment.NewLine;
                    strsql += "where GSSAPPL_PARAMS.firmid = gssusers.firmid" + Environment.NewLine;
                    strsql += "and GSSAPPL_PARAMS.userid = gssusers.userid" + Environment.NewLine;
                    strsql += "and GSSAPPL_PARAMS.firmid = gssusers.firmid" + Environment.NewLine;
                    strsql += "and GSSAPPL_PARAMS.userid = gssusers.userid" + Environment.NewLine;
                    strsql += "and GSSAPPL_PARAMS.userid = Logon.computersid" + Environment.NewLine;
                    // Dates are embedded as text with whole-day bounds, as in AuditUserLogon.
                    strsql = strsql + "and  ((GSSAPPL_PARAMS.timestamp) >= to_date('" + tdStartdate.ToString(loLdcommon.gsSqldateformat) + ";%00:00:00','MM/dd/YYYY  hh24:mi:ss')" + Environment.NewLine;
                    strsql = strsql + "and (GSSAPPL_PARAMS.timestamp) <= to_date('" + tdEnddate.ToString(loLdcommon.gsSqldateformat) + ";%23:59:59','MM/dd/YYYY  hh24:mi:ss')" + Environment.NewLine;
                    strsql += ") ";
                    strsql += "order by GSSAPPL_PARAMS.timestamp desc" + Environment.NewLine;
                }
                else
                {
                    strsql = "select distinct gssusers.LASTNAME, gssusers.FIRSTNAME, gssusers.MIDDLENAME," + Environment.NewLine;
                    strsql += "GSSAPPL_PARAMS.TABLE_NAME, GSSAPPL_PARAMS.FIELD_NAME, " + Environment.NewLine;
                    strsql += "GSSAPPL_PARAMS.RECORD_ID, GSSAPPL_PARAMS.OLD_VALUE, GSSAPPL_PARAMS.NEW_VALUE, " + Environment.NewLine;
                    strsql += "(OPERATION || ';' || gssusers.DISPLAYNAME) as Type, " + Environment.NewLine;
                    strsql += "GSSAPPL_PARAMS.TIMESTAMP, " + Environment.NewLine;
                    strsql += "GSSAPPL_PARAMS.OPERATION, " + Environment.NewLine;
                    strsql += "gssusers.DISPLAYNAME" + Environment.NewLine;
                    strsql += "from GSSAPPL_PARAMS, gssusers, gssuserlog Logon " + Environment.NewLine;
                    strsql += "where GSSAPPL_PARAMS.firmid = gssusers.firmid" + Environment.NewLine;
                    strsql += "and GSSAPPL_PARAMS.userid = gssusers.userid" + Environment.NewLine;
                    strsql += "and GSSAPPL_PARAMS.firmid = gssusers.firmid" + Environment.NewLine;
                    strsql += "and GSSAPPL_PARAMS.userid = gssusers.userid" + Environment.NewLine;
                    strsql += "and GSSAPPL_PARAMS.userid = Logon.computersid" + Environment.NewLine;
                    strsql += "and UPPER(gssusers.operatorname) <> 'LDBO'" + Environment.NewLine;
                    strsql = strsql + "and ((GSSAPPL_PARAMS.timestamp) >= to_date('" + tdStartdate.ToString(loLdcommon.gsSqldateformat) + ";%00:00:00','MM/dd/YYYY  hh24:mi:ss')" + Environment.NewLine;
                    strsql = strsql + "and (GSSAPPL_PARAMS.timestamp) <= to_date('" + tdEnddate.ToString(loLdcommon.gsSqldateformat) + ";%23:59:59','MM/dd/YYYY  hh24:mi:ss')" + Environment.NewLine;
                    strsql += ") ";
                    strsql += "order by GSSAPPL_PARAMS.timestamp desc" + Environment.NewLine;
                }
          

                
                loLdcommon.moDataadapter = new OracleDataAdapter(strsql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loTable);
                // The restricted result is re-sorted oldest first, replacing the newest-first
                // order from the SQL. The unrestricted result keeps the descending order.
                if (loLdcommon.glRestrictAuditlogofLDBO)
                {
                    loTable.DefaultView.Sort = "timestamp ASC";
                    loTable = loTable.DefaultView.ToTable();
                }
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                strsql = null;
                // Reports the row count through gcErrormessage on success.
                loLdcommon.gcErrormessage = "Rows returned: " + loTable.Rows.Count;
                return loTable;
            }
            catch (Exception ex)
            {
                string lnlinenumber = string.Empty;
                if (Regex.IsMatch(ex.StackTrace, "line [0-9]+"))
                {
                    if (Regex.Match(ex.StackTrace, "line [0-9]+").Index > 0)
                    {
                        lnlinenumber = Regex.Match(ex.StackTrace, "line ([0-9]+)").Groups[1].Value;
                    }
                }
                loLdcommon.gcErrormessage = "ERROR: " + ex.Message + Environment.NewLine + "Function: (" + MethodBase.GetCurrentMethod().Name +"Line number : " + lnlinenumber;
                // Logs the failing SQL along with the firm number and the "LD" tag.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "LD", strsql);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // Same cleanup as in AuditUserLogon: on every path the adapter and connection are
                // disposed and gcConn is set to null.
                if (loLdcommon.moDataadapter != null)
                {
                    loLdcommon.moDataadapter.Dispose();
                }
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
