/*
 * Runs two Oracle audit report queries and returns the rows to the caller. Each public method
 * checks that loLdcommon.gcConn is open, builds the SELECT text, binds any comma-separated filter
 * list as named parameters through BuildInParameters, fills a table through an OracleDataAdapter
 * stored on loLdcommon, and reports the row count or error text through loLdcommon.gcErrormessage.
 * Both methods dispose the adapter and the connection in their finally block and set gcConn to
 * null, so the caller must attach a new open connection before each call. On any exception they
 * write to the error log and return null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using Ldcommon;
using System.Reflection;

using Microsoft.VisualBasic;
using Oracle.ManagedDataAccess.Client;
using System.Text.RegularExpressions;

namespace Auditreports
{
    public partial class Audit : BLL.BllDisposable
    {
        /// <summary>
        /// Turns a comma-separated list into one input OracleParameter per item, appended to
        /// loParams, and returns the matching placeholder list for an IN clause. For example, "12,
        /// abc" with prefix "p_op" and an empty loParams adds p_op0 (Decimal 12) and p_op1
        /// (Varchar2 "abc") and returns ":p_op0,:p_op1". An empty item, as in "a,,b", still yields
        /// a Varchar2 parameter holding an empty string.
        /// </summary>
        private static string BuildInParameters(string tcList, string tcPrefix, List<OracleParameter> loParams)
        {
            List<string> laNames = new List<string>();
            foreach (string lcItem in tcList.Split(','))
            {
                string lcValue = lcItem.Trim();
                // The suffix is loParams.Count taken before the Add, so names stay unique across
                // everything already in the list even if this is called again with the same
                // prefix.
                string lcName = tcPrefix + loParams.Count.ToString(CultureInfo.InvariantCulture);
                decimal lnValue;
                // Any item that parses as a number is bound as Decimal, so "007" is sent as 7 and
                // "1e3" as 1000. Every other item is bound as text exactly as trimmed.
                if (decimal.TryParse(lcValue, NumberStyles.Float, CultureInfo.InvariantCulture, out lnValue))
                {
                    loParams.Add(new OracleParameter(lcName, OracleDbType.Decimal, lnValue, ParameterDirection.Input));
                }
                else
                {
                    loParams.Add(new OracleParameter(lcName, OracleDbType.Varchar2, lcValue, ParameterDirection.Input));
                }
                // The leading colon makes this an Oracle bind placeholder; it only matches because
                // the callers switch the command to BindByName.
                laNames.Add(":" + lcName);
            }
            return string.Join(",", laNames);
        }

        /// <summary>
        /// Returns one DataTable of audit rows from Xv6hrtaudit, enriched by left joins, for one
        /// firm and for BLOCKLOGINDATE within whole days from the start date to the end date,
        /// newest first. The rows can also be limited to a list of operators. tcOperator must not
        /// be null, since it is trimmed before use.
        /// </summary>
        public DataTable getAuditNoDelivery(DateTime tdAuditstartdate, DateTime tdAuditenddate, string tcOperator, ldclasslibrary loLdcommon)
        {
            // Declared outside the try so the catch can log whatever SQL text had been built when
            // the exception occurred.
            string sqlstr = string.Empty;

            try
            {
                DataTable rstemp = new DataTable();

                // An early return here still runs the finally block, which disposes gcConn and
                // sets it to null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Database connection failed!.";
                    return null;
                }

                // Rejects a 32-bit process on a 64-bit OS, closing the connection before returning
                // null, with guidance on the build and IIS pool settings.
                if (Environment.Is64BitOperatingSystem == true && Environment.Is64BitProcess == false)
                {
                    loLdcommon.gcErrormessage = "The build configuration of the calling application must NOT be 'Any CPU'" + Constants.vbCrLf +
                        "It should be a 64-bit build configuration" + Constants.vbCrLf +
                        "and also check Iis Application Pool - Advance Settings - Enable 32bit Applications has set to False";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                string lcOperatorstr = string.Empty;
                List<OracleParameter> laParams = new List<OracleParameter>();
                // A blank or whitespace-only tcOperator means no operator filter at all.
                if (!(tcOperator.Trim() == string.Empty))
                {
                    // For example, "OP1, OP2" appends " and operator in (:p_op0,:p_op1) " and puts
                    // two parameters in laParams.
                    lcOperatorstr = lcOperatorstr + " and operator in (" + BuildInParameters(tcOperator, "p_op", laParams) + ") ";
                }
                else
                {
                    lcOperatorstr = "";
                }

                // Missing classification data defaults to account type 3 and to single-space
                // strings, so these columns are never null for rows without a match.
                sqlstr = sqlstr + "select A.HRTNO HRTNO, NVL(H.ACCOUNTTYPE,3)REGISTEREDTYPE,A.ACCOUNTCODE, A.HRTACCOUNTNAME,NVL(H.NAME1,' ') NAME1,NVL(H.NAME2,' ') NAME2,NVL(H.NAME3,' ') NAME3,";
                sqlstr = sqlstr + " NVL(H.HOUSENO,' ') HOUSENO, NVL(H.STREET,' ') STREET,NVL(H.POSTCODE,' ')POSTCODE , NVL(H.CITY,' ') CITY,NVL(H.TOWN,' ') TOWN,NVL(H.COUNTRYCODE,' ') COUNTRYCODE,NVL(H.COUNTRY,' ') COUNTRY,NVL(H.SUBURB,' ') SUBURB,";
                sqlstr = sqlstr + " H.DEALINGTYPE,H.DEALINGTYPENAME,H.MARGINT,H.MARGINLASTDT,A.Agecode,A.agedescription cabtype,NVL(o.username,' ') o_username,";
                sqlstr = sqlstr + " NVL(dealer.dealername,' ')Dealername,NVL(dealer.dealercode,' ') dealercode,NVL(dealer.tradingname,' ')tradingname,NVL(tradingname.tradingname,' ') tradingname,NVL(high.username,' ')high_username,";
                sqlstr = sqlstr + " A.ACCOUNTTYPE CAblockType, A.BLOCKDELPERSONID I_BLOCKED_ID, A.COMPANIES COMPANIES,A.BLOCKDELPERSONNAME I_BLOCKED_NAME,A.BLOCK_DELPERSON_I AS BLOCK_DELPERSON_I,NVL(A.BLOCK_DELDATE_I,'') AS BLOCK_DELDATE_I, A.BLOCKDELPERSONNO I_BLOCKED_NO, A.Blockdeldate,";
                // CABLOCKED is 'Y' whenever the audit row has a BLOCKDELDATE and 'N' otherwise.
                sqlstr = sqlstr + " (CASE WHEN A.BLOCKDELDATE IS NULL THEN 'N' ELSE 'Y' END) CABLOCKED, A.BLOCKLOGINNAME, A.BLOCKREASONID I_BLOCKREASONID, A.BLOCKREASONCODE I_BLOCKREASONCODE, A.BLOCKREASON I_BLOCKREASONDESC,";
                sqlstr = sqlstr + " NVL(B.B_PERSONID,'') I_H_BLOCKED_ID, NVL(B.B_PERSONNAME,'') I_H_BLOCKED_NAME, NVL(B.B_PERSONNO,'') I_H_BLOCKED_NO, NVL(B.B_STATUSDATE,'') I_H_BLOCKDATE, NVL(B.B_BLOCKED,'') I_H_BLOCKED,";
                sqlstr = sqlstr + " NVL(B.B_BLOCKED_ENTEREDNAME,'') I_H_BLOCKED_ENTEREDNAME, NVL(B.B_BLOCKTIMES,0) I_H_BLOCKTIMES, NVL(B.B_CUMPOS,0) I_H_CUMPOS,NVL(B.B_BLOCKRESTRICTID,0) I_H_BLOCKRESTRICTID, NVL(B.B_BLOCKRESTRICTCODE,0) I_H_BLOCKRESTRICTCODE,";
                sqlstr = sqlstr + " NVL(B.B_BLOCKRESTRICTDESC,'') I_H_BLOCKRESTRICTDESC, NVL(B.B_UNBLOCKFIRSTDATE,'') I_H_UNBLOCKFIRSTDATE, NVL(B.B_UNBLOCKSECONDDATE,'') I_H_UNBLOCKSECONDDATE,";
                sqlstr = sqlstr + " NVL(A.HRTACCOUNTANT,' ')HRTACCOUNTANT,";
                sqlstr = sqlstr + " A.HRTOPERATOR HRTOPERATOR, A.HRTOPERATORNAME HRTOPERATORNAME, CAST (A.ACTIVESTATUS as number (1,0)) ACTIVE_STATUS, to_char(A.ACTIVEDATE,'YYYY-MM-DD HH24:MI:SS') ACTIVE_DATE, A.DEALERCODE ,high.highlypersonid,high.highlypersonno";
                // Yields 'Yes' only when highlypersonid is 5. Any other value, including no match
                // from the left join, yields the three-character 'No '.
                sqlstr = sqlstr + ", case when (high.highlypersonid=5) then 'Yes' else 'No ' end as highlypersondesc";
                sqlstr = sqlstr + " FROM Xv6hrtaudit A ";
                sqlstr = sqlstr + " LEFT OUTER JOIN Xv6HRTACCLASSIFICATION H ON A.HRTNO = H.HRTNO ";
                sqlstr = sqlstr + " left outer join xv6SALESMEN dealer on A.DEALERCODE = dealer.DEALERCODE ";
                sqlstr = sqlstr + " left outer join xv6sysopers o on A.HRTOPERATOR=o.operatorcode  ";

                // Because the dealingallocationtype test sits in the ON clause rather than in
                // WHERE, audit rows with no type-1 trading account are kept, and their tradingname
                // falls back to a space.
                sqlstr = sqlstr + " LEFT OUTER JOIN Xv6TRADINGACCOUNT tradingname on A.TRADINGNAMEID = tradingname.TRADINGID ";
                sqlstr = sqlstr + "   and tradingname.dealingallocationtype = 1 ";

                sqlstr = sqlstr + " left outer join Xv6HIGHREF high on A.HIGHLYID = high.highlypersonid";
                sqlstr = sqlstr + " LEFT OUTER JOIN";
                // Joins one row set from Xv6HRTFIRSTOPEN per HRTNO, with its status columns
                // renamed under an F_ prefix.
                sqlstr = sqlstr + " (SELECT HRTNO HRTNO,";
                sqlstr = sqlstr + " OPERATOR F_OPERATOR,";
                sqlstr = sqlstr + " OPERATORNAME F_OPERATORNAME,";
                sqlstr = sqlstr + " TO_CHAR(FIRSTOPEN,'YYYY-MM-DD HH24:MI:SS')FIRSTOPEN,";
                sqlstr = sqlstr + " ACCSTATUSDATE F_ACCSTATUSDATE,";
                sqlstr = sqlstr + " ACCSTATUSBY F_ACCSTATUSBY,";
                sqlstr = sqlstr + " ACCSTATUSBYNAME F_ACCSTATUSBYNAME,";
                sqlstr = sqlstr + " ACCSTATUSCHANGEDATE F_ACCSTATUSCHANGEDATE,";
                sqlstr = sqlstr + " DLYACCDATE,DLYACCSTATUS,";
                sqlstr = sqlstr + " DLYACCSTATUSDATE F_DLYACCSTATUSDATE,";
                sqlstr = sqlstr + " DLYACCSTATUSBY F_DLYACCSTATUSBY,";
                sqlstr = sqlstr + " DLYACCSTATUSBYNAME F_DLYACCSTATUSBYNAME,";
                sqlstr = sqlstr + " DLYACCSTATUSCHANGEDATE F_DLYACCSTATUSCHANGEDATE,";
                sqlstr = sqlstr + " DLYTRANSDATE,DLYTRANSACTIONSTATUS,";
                sqlstr = sqlstr + " DLYTRANSSTATUSDATE F_DLYTRANSSTATUSDATE,";
                sqlstr = sqlstr + " DLYTRANSSTATUSBY F_DLYTRANSSTATUSBY,";
                sqlstr = sqlstr + " DLYTRANSSTATUSBYNAME F_DLYTRANSSTATUSBYNAME,";
                sqlstr = sqlstr + " DLYTRASTATUSCHANGEDATE F_DLYTRASTATUSCHANGEDATE FROM Xv6HRTFIRSTOPEN) F ON F.HRTNO = A.HRTNO";
                sqlstr = sqlstr + " LEFT OUTER JOIN";
                sqlstr = sqlstr + "  (";
                // The DEL subquery keeps only the latest delivery per DEL_HRTNO. ROW_NUMBER,
                // partitioned by DEL_HRTNO and ordered by the DELMAXDATE column descending, is
                // itself aliased DELMAXDATE. The outer "WHERE DELMAXDATE = 1" therefore tests the
                // row number, not the date. For example, deliveries on day 3 and day 5 for the
                // same HRTNO number the day-5 row 1, and only that row survives.
                sqlstr = sqlstr + "SELECT DEL_HRTNO, DELCOUNT, ";
                sqlstr = sqlstr + "DELMAXDATE, LASTDELIVERYOPERATOR,LASTDELIVERYOPERATORNAME, ";
                sqlstr = sqlstr + "LASTDELIVERYBY, LASTDELIVERYBYNAME ";
                sqlstr = sqlstr + "FROM";
                sqlstr = sqlstr + "(SELECT DEL_HRTNO, DELCOUNT, ";
                sqlstr = sqlstr + "ROW_NUMBER() OVER (PARTITION BY DEL_HRTNO ";
                sqlstr = sqlstr + "ORDER BY DEL_HRTNO, DELMAXDATE DESC) AS DELMAXDATE, ";
                sqlstr = sqlstr + "LASTDELIVERYOPERATOR,LASTDELIVERYOPERATORNAME, ";
                sqlstr = sqlstr + "LASTDELIVERYBY, LASTDELIVERYBYNAME ";
                sqlstr = sqlstr + "FROM ";
                sqlstr = sqlstr + "XV6DELIVERY) X WHERE DELMAXDATE = 1 ";
                sqlstr = sqlstr + " )DEL ON A.HRTNO=DEL.DEL_HRTNO";
                sqlstr = sqlstr + "  LEFT OUTER JOIN";
                // Block history from Xv6HRTBLOCK, with every column renamed under a B_ prefix.
                // PERSONNO appears twice, as B_PERSONNAME and as B_PERSONNO.
                sqlstr = sqlstr + "(SELECT PERSONID B_PERSONID, PERSONNO B_PERSONNAME, BLOCKDATE B_STATUSDATE,BLOCKFLAG B_BLOCKED, PERSONNO B_PERSONNO,BLOCKDELPERSONID B_BLOCKED_ID, BLOCKDELPERSONNAME B_BLOCKED_NAME,BLOCKDELDATE B_BLOCKED_DATE,";
                sqlstr = sqlstr + " BLOCKDELPERSONNO B_BLOCKED_NO,BLOCKLOGINNAME B_BLOCKED_ENTEREDNAME, BLOCKTIMES B_BLOCKTIMES, CUMULATIVEPOS B_CUMPOS,BLOCKRESTRICTID B_BLOCKRESTRICTID,";
                sqlstr = sqlstr + " BLOCKRESTRICTCODE B_BLOCKRESTRICTCODE, BLOCKRESTRICTDESC B_BLOCKRESTRICTDESC, UNBLOCKFIRSTDATE B_UNBLOCKFIRSTDATE, UNBLOCKSECONDDATE B_UNBLOCKSECONDDATE";
                sqlstr = sqlstr + " FROM Xv6HRTBLOCK)";
                // The join matches A.HRTNO against B_PERSONNAME, which holds PERSONNO.
                sqlstr = sqlstr + " B ON A.HRTNO = B.B_PERSONNAME";

                // The firm number is written into the SQL text as a quoted literal, not as a bind
                // parameter.
                sqlstr = sqlstr + " WHERE A.firmnumber = '" + loLdcommon.gcFirmnumber + "' ";
                // The start date is formatted with the time 00:00:00 and the end date with
                // 23:59:59, so any time of day on the inputs is ignored. BETWEEN includes both
                // ends, giving whole days from start to end.
                sqlstr = sqlstr + " and BLOCKLOGINDATE between to_date('" + tdAuditstartdate.ToString("yyyy-MM-dd 00:00:00") + "','YYYY-MM-DD HH24:MI:SS') ";
                sqlstr = sqlstr + " and to_date('" + tdAuditenddate.ToString("yyyy-MM-dd 23:59:59") + "','YYYY-MM-DD HH24:MI:SS') " + lcOperatorstr;
                // The operator filter is appended before this ORDER BY, so it stays part of the
                // WHERE clause.
                sqlstr = sqlstr + " ORDER BY BLOCKLOGINDATE DESC";

                OracleDataAdapter loAdapter = new OracleDataAdapter(sqlstr, loLdcommon.gcConn);
                // ODP.NET binds by position unless BindByName is set. Setting it makes the :p_op
                // names match the parameters added next.
                loAdapter.SelectCommand.BindByName = true;
                foreach (OracleParameter loParam in laParams)
                {
                    loAdapter.SelectCommand.Parameters.Add(loParam);
                }
                // Stored on loLdcommon so the finally block can dispose it even when Fill throws.
                loLdcommon.moDataadapter = loAdapter;
                loLdcommon.moDataadapter.Fill(rstemp);

                // Closes the connection once the data is in memory; the finally block then
                // disposes it.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }


                sqlstr = null;

                // gcErrormessage carries the row count on success too, for example "No of Records:
                // 12".
                loLdcommon.gcErrormessage = "No of Records: " + rstemp.Rows.Count.ToString();
                return rstemp;
            }
            catch (Exception ex)
            {
                // Takes everything after the first "line " in the stack trace. That is the line
                // number plus any later frames. A match at index 0 is skipped, which leaves the
                // text empty.
                string lcLinenumber = string.Empty;

                if (Regex.IsMatch(ex.StackTrace, "line (\\d+)"))
                {
                    if (Regex.Match(ex.StackTrace, "line (\\d+)").Index > 0)
                    {
                        lcLinenumber = ex.StackTrace.Substring(ex.StackTrace.IndexOf("line ", 0) + 5);
                    }
                }
                loLdcommon.gcErrormessage = "Error in executing the stored procedure:" + ex.Message + Environment.NewLine + "Function:" + MethodBase.GetCurrentMethod().Name + "Line No:" + lcLinenumber;
                // sqlstr may be partly built or empty here, depending on where the exception was
                // thrown.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "", sqlstr);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                return null;
            }
            finally
            {

                // Runs after success, after an early return and after the catch. It also disposes
                // any adapter left on loLdcommon from earlier use when this call failed before
                // creating its own.
                if (loLdcommon.moDataadapter != null)
                {
                    loLdcommon.moDataadapter.Dispose();
                }
                loLdcommon.moDataadapter = null;
                // Disposed on every path, so callers cannot reuse gcConn after this method and
                // must not expect it to be non-null.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }



        }


        /// <summary>
        /// Returns a DataSet with one table, named "Table", of HRT entry rows. Each row is the
        /// latest time per HRTNO and form type for form types 7 and 10, taken from TRANTYPE 1
        /// transactions, joined to the HRT, its NIC member for the current firm, and its branch.
        /// Rows are limited to form dates within whole days in the given range, optionally to a
        /// list of account names or entry operators, and optionally to branch path prefixes.
        /// </summary>
        public DataSet getHrtEntryAudit(ldclasslibrary loLdcommon, DateTime tdHrtBlockStartdate,
        DateTime tdHrtBlockEnddate, int tnAcctorOperator, string tcAccountcode, int tnIgnoreacctopname)
        {

            string sqlstr = string.Empty;
            // Created before the try so the success path can return it; the catch returns null
            // instead.
            DataSet rsdataset = new DataSet();

            try
            {

                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Database connection failed!.";
                    return null;
                }

                // The same 32-bit-process check as in getAuditNoDelivery, written as nested ifs.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "The build configuration of the calling application must NOT be 'Any CPU'" + Constants.vbCrLf +
                            "It should be a 64-bit build configuration" + Constants.vbCrLf +
                            "and also check Iis Application Pool - Advance Settings - Enable 32bit Applications has set to False";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }

                // Both fragments start with " AND" and are appended after the date and account
                // conditions, so when both are set a row must satisfy both.
                string lcbranchwhere = "";
                string lcallbranchwhere = "";

                // A branch filter applies only when gcBranchid is non-null, starts with "X" and is
                // longer than just "X". For example, "X" and "B1" add no filter, while "X12" does.
                if ((loLdcommon.gcBranchid) != null)
                {
                    if (loLdcommon.gcBranchid.Substring(0, 1) == "X")
                    {
                        if (loLdcommon.gcBranchid != "X")
                        {

                            // When gnSubho is 1, the filter is an OR-list over the gaSubbranchho
                            // prefixes. Otherwise it is the single gcBranchcode prefix used
                            // further down.
                            if (loLdcommon.gnSubho == 1)
                            {
                                int nExists = 1;
                                lcbranchwhere = " AND ( ";
                                for (nExists = 0; nExists <= loLdcommon.gaSubbranchho.Length - 1; nExists++)
                                {
                                    // A backslash is appended to BAL_PATH before the LIKE. When a
                                    // prefix ends in a backslash, it then matches the branch path
                                    // itself and its sub-paths, but not a sibling that merely
                                    // shares the leading characters.
                                    lcbranchwhere = lcbranchwhere + "BRANCH.BAL_PATH || '\\' like '" + loLdcommon.gaSubbranchho[nExists] + "%'";
                                    // The list ends at the first blank entry after the current
                                    // one. For example, {"A\", "B\", ""} gives " AND ( ...like
                                    // 'A\%' or ...like 'B\%' ) " and then breaks.
                                    if ((nExists + 1) <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[nExists + 1].Trim() != string.Empty)
                                        {
                                            lcbranchwhere = lcbranchwhere + " or ";
                                        }
                                        else
                                        {
                                            lcbranchwhere = lcbranchwhere + " ) ";
                                            break;
                                        }
                                    }
                                }
                                // Closes the group when the loop ran to the end of the array
                                // without meeting a blank entry.
                                if (!lcbranchwhere.EndsWith(") ")) lcbranchwhere = lcbranchwhere + " ) ";
                                // condition to add new branchwise filters in SQL query
                                if ((loLdcommon.gnFamilyfilter == 1) | (loLdcommon.gnSubFamilyfilter == 1) | (loLdcommon.gnDealerfilter == 1) | (loLdcommon.gnTeamleaderfilter == 1) | (loLdcommon.gnIntroducerfilter == 1) | (loLdcommon.gnRelationshipfilter == 1))
                                {
                                    // This second group uses the gaSubbranchcode array instead of
                                    // gaSubbranchho, and is built only when one of the six filter
                                    // flags is 1.
                                    nExists = 0;
                                    lcallbranchwhere = lcallbranchwhere + " AND (";
                                    // Every arm of the following if/else chain appends the same
                                    // LIKE fragment. Which flag is set therefore does not change
                                    // the text; the flags only decide whether this group is built.
                                    for (nExists = 0; nExists <= loLdcommon.gaSubbranchcode.Length - 1; nExists++)
                                    {
                                        if ((loLdcommon.gnFamilyfilter == 1))
                                        {
                                            lcallbranchwhere = lcallbranchwhere + "BRANCH.BAL_PATH || '\\' like '" + loLdcommon.gaSubbranchcode[nExists] + "%'";
                                        }
                                        else if ((loLdcommon.gnSubFamilyfilter == 1))
                                        {

                                            lcallbranchwhere = lcallbranchwhere + "BRANCH.BAL_PATH || '\\' like '" + loLdcommon.gaSubbranchcode[nExists] + "%'";
                                        }
                                        else if ((loLdcommon.gnDealerfilter == 1))
                                        {

                                            lcallbranchwhere = lcallbranchwhere + "BRANCH.BAL_PATH || '\\' like '" + loLdcommon.gaSubbranchcode[nExists] + "%'";
                                        }
                                        else if ((loLdcommon.gnTeamleaderfilter == 1))
                                        {

                                            lcallbranchwhere = lcallbranchwhere + "BRANCH.BAL_PATH || '\\' like '" + loLdcommon.gaSubbranchcode[nExists] + "%'";
                                        }
                                        else if ((loLdcommon.gnIntroducerfilter == 1))
                                        {

                                            lcallbranchwhere = lcallbranchwhere + "BRANCH.BAL_PATH || '\\' like '" + loLdcommon.gaSubbranchcode[nExists] + "%'";
                                        }
                                        else
                                        {

                                            lcallbranchwhere = lcallbranchwhere + "BRANCH.BAL_PATH || '\\' like '" + loLdcommon.gaSubbranchcode[nExists] + "%'";
                                        }
                                        // Same rule as above: stop at the first blank entry. This
                                        // group closes with " )", without a trailing space, which
                                        // is what the EndsWith(")") check below looks for.
                                        if ((nExists + 1) <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[nExists + 1].Trim() != string.Empty)
                                            {
                                                lcallbranchwhere = lcallbranchwhere + " or ";
                                            }
                                            else
                                            {
                                                lcallbranchwhere = lcallbranchwhere + " )";
                                                break;
                                            }
                                        }
                                    }
                                    if (!lcallbranchwhere.EndsWith(")")) lcallbranchwhere = lcallbranchwhere + " )";
                                }
                            }
                            else
                            {
                                // Without gnSubho, the filter is a single prefix match on
                                // gcBranchcode.
                                lcbranchwhere = " AND BRANCH.BAL_PATH || '\\' like '" + loLdcommon.gcBranchcode + "%'";
                            }
                        }
                    }
                }
                DataTable rstemp = new DataTable();
                string lcaccountcondition = string.Empty;
                List<OracleParameter> laParams = new List<OracleParameter>();
                // tcAccountcode is used only when tnIgnoreacctopname is 0. tnAcctorOperator 1
                // filters on HRT.ACCOUNTNAME, and any other value filters on HRT.ENTEREDNAME. Both
                // use the p_acc prefix, so the names run p_acc0, p_acc1 and so on.
                if (tnIgnoreacctopname == 0)
                {
                    if (tnAcctorOperator == 1)
                    {
                        // Account Wise
                        lcaccountcondition = " and HRT.ACCOUNTNAME in (" + BuildInParameters(tcAccountcode, "p_acc", laParams) + ") ";
                    }
                    else
                    {
                        // operator Wise
                        lcaccountcondition = " and HRT.ENTEREDNAME in (" + BuildInParameters(tcAccountcode, "p_acc", laParams) + ") ";
                    }
                }
                // NAME4 is always the constant 'unknown'. The other columns are renamed to the
                // names used in getAuditNoDelivery where they overlap.
                sqlstr = "SELECT FORMGENERATE.HRTNO HRTNO,";
                sqlstr = sqlstr + " HRT.ENTEREDNAME OPERATOR,";
                sqlstr = sqlstr + " HRT.ACCOUNTNAME HRTACCOUNTNAME,";
                sqlstr = sqlstr + " NICMEMBERS.FORENAME NAME1,";
                sqlstr = sqlstr + " NICMEMBERS.FORENAME2 NAME2,";
                sqlstr = sqlstr + " NICMEMBERS.SURNAME NAME3,";
                sqlstr = sqlstr + " 'unknown' NAME4,";
                sqlstr = sqlstr + " NICMEMBERS.DOB DOB,";
                sqlstr = sqlstr + " NICMEMBERS.SEX SEX,";
                sqlstr = sqlstr + " NICMEMBERS.PLACEOFBIRTH,";
                sqlstr = sqlstr + " HRT.REGTYPE ACCOUNTTYPE,";
                sqlstr = sqlstr + " BRANCH.BALCODE BALCODE,";
                sqlstr = sqlstr + " NICMEMBERS.ADD1 HOUSENO,";
                sqlstr = sqlstr + " NICMEMBERS.ADD2 STREET,";
                sqlstr = sqlstr + " NICMEMBERS.ADD4 SUBURB,";
                sqlstr = sqlstr + " NICMEMBERS.ADD5 CITY,";
                sqlstr = sqlstr + " NICMEMBERS.CODE POSTCODE,";
                sqlstr = sqlstr + " NICMEMBERS.COUNTRYCODE COUNTRYCODE,";
                sqlstr = sqlstr + " NICMEMBERS.ADD3 TOWN,";
                sqlstr = sqlstr + " FORMGENERATE.FORMDATE GENERATED_DATE,";
                sqlstr = sqlstr + " NICMEMBERS.REGOPERATOR ADDEDNAME";
                sqlstr = sqlstr + " FROM";
                sqlstr = sqlstr + " (SELECT * FROM";
                // Innermost, a start time is built from the OPERATIONDATE day plus OPERATIONHOUR
                // and OPERATIONMIN. Grouping then keeps the latest time per HRTNO and FORMTYPE,
                // after which only types 7 and 10 are kept. For example, two type-7 transactions
                // at 09:15 and 14:40 give one row with FORMDATE 14:40. An HRTNO with both types
                // gives two rows.
                sqlstr = sqlstr + " (SELECT HRTNO  HRTNO,MAX(STARTTIME) FORMDATE,FORMTYPE FROM";
                sqlstr = sqlstr + " (SELECT HRTNO ,TO_DATE(TO_CHAR(OPERATIONDATE, 'YYYY-MM-DD') || ' ' || OPERATIONHOUR || ':' || OPERATIONMIN,'YYYY-MM-DD HH24:MI:SS') STARTTIME";
                sqlstr = sqlstr + ",FORMTYPE FROM Xv6TRANSACTION WHERE TRANTYPE=1)  GROUP BY HRTNO,FORMTYPE)WHERE FORMTYPE IN (7,10))FORMGENERATE";
                // Inner joins, so a form row with no HRT, or no NIC member in this firm, is
                // dropped.
                sqlstr = sqlstr + " INNER JOIN (SELECT * FROM XV6HRT ) HRT ON  FORMGENERATE.HRTNO = hrt.HRTNO";
                // The firm number is a quoted literal inside the join condition, so it restricts
                // NIC members rather than the HRT rows directly.
                sqlstr = sqlstr + " INNER JOIN (SELECT * FROM XV6NICMEMBER) NICMEMBERS ON ((HRT.NICNUMBER1 = NICMEMBERS.NICNO)			AND (NICMEMBERS.FIRMNUMBER = '" + loLdcommon.gcFirmnumber + "'    ))";
                sqlstr = sqlstr + " LEFT OUTER JOIN XV6BRANCH BRANCH ON (HRT.BRANCHCODE = BRANCH.BRANCHCODE)";
                // The date range applies to the latest form time per group, over whole days, as in
                // getAuditNoDelivery.
                sqlstr = sqlstr + " WHERE FORMGENERATE.FORMDATE BETWEEN to_date('" + tdHrtBlockStartdate.ToString("yyyy-MM-dd 00:00:00") + "','YYYY-MM-DD HH24:MI:SS') ";
                sqlstr = sqlstr + " and to_date('" + tdHrtBlockEnddate.ToString("yyyy-MM-dd 23:59:59") + "','YYYY-MM-DD HH24:MI:SS') ";
                // The order is account list, then the gnSubho or single-branch filter, then the
                // group built from the filter flags.
                sqlstr = sqlstr + lcaccountcondition + lcbranchwhere + lcallbranchwhere;

                OracleDataAdapter loAdapter = new OracleDataAdapter(sqlstr, loLdcommon.gcConn);
                // Required so the :p_acc placeholders bind by name.
                loAdapter.SelectCommand.BindByName = true;
                foreach (OracleParameter loParam in laParams)
                {
                    loAdapter.SelectCommand.Parameters.Add(loParam);
                }
                // Kept on loLdcommon so the finally block disposes it on every path.
                loLdcommon.moDataadapter = loAdapter;
                loLdcommon.moDataadapter.Fill(rstemp);

                // Named so callers can look the table up as "Table" in the returned DataSet.
                rstemp.TableName = "Table";
                rsdataset.Tables.Add(rstemp);

                // Set before the connection is closed. Only the success path leaves this count
                // message.
                loLdcommon.gcErrormessage = "No of Records: " + rstemp.Rows.Count.ToString();

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                sqlstr = null;
                return rsdataset;
            }
            catch (Exception ex)
            {
                // Same line-number extraction and logging as in getAuditNoDelivery. Here the
                // logged sqlstr is empty if the failure came during the branch-filter building.
                string lcLinenumber = string.Empty;

                if (Regex.IsMatch(ex.StackTrace, "line (\\d+)"))
                {
                    if (Regex.Match(ex.StackTrace, "line (\\d+)").Index > 0)
                    {
                        lcLinenumber = ex.StackTrace.Substring(ex.StackTrace.IndexOf("line ", 0) + 5);
                    }
                }
                loLdcommon.gcErrormessage = "Error in executing the stored procedure:" + ex.Message + Environment.NewLine + "Function:" + MethodBase.GetCurrentMethod().Name + "Line No:" + lcLinenumber;
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "", sqlstr);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                return null;
            }
            finally
            {
                // As in getAuditNoDelivery, the adapter and the connection are disposed on every
                // exit and gcConn is left null for the caller.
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
