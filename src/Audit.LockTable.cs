/*
 * Runs two Oracle audit queries over account history rows (CMACNTHIST) joined to their accounts
 * (CACCOUNT) for a date range, returning the rows as a DataTable or a DataSet. Both methods share
 * the loLdcommon object: it supplies the open connection, firm number and filter settings, holds
 * the adapter in moDataadapter while a query runs, and receives a status or error text in
 * gcErrormessage. Each method needs an already open connection, refuses to run as a 32-bit process
 * on a 64-bit OS, binds firm and list values as named parameters and fills through an
 * OracleDataAdapter. Whatever the outcome, the finally blocks dispose both the adapter and the
 * connection and set both fields to null, so a new connection must be supplied before the next
 * call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using System.Reflection;
using BLL;
using Oracle.ManagedDataAccess.Client;

namespace Auditreports
{
    public partial class Audit : BllDisposable
    {
       /// <summary>
       /// Returns each history row for the firm changed in the date range, with its account, the
       /// user who last updated it and Y/N flags from two audit-detail subqueries; returns null
       /// when the connection is not open, when the bitness check fails or on any exception.
       /// tcOperator is a pipe-separated list of user names; an empty or blank value means no user
       /// filter.
       /// </summary>
       public System.Data.DataTable getAuditLockTable(DateTime tdAuditstartdate, DateTime tdAuditenddate,string tcOperator,Ldcommon.ldclasslibrary loLdcommon)
        {
            // Declared outside the try so the catch block can pass whatever SQL text was built to
            // the error log; it stays empty if the failure comes before the query is built.
            string lcSqlStatement = string.Empty;
            try
            {
                DataTable loDatatable = new DataTable();
                // The connection must already be open; this early return still passes through the
                // finally block, which disposes the connection.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "No active Connection...";
                    return null;
                }
                else
                {
                    // The check applies only on a 64-bit OS running a 32-bit process; on a 32-bit
                    // OS it is skipped.
                    if (Environment.Is64BitOperatingSystem)
                    {
                        if (!Environment.Is64BitProcess)
                        {
                            loLdcommon.gcErrormessage = "Audit Report Designed for 64Bit Operating System Environment. Please change build property to '64Bit Environment";
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                                loLdcommon.gcConn.Close();

                            return null;
                        }
                    }
                    string strOprcondition = string.Empty;
                    string[] laOperators = null;
                    // Each pipe-separated name gets its own bind placeholder, e.g. "OPA|OPB" gives
                    // ":opr0,:opr1" and the condition " AND SCO.CUSERNAME IN(:opr0,:opr1)". An
                    // empty entry such as the middle of "A||B" still becomes a parameter with an
                    // empty value.
                    if(tcOperator.Trim()!=string.Empty)
                    {
                        laOperators = tcOperator.Split('|');
                        string[] laOperatorParams = new string[laOperators.Length];
                        for (int lnParam = 0; lnParam < laOperators.Length; lnParam++)
                            laOperatorParams[lnParam] = ":opr" + lnParam;
                        strOprcondition = " AND SCO.CUSERNAME IN(" + string.Join(",", laOperatorParams) + ")";
                    }
                    else
                    {
                        // A single space keeps the later concatenation valid when no user filter
                        // is applied.
                        strOprcondition = " ";
                    }
                    // Each history row is joined to its account, left-joined to SUPERUSER for the
                    // last-updating user's name (null when none matches), and left-joined to two
                    // grouped subqueries, LK and AUC, whose only used column is a constant 'Y'.
                    lcSqlStatement = "SELECT DISTINCT";
                    // AUCTOOL is Y when the AUC subquery matched the row and AUSTD is its inverse;
                    // LOCKTOOL and LOCKSTD do the same for LK.
                    lcSqlStatement += " CASE WHEN  AUC.LOCKYN IS NOT NULL THEN 'Y'  ELSE 'N' END AUCTOOL,";
                    lcSqlStatement += " AUC.LOCKYN                   AS AUSPEC,";
                    lcSqlStatement += " CASE WHEN  AUC.LOCKYN IS NOT NULL THEN 'N'  ELSE 'Y' END AUSTD,";
                    lcSqlStatement += " CASE WHEN  LK.LOCKYN IS NOT NULL THEN 'Y'  ELSE 'N' END  AS LOCKTOOL,";
                    lcSqlStatement += " LK.LOCKYN                            AS LOCKSPEC,";
                    lcSqlStatement += " CASE WHEN  LK.LOCKYN IS NOT NULL THEN 'N'  ELSE 'Y' END AS LOCKSTD,";
                    lcSqlStatement += " CMACNTHIST.NUNIQREC,";
                    lcSqlStatement += " SCO.CUSERNAME             AS USERNAME,";
                    // The numeric LCKACC value 1 is turned into 'Y'; any other value, including
                    // null, becomes 'N'.
                    lcSqlStatement += " CASE WHEN CMACNTHIST.LCKACC = 1 THEN 'Y' ELSE 'N' END AS LCKACC,";
                    lcSqlStatement += " CMACNTHIST.DEFUNCT ,";
                    lcSqlStatement += " CMACNTHIST.DMODIFIED,";
                    lcSqlStatement += " CACCOUNT.CACCCODE ,";
                    lcSqlStatement += " CACCOUNT.CACCNAME,";
                    lcSqlStatement += " RTRIM(CMACNTHIST.CTRACTNO) AS CTRACTNO";
                    lcSqlStatement += " FROM CMACNTHIST";
                    lcSqlStatement += " INNER JOIN CACCOUNT";
                    lcSqlStatement += " ON(CACCOUNT.NFIRM_ID = CMACNTHIST.NFIRM_ID)";
                    lcSqlStatement += " AND(CMACNTHIST.NACCNTID = CACCOUNT.NACCNTID)";
                    lcSqlStatement += " LEFT OUTER JOIN SUPERUSER SCO";
                    lcSqlStatement += " ON(SCO.NUSR_ID                        = CMACNTHIST.NLASTUPD_USERID)";
                    // LK picks audit details with CINT_YN '0' and voucher 'AE2' whose history row
                    // is locked (LCKACC = 1) or has DEFUNCT '1'. Because CVOU_NO and CINT_YN are
                    // fixed here, the GROUP BY leaves at most one row per account code, so this
                    // join does not multiply rows.
                    lcSqlStatement += " LEFT OUTER JOIN (SELECT AD.CACCTCODE,";
                    lcSqlStatement += " AD.CVOU_NO,";
                    lcSqlStatement += " AD.CINT_YN,";
                    lcSqlStatement += " 'Y'  AS LOCKYN";
                    lcSqlStatement += " FROM CMACNTHIST AC";
                    lcSqlStatement += " INNER JOIN TAUDITDETAILS AD";
                    lcSqlStatement += " ON(AD.CACCTCODE = AC.CIDACCTCODE)";
                    lcSqlStatement += " AND(AD.CINT_YN                = '0')";
                    lcSqlStatement += " AND AC.DEFUNCT IN('N','0','1')";
                    lcSqlStatement += " AND ((AC.LCKACC                 = 1) OR(AC.DEFUNCT IN('1')))";
                    lcSqlStatement += " AND(AD.CVOU_NO                = 'AE2')";
                    lcSqlStatement += @" GROUP BY AD.CACCTCODE, 
                                       AD.CVOU_NO, 
                                       AD.CINT_YN) LK";
                    lcSqlStatement += " ON(LK.CACCTCODE                 = CMACNTHIST.CIDACCTCODE)";
                    // AUC matches the other voucher codes, without the lock condition. It can
                    // return several rows per account (one per voucher code), but the outer query
                    // reads only the constant LOCKYN, so SELECT DISTINCT merges the repeated rows.
                    lcSqlStatement += " LEFT OUTER JOIN";
                    lcSqlStatement += " (SELECT AD.CACCTCODE,";
                    lcSqlStatement += " AD.CVOU_NO,";
                    lcSqlStatement += " AD.CINT_YN,";
                    lcSqlStatement += " 'Y'  AS LOCKYN";
                    lcSqlStatement += " FROM CMACNTHIST AC";
                    lcSqlStatement += " INNER JOIN TAUDITDETAILS AD";
                    lcSqlStatement += " ON(AD.CACCTCODE                  = AC.CIDACCTCODE)";
                    lcSqlStatement += " AND(AD.CINT_YN                = '0')";
                    lcSqlStatement += " AND AC.DEFUNCT IN('N','0','1')";
                    lcSqlStatement += " AND(AD.CVOU_NO                   NOT IN('AE2', 'S0', 'ST', 'BJ', 'BC'))";
                    lcSqlStatement += @" GROUP BY AD.CACCTCODE, 
                                            AD.CVOU_NO, 
                                            AD.CINT_YN) AUC";
                    lcSqlStatement += " ON(AUC.CACCTCODE                = CMACNTHIST.CIDACCTCODE)";
                    // The firm is bound as :firm from gcFirmnumber and is not inserted into the
                    // text.
                    lcSqlStatement += " WHERE (CMACNTHIST.NFIRM_ID = :firm)";
                    // Dates are written into the text in invariant culture, e.g. 5 March 2024
                    // becomes '05/Mar/2024'. TRUNC drops the time of day, and BETWEEN includes
                    // both ends, so the whole end day is covered.
                    lcSqlStatement += " AND TRUNC(CMACNTHIST.DMODIFIED) BETWEEN '" + tdAuditstartdate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "'";
                    // The user condition is appended here so it becomes part of the WHERE clause.
                    lcSqlStatement += " AND '" + tdAuditenddate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "'" + strOprcondition;
                    lcSqlStatement += " AND CACCOUNT.DEFUNCT IN('N','0','1')";
                    // Rows are grouped by user and then time; AUCTOOL DESC puts 'Y' ahead of 'N'
                    // among otherwise equal rows.
                    lcSqlStatement += " ORDER BY SCO.CUSERNAME,CMACNTHIST.DMODIFIED,CMACNTHIST.NUNIQREC,";
                    lcSqlStatement += " CMACNTHIST.DEFUNCT ,";
                    lcSqlStatement += " CMACNTHIST.DMODIFIED,AUCTOOL DESC";

                    loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                    // ODP.NET binds by position by default; binding by name lets the :firm and
                    // :opr placeholders match their parameters by name rather than by the order in
                    // which they are added.
                    loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                    loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("firm", loLdcommon.gcFirmnumber));
                    // laOperators is null when no user filter was built, so no :opr parameters are
                    // added, matching the query text.
                    if (laOperators != null)
                    {
                        for (int lnParam = 0; lnParam < laOperators.Length; lnParam++)
                            loLdcommon.moDataadapter.SelectCommand.Parameters.Add("opr" + lnParam, laOperators[lnParam]);
                    }
                    // The connection is already open, so Fill uses it as it is.
                    loLdcommon.moDataadapter.Fill(loDatatable);
                   

                    // Closed here after a successful fill; the finally block then disposes it.
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                                        
                }
                lcSqlStatement = null;
                // The row count is reported through gcErrormessage, e.g. "Query Status 42".
                loLdcommon.gcErrormessage = "Query Status " + loDatatable.Rows.Count.ToString();
                return loDatatable;
            }
            catch (Exception loError)
            {
                string lcLinenumber = string.Empty;
                if (System.Text.RegularExpressions.Regex.IsMatch(loError.StackTrace, "line"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(loError.StackTrace, "line").Index > 0)
                        lcLinenumber = loError.StackTrace.Substring(loError.StackTrace.IndexOf("line", 0) + 5);
                }

                loLdcommon.gcErrormessage = "Error: " + loError.Message + Environment.NewLine +
                    "Method Name: " + MethodBase.GetCurrentMethod().Name + "Error_Line: " + lcLinenumber;
            

                // The log gets the method name, the trace, the composed message, the firm number,
                // an empty string and whatever SQL text had been built.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name,
                                                loError.StackTrace,
                                                loLdcommon.gcErrormessage,
                                                loLdcommon.gcFirmnumber, "", lcSqlStatement);



                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                return null;
            }
            finally
            {
                // The adapter is null when the method returned before building the query, hence
                // the null-conditional call; both fields are cleared so that they are not reused
                // after disposal.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }

        /// <summary>
        /// Returns a DataSet holding one table named "Table": history rows for the firm changed in
        /// the date range, each paired with the current CACCOUNT values under OLD-prefixed aliases.
        /// Optional filters are a branch or sub-branch list from loLdcommon, and an account list.
        /// It returns null when the connection is not open, when the bitness check fails or on any
        /// exception.
        /// </summary>
        public System.Data.DataSet getAuditMFNotional(Ldcommon.ldclasslibrary loLdcommon,
            DateTime tdAuditstartdate, DateTime tdAuditenddate,int tnAcctorOperator,
            string tcAccountcode, int tnIgnoreacctopname)
        {
            string lcSqlStatement = string.Empty;
            // Created before the try, but it is returned only on success; every failure path
            // returns null.
            DataSet loDataSet = new DataSet();
            try
            {
                // Same preconditions as the lock-table query: an open connection and no 32-bit
                // process on a 64-bit OS.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "No active Connection...";
                    return null;
                }
                else
                {
                    if (Environment.Is64BitOperatingSystem)
                    {
                        if (!Environment.Is64BitProcess)
                        {
                            loLdcommon.gcErrormessage = "Audit Report Designed for 64Bit Operating System Environment. Please change build property to '64Bit Environment";
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                                loLdcommon.gcConn.Close();

                            return null;
                        }
                    }
                    // Both filter texts stay empty unless the branch conditions below apply;
                    // loFilterParams collects the parameters that match their placeholders.
                    string strsubbranch = "";
                    string strfamily = "";
                    List<OracleParameter> loFilterParams = new List<OracleParameter>();

                    // Branch filtering applies only when gcBranchid is non-null, starts with "0"
                    // and is not exactly "0", e.g. "05" filters while "0" and "12" do not. An
                    // empty gcBranchid makes Substring throw, which ends in the catch block.
                    if (loLdcommon.gcBranchid != null)
                    {
                        if (loLdcommon.gcBranchid.Substring(0, 1) == "0")
                        {
                            if (loLdcommon.gcBranchid != "0")
                            {
                                // With gnSubho set to 1, the filter is a list built from
                                // gaSubbranchho; otherwise it is the single branch in
                                // gcBranchcode.
                                if (loLdcommon.gnSubho == 1)
                                {
                                    int i = 1;
                                    strsubbranch = " AND CMACNTHIST.NBRANCH_ID in (";
                                  
                                    // Each entry becomes a :brN placeholder and its parameter, and
                                    // the list stops at the first blank entry after the first.
                                    // E.g. {"3","7",""} gives " AND CMACNTHIST.NBRANCH_ID in
                                    // (:br0, :br1, 0 )". The first entry is always used, even when
                                    // blank.
                                    for (i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                                    {
                                        strsubbranch = strsubbranch + ":br" + i + ",";
                                        loFilterParams.Add(new OracleParameter("br" + i, loLdcommon.gaSubbranchho[i]));
                                        if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchho[i + 1].Trim() != "")
                                            {
                                                strsubbranch = strsubbranch + " ";
                                            }
                                            else
                                            {
                                                strsubbranch = strsubbranch + " 0 )";
                                                break;
                                            }
                                        }
                                    }
                                    // Closes the list with a literal 0 when no blank entry ended
                                    // it, so every list ends in 0 and an empty array gives "in ( 0
                                    // )".
                                    if (!strsubbranch.EndsWith(")")) strsubbranch = strsubbranch + " 0 )";

                                    // This secondary filter is built only inside the sub-branch
                                    // case and only when at least one of the seven flags is 1. The
                                    // if-else chain below uses one column for every entry, in this
                                    // order: family, sub-family, dealer, current dealer, team
                                    // leader, introducer, and otherwise relationship manager.
                                    if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter ==1 || loLdcommon.gnTeamleaderfilter==1 || loLdcommon.gnIntroducerfilter == 1
                                        || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        i = 0;
                                        // Seeding with "1=0" lets every term begin with OR. E.g.
                                        // family codes {"F1","F2",""} give " AND (1=0 OR
                                        // CMACNTHIST.CFAMILY_CODE=:fam0  OR
                                        // CMACNTHIST.CFAMILY_CODE=:fam1 )".
                                        strfamily =strfamily + " AND (1=0";
                                        i = 0;
                                        for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                        {
                                            if (loLdcommon.gnFamilyfilter == 1)
                                            {
                                                strfamily = strfamily + " OR CMACNTHIST.CFAMILY_CODE=:fam" + i;
                                            }
                                            else if (loLdcommon.gnSubFamilyfilter == 1)
                                            {
                                                strfamily = strfamily + " OR CMACNTHIST.CSUBFAMILY_CODE=:fam" + i;
                                            }
                                            else if (loLdcommon.gnDealerfilter == 1)
                                            {
                                                strfamily = strfamily + " OR CMACNTHIST.CDEALER_CODE=:fam" + i;
                                            }
                                            else if (loLdcommon.gnCurDealerfilter == 1)
                                            {
                                                strfamily = strfamily + " OR CMACNTHIST.CCURDEALERCODE=:fam" + i;
                                            }
                                            else if (loLdcommon.gnTeamleaderfilter == 1)
                                            {
                                                strfamily = strfamily + " OR CMACNTHIST.CTEMLEADER_CODE =:fam" + i;
                                            }
                                            else if (loLdcommon.gnIntroducerfilter == 1)
                                            {
                                                strfamily = strfamily + " OR CMACNTHIST.CINTRODUCER =:fam" + i;
                                            }
                                            else
                                            {
                                                strfamily = strfamily + " OR CMACNTHIST.CRELATIONSHIPMGR_CODE =:fam" + i;
                                            }
                                            // The parameter is added before the blank-entry check,
                                            // so every :famN written has a matching parameter.
                                            loFilterParams.Add(new OracleParameter("fam" + i, loLdcommon.gaSubbranchcode[i]));

                                            // As with branches, the first blank entry after the
                                            // current one closes the group and stops the loop.
                                            if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                            {
                                                if (loLdcommon.gaSubbranchcode[i + 1].Trim() != "")
                                                {
                                                    strfamily = strfamily + " ";
                                                }
                                                else
                                                {
                                                    strfamily = strfamily + " )";
                                                    break;
                                                }
                                            }
                                        }
                                        // Closes the group when no blank entry did; an empty
                                        // gaSubbranchcode gives " AND (1=0 )", which matches no
                                        // rows.
                                        if (!strfamily.EndsWith(")")) strfamily = strfamily + " )";
                                    }
                                }
                                else
                                {
                                    // Single-branch case: gcBranchcode is bound as :brcode and
                                    // compared with NBRANCH_ID.
                                    strsubbranch = " AND CMACNTHIST.NBRANCH_ID=:brcode";
                                    loFilterParams.Add(new OracleParameter("brcode", loLdcommon.gcBranchcode));
                                }
                            }
                        }
                    }
                    DataTable loDatatable = new DataTable();
                    string lcaccountcondition = string.Empty;
                    string[] laAccounts = null;
                    // The account filter is built only when tnIgnoreacctopname is 0, from a
                    // pipe-separated tcAccountcode. With tnAcctorOperator 1 it matches codes,
                    // otherwise names, e.g. "A1|B2" gives "AND CACCOUNT.CACCCODE IN(:acc0,:acc1)".
                    if(tnIgnoreacctopname==0)
                    {
                        laAccounts = tcAccountcode.Split('|');
                        string[] laAccountParams = new string[laAccounts.Length];
                        for (int lnParam = 0; lnParam < laAccounts.Length; lnParam++)
                            laAccountParams[lnParam] = ":acc" + lnParam;
                        if (tnAcctorOperator == 1)
                        {
                            lcaccountcondition = "AND CACCOUNT.CACCCODE IN(" + string.Join(",", laAccountParams) + ")";
                        }
                        else
                        {
                            lcaccountcondition = "AND CACCOUNT.CACCNAME IN(" + string.Join(",", laAccountParams) + ")";
                        }

                    }
                    // History columns are selected under their own names, and the matching
                    // CACCOUNT columns under OLD-prefixed aliases, so each row carries both sets
                    // of values side by side.
                    lcSqlStatement = "SELECT  DISTINCT CACCOUNT.CACCCODE ";
                    lcSqlStatement += ",CACCOUNT.CACCNAME";
                    lcSqlStatement += ",CMACNTHIST.CIDACCTCODE AS CACCTCODE";
                    lcSqlStatement += ",CMACNTHIST.CBROKERREF";
                    lcSqlStatement += ",CMACNTHIST.DREGDATE";
                    lcSqlStatement += ",CMACNTHIST.DCANCEL";
                    lcSqlStatement += ",CMACNTHIST.DREINST";
                    lcSqlStatement += ",CMACNTHIST.DDEATH";
                    lcSqlStatement += ",CMACNTHIST.DCLOSEDATE";
                    lcSqlStatement += ",CMACNTHIST.DAPPROVED";
                    lcSqlStatement += ",CMACNTHIST.DACCOUNTSTARTDATE";

                    lcSqlStatement += ",CMACNTHIST.MADDR ";
                    lcSqlStatement += ",CMACNTHIST.CMADDR1";
                    lcSqlStatement += ",CMACNTHIST.CMADDR2";
    
                    lcSqlStatement += ",CMACNTHIST.DACT_PROSP ";
                    lcSqlStatement += ",CMACNTHIST.LCLOSED ";
                    lcSqlStatement += ",CMACNTHIST.LPOANODIS ";
                    lcSqlStatement += ",CMACNTHIST.LPOBATCH ";
                    lcSqlStatement += ",CMACNTHIST.CSAC ";
                    lcSqlStatement += ",CMACNTHIST.CACC_TYPE ";
                    lcSqlStatement += ",CMACNTHIST.CACC_STATUS ";
                    lcSqlStatement += ",CMACNTHIST.CFAX_NO ";
                    lcSqlStatement += ",CMACNTHIST.LDEMUT ";
                    lcSqlStatement += ",CMACNTHIST.DBIRTH ";
                    lcSqlStatement += ",CMACNTHIST.CSTATUS ";
                    lcSqlStatement += ",CMACNTHIST.CTRACTNO";
                    lcSqlStatement += ",CMACNTHIST.LCMFN";
                    lcSqlStatement += ",CMACNTHIST.CMFNACNO";
                    lcSqlStatement += ",CMACNTHIST.CASSETCODE";
                    lcSqlStatement += ",CMACNTHIST.CPTRENDIND";
                    lcSqlStatement += ",CMACNTHIST.CACC_MAP_TYPE";
                    lcSqlStatement += ",CMACNTHIST.CBENN_ACC_TYPE";
                    lcSqlStatement += ",CMACNTHIST.CHOLDING_ID";
                    lcSqlStatement += ",CMACNTHIST.NUNIQREC ";
                    lcSqlStatement += ",CMACNTHIST.CUNITTRUST";
                    lcSqlStatement += ",CMACNTHIST.NFIRM_ID";
                    lcSqlStatement += ",CMACNTHIST.NMCNO ";
                    lcSqlStatement += ",CMACNTHIST.NLASTUPD_USERID";                    
                    lcSqlStatement += ",CMACNTHIST.DMODIFIED";
                    lcSqlStatement += ",CMACNTHIST.DLASTTRXDT ";
                    lcSqlStatement += ",CACCOUNT.DREGDATE AS REGDATE";
                    lcSqlStatement += ",CACCOUNT.DCANCEL AS OLDCANCELDT";
                    lcSqlStatement += ",CACCOUNT.DREINST AS OLDREINSTDT";
                    lcSqlStatement += ",CACCOUNT.DDEATH AS OLDDEATHDT";
                    lcSqlStatement += ",CACCOUNT.DCLOSEDATE AS OLDCLOSEDDT";
                    lcSqlStatement += ",CACCOUNT.DAPPROVED AS OLDAPPROVEDDT";
                    lcSqlStatement += ",CACCOUNT.DACCBUSTMP AS OLDDACCBUSTMP";
                    lcSqlStatement += ",CACCOUNT.MADDR AS OLDADDRESS";
                    lcSqlStatement += ",CACCOUNT.CMADDR1 AS OLDADDR1";
                    lcSqlStatement += ",CACCOUNT.CMADDR2 AS OLDADDR2";
                    lcSqlStatement += ",CACCOUNT.DACT_PROSP as OLDDACT_PROSP ";
                    lcSqlStatement += ",CACCOUNT.LCLOSED as OLDLCLOSED ";
                    lcSqlStatement += ",CACCOUNT.LPOANODIS as OLDLPOANODIS ";
                    lcSqlStatement += ",CACCOUNT.LPOBATCH as OLDLPOBATCH ";
                    lcSqlStatement += ",CACCOUNT.CSAC as OLDCSAC ";
                    lcSqlStatement += ",CACCOUNT.CACC_TYPE as OLDCACC_TYPE ";
                    lcSqlStatement += ",CACCOUNT.CACC_STATUS as OLDCACC_STATUS ";
                    lcSqlStatement += ",CACCOUNT.CFAX as OLDCFAX_NO ";
                    lcSqlStatement += ",CACCOUNT.LDEMUT as OLDLDEMUT ";
                    lcSqlStatement += ",CACCOUNT.DBIRTH as OLDDBIRTH ";
                    lcSqlStatement += ",CACCOUNT.CSTATUS as OLDCSTATUS ";
                    lcSqlStatement += ",CACCOUNT.CTRACT_NO as OLDCTRACT_NO";
                    lcSqlStatement += ",CACCOUNT.LMF as OLDLCMFN";
                    lcSqlStatement += ",CACCOUNT.CMFN_ACC_NO as OLDCMFNACNO";
                    lcSqlStatement += ",CACCOUNT.CASSET as OLDCASSETCODE";
                    lcSqlStatement += ",CACCOUNT.CPTRENDIND as OLDCPTRENDIND";
                    lcSqlStatement += ",CACCOUNT.CACC_MAP_TYPE as OLDCACC_MAP_TYPE";
                    lcSqlStatement += ",CACCOUNT.CBENN_ACC_TYPE as OLDCBENN_ACC_TYPE";
                    lcSqlStatement += ",CACCOUNT.CHOLD_ID as OLDCHOLDING_ID";
                    lcSqlStatement += ",CACCOUNT.NUNIQREC as OLDNUNIQREC";
                    lcSqlStatement += ",CACCOUNT.CUNITTRUST AS OLDCUNITTRUST";
                    lcSqlStatement += ",CACCOUNT.NFIRM_ID  as OLDNFIRM_ID";
                    lcSqlStatement += ",CACCOUNT.NMCNO as OLDNMCNO";
                    lcSqlStatement += ",CACCOUNT.NLASTUPD_USERID as OLDNLASTUPDUSERID";
                    lcSqlStatement += ",CACCOUNT.DACCBUSTMP as OLDDACCBUSTMP";
                    lcSqlStatement += ",CACCOUNT.DLASTTRXDT  as OLDDLASTTRXDT";
                    // :firm limits CACCOUNT in the join condition, and the WHERE clause equates
                    // the two firm ids, so history rows are limited to the same firm. Rows are
                    // matched on NACCNTID.
                    lcSqlStatement += " FROM CMACNTHIST INNER JOIN CACCOUNT ON(CACCOUNT.NFIRM_ID =:firm)";
                    lcSqlStatement += " AND (CMACNTHIST.NACCNTID =CACCOUNT.NACCNTID) ";
                    lcSqlStatement += " WHERE (CMACNTHIST.NFIRM_ID = CACCOUNT.NFIRM_ID)";
                    // The account condition has no leading space; it follows the closing
                    // parenthesis of the WHERE clause.
                    lcSqlStatement += lcaccountcondition ;
                    // Either filter adds nothing when it is empty.
                    lcSqlStatement += strsubbranch + "" + strfamily + "";
                    // Same inclusive, whole-day date range as the lock-table query, written as
                    // invariant-culture 'dd/MMM/yyyy' text.
                    lcSqlStatement += " AND (TRUNC(CMACNTHIST.DMODIFIED) BETWEEN '" + tdAuditstartdate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "' AND '" + tdAuditenddate.ToString("dd/MMM/yyyy", System.Globalization.CultureInfo.InvariantCulture) + "') ";
                    // The newest unique record numbers come first.
                    lcSqlStatement += " ORDER BY CMACNTHIST.NUNIQREC DESC,CMACNTHIST.DMODIFIED DESC";
                    loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                    loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                    loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("firm", loLdcommon.gcFirmnumber));
                    // Filter parameters use the distinct prefixes br, fam, brcode and acc, so name
                    // binding finds each one whatever the order in which they were added.
                    foreach (OracleParameter loFilterParam in loFilterParams)
                        loLdcommon.moDataadapter.SelectCommand.Parameters.Add(loFilterParam);
                    if (laAccounts != null)
                    {
                        for (int lnParam = 0; lnParam < laAccounts.Length; lnParam++)
                            loLdcommon.moDataadapter.SelectCommand.Parameters.Add("acc" + lnParam, laAccounts[lnParam]);
                    }
                    loLdcommon.moDataadapter.Fill(loDatatable);
                    // The table is named "Table" before it is added, so it can be found under that
                    // name in the returned DataSet.
                    loDatatable.TableName = "Table";
                    loDataSet.Tables.Add(loDatatable);
                    lcSqlStatement = null;


                    // Reports the row count, e.g. "Query Status 42", and closes the connection
                    // before returning.
                    loLdcommon.gcErrormessage = "Query Status " + loDatatable.Rows.Count.ToString();
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();

                    return loDataSet;
                }
            }
            catch (Exception loError)
            {
                // Same trace parsing as in the lock-table method: the text after the first "line"
                // and a space is kept, including the rest of the trace.
                string lcLinenumber = string.Empty;
                if (System.Text.RegularExpressions.Regex.IsMatch(loError.StackTrace, "line"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(loError.StackTrace, "line").Index > 0)
                        lcLinenumber = loError.StackTrace.Substring(loError.StackTrace.IndexOf("line", 0) + 5);
                }

                loLdcommon.gcErrormessage = "Error: " + loError.Message + Environment.NewLine +
                    "Method Name: " + MethodBase.GetCurrentMethod().Name + "Error_Line: " + lcLinenumber;


                // Logs the method name, trace, message and firm, together with any SQL text built
                // before the failure.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name,
                                                loError.StackTrace,
                                                loLdcommon.gcErrormessage,
                                                loLdcommon.gcFirmnumber, "", lcSqlStatement);



                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                return null;
            }
            finally
            {
                // Runs on every path, including the early returns: the adapter is disposed if one
                // was created, the connection is disposed, and both fields are cleared.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
