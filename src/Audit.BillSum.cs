/*
 * Builds and runs one Oracle query that reads audit bill summary rows from the INDLAUDITVW view
 * for a single firm and an exact audit period, and returns them as a DataTable. Branch, sub-branch
 * filter and account code conditions are built as SQL fragments from settings on the shared
 * loLdcommon object and the arguments. When the LDBO restriction applies, a second copy of the
 * SELECT against the LDBO schema is joined with UNION ALL and the result is sorted in memory;
 * otherwise the database sorts it. Every path disposes the adapter and connection held by
 * loLdcommon, so each call uses up the connection it is given.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Oracle.ManagedDataAccess.Client;

namespace Auditreports
{
    public partial class Audit : BLL.BllDisposable
    {
        /// <summary>
        /// Returns the fetched rows, or null when the connection is not open, the process is 32-bit
        /// on a 64-bit OS, or any exception occurs. In each case the outcome is reported in
        /// loLdcommon.gcErrormessage, including the row count on success.
        /// </summary>
        public DataTable getAuditBillSum(Ldcommon.ldclasslibrary loLdcommon, DateTime tdAuditstartdate, DateTime tdAuditenddate, int tnAcctorOperator, string tcAccountcode, int tnIgnoreacctopname)
        {
            // Declared outside the try so the catch block can pass the partly or fully built query
            // text to the error log.
            string lcquery = string.Empty;
            try
            {
                DataTable dt = new DataTable();
                // The method does not open the connection itself. A closed connection is still
                // disposed by the finally block on this early return.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Database connection is not open.";
                    return null;
                }

                // Only a 32-bit process on a 64-bit OS is rejected. On a 32-bit OS the query goes
                // ahead.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = "A 64-bit process is required.";
                        if (loLdcommon.gcConn.State == ConnectionState.Open) { loLdcommon.gcConn.Close(); }
                        return null;
                    }
                }
                string lcbranchquery = "";
                string lcfilterquery = "";
                string lcacctop = "";
                List<string> laAccountcodes = new List<string>();

                // A branch condition is added only when gcBranchid starts with "-" and is not
                // exactly "-1"; any other value leaves lcbranchquery empty.
                if (loLdcommon.gcBranchid != null)
                {
                    if (loLdcommon.gcBranchid.Substring(0, 1) == "-")
                    {
                        if (loLdcommon.gcBranchid != "-1")
                        {
                            // With gnSubho equal to 1, the condition lists every sub-branch from
                            // gaSubbranchho; otherwise it matches the single gcBranchcode.
                            if (loLdcommon.gnSubho == 1)  // Subho sub-branch is there.
                            {
                                int Index = 1;

                                lcbranchquery = " AND (INDLAUDITVW.\"bo_branchid\" in (";
                                // Appends each quoted entry and looks one entry ahead. A blank
                                // next entry closes the list and ends the loop, so trailing blank
                                // slots are dropped. Example: {"A","B",""} gives in ( 'A'  , 'B'
                                // )).
                                for (Index = 0; Index <= loLdcommon.gaSubbranchho.Length - 1; Index++)
                                {
                                    lcbranchquery = lcbranchquery + " '" + loLdcommon.gaSubbranchho[Index] + "' ";

                                    if ((Index + 1) <= (loLdcommon.gaSubbranchho.Length - 1))
                                    {
                                        if (loLdcommon.gaSubbranchho[Index + 1].Trim() != string.Empty)
                                        {
                                            lcbranchquery = lcbranchquery + " ,";
                                        }
                                        else
                                        {
                                            lcbranchquery = lcbranchquery + " ))";
                                            break;
                                        }
                                    }
                                }
                                // Closes the list when the loop reached the last entry without
                                // meeting a blank one, e.g. for {"A","B"}.
                                if (!lcbranchquery.EndsWith(")")) lcbranchquery = lcbranchquery + " ))";

                                //Filter
                                if ((loLdcommon.gnFamilyfilter == 1) || (loLdcommon.gnSubFamilyfilter == 1) || (loLdcommon.gnDealerfilter == 1) || (loLdcommon.gnTeamleaderfilter == 1) || (loLdcommon.gnIntroducerfilter == 1) || (loLdcommon.gnRelationshipfilter == 1))
                                {
                                    Index = 0;
                                    lcfilterquery = lcfilterquery + " AND (INDLAUDITVW.\"bo_branchid\" in (";
                                    // Each filter flag appends the same text from gaSubbranchcode,
                                    // so any one flag set to 1 yields the same IN list. It is
                                    // joined to the branch condition with AND, so a row must match
                                    // both lists. The look-ahead and closing rules match the
                                    // branch loop above.
                                    for (Index = 0; Index <= loLdcommon.gaSubbranchcode.Length - 1; Index++)
                                    {
                                        if (loLdcommon.gnFamilyfilter == 1)
                                            lcfilterquery = lcfilterquery + " '" + loLdcommon.gaSubbranchcode[Index] + "' ";
                                        else if (loLdcommon.gnSubFamilyfilter == 1)  //LccSubFilter
                                            lcfilterquery = lcfilterquery + " '" + loLdcommon.gaSubbranchcode[Index] + "' ";
                                        else if (loLdcommon.gnDealerfilter == 1)  //Dealerwise Filter.
                                            lcfilterquery = lcfilterquery + " '" + loLdcommon.gaSubbranchcode[Index] + "' ";
                                        else if (loLdcommon.gnTeamleaderfilter == 1)  //Teamleaderwise filter
                                            lcfilterquery = lcfilterquery + " '" + loLdcommon.gaSubbranchcode[Index] + "' ";
                                        else if (loLdcommon.gnIntroducerfilter == 1)  //Introducerwise filter
                                            lcfilterquery = lcfilterquery + " '" + loLdcommon.gaSubbranchcode[Index] + "' ";
                                        else  //Relationship wise fliter
                                            lcfilterquery = lcfilterquery + " '" + loLdcommon.gaSubbranchcode[Index] + "' ";

                                        if ((Index + 1) <= (loLdcommon.gaSubbranchcode.Length - 1))
                                        {
                                            if (loLdcommon.gaSubbranchcode[Index + 1].Trim() != string.Empty)
                                            {
                                                lcfilterquery = lcfilterquery + " ,";
                                            }
                                            else
                                            {
                                                lcfilterquery = lcfilterquery + " ))";
                                                break;
                                            }
                                        }
                                    }
                                    // Closes the filter list when the loop ran to the last entry
                                    // without a blank one.
                                    if (!lcfilterquery.EndsWith(")")) lcfilterquery = lcfilterquery + " ))";
                                }
                            }
                            else
                            {
                                lcbranchquery = " AND (INDLAUDITVW.\"bo_branchid\" in ( '" + loLdcommon.gcBranchcode + "' ))";
                            }
                        }
                    }
                }

                // The LDBO union is applied when no account code is given, or when a comma appears
                // after the first character, i.e. several codes. A single code switches it off. A
                // string starting with a comma gives IndexOf 0 and also switches it off.
                if (string.IsNullOrWhiteSpace(tcAccountcode))
                {
                    mbApplyLdborestriction = true;
                }
                else if (tcAccountcode.IndexOf(",") > 0)
                {
                    mbApplyLdborestriction = true;
                }
                else
                {
                    mbApplyLdborestriction = false;
                }

                // Only when tnIgnoreacctopname is 0 are the codes split and turned into named
                // placeholders, one per code. Example: codes {"A01","B02"} give
                // (:acctcode0,:acctcode1). With any other value laAccountcodes stays empty, so no
                // parameters are bound later.
                if (tnIgnoreacctopname == 0)
                {
                    laAccountcodes = SplitAccountcodes(tcAccountcode ?? string.Empty);
                    string lcAccountparams = string.Join(",", laAccountcodes.Select((lcCode, lnIndex) => ":acctcode" + lnIndex.ToString()));
                    // tnAcctorOperator 1 keeps only the listed accounts; any other value excludes
                    // them.
                    if (tnAcctorOperator == 1)
                        lcacctop = " AND \"Acct_Code\" in " + "(" + lcAccountparams + ")";
                    else
                        lcacctop = " AND \"Acct_Code\" not in " + "(" + lcAccountparams + ")";
                }

                // This column list must match the LDBO SELECT below position by position, because
                // UNION ALL pairs columns by order. Change both lists together.
                lcquery = lcquery + "SELECT \"aud_refno_al_sr\", \"aud_compcode_ac\", ";
                lcquery = lcquery + "\"aud_currentaccountsubtype_vc\", \"aud_fromdate_dt\", ";
                lcquery = lcquery + "\"aud_todate_dt\", \"aud_computername_dt\", ";
                lcquery = lcquery + "\"aud_computername_vc\", \"bo_inds\", ";
                lcquery = lcquery + "\"bo_branchid\", \"bo_activeaccount_bl\", ";
                lcquery = lcquery + "\"bo_fname_vc\", \"bo_auname_vc\", ";
                lcquery = lcquery + "\"bo_cudsclientcode_ac\", \"bj_transno_num\", ";
                lcquery = lcquery + "\"bj_balanceqty_num\", \"bj_summarytrans_bl\", ";
                lcquery = lcquery + "\"bk_transno_num\", \"bk_balanceqty_num\", ";
                lcquery = lcquery + "\"bk_summarytrans_bl\", \"bl_transno_num\", ";
                lcquery = lcquery + "\"bl_bos_num\", \"bl_summarytrans_bl\", ";
                lcquery = lcquery + "\"bm_srno_num\", \"bm_debitqty_num\", ";
                lcquery = lcquery + "\"bm_reversaldebit_num\", \"bm_dpdebitrevqty_num\", ";
                lcquery = lcquery + "\"bm_dpcredit_num\", \"bm_coopdebit_num\", ";
                lcquery = lcquery + "\"bm_coopcredit_num\", \"bm_surrenderpayin_num\", ";
                lcquery = lcquery + "\"bm_surrenderpayout_num\", \"bm_summarytrans_bl\", ";
                lcquery = lcquery + "\"bm_salecustomer_num\", \"bm_salecustomerrev_num\", ";
                lcquery = lcquery + "\"bm_saleadjustment_num\", \"bm_safekeepingpledgedebit_num\", ";
                lcquery = lcquery + "\"bm_safekeepingpledgedebitrev_num\", \"bm_dprevcredit_num\", ";
                lcquery = lcquery + "\"bm_reversalcredit_num\", \"bm_purchasesales_caclient_num\", ";
                lcquery = lcquery + "\"bm_safekeepingpledgecredit_num\", \"bm_purchasesales_bl\", ";
                lcquery = lcquery + "\"bm_purchasesalesrevoke_bl\", \"bm_purchasecustomer_num\", ";
                lcquery = lcquery + "\"bm_purchasecustomerrev_num\", ";
                lcquery = lcquery + "\"bm_purchaseadjustment_num\", ";
                lcquery = lcquery + "\"bm_debit_num\", ";
                lcquery = lcquery + "\"bm_credit_num\", ";
                lcquery = lcquery + "\"bm_bonusshare_num\", ";
                lcquery = lcquery + "\"bm_rightshare_num\", ";
                lcquery = lcquery + "\"bm_debiteffect_num\", ";
                lcquery = lcquery + "\"bm_creditseffect_num\", ";
                lcquery = lcquery + "\"bm_balance_num\", ";
                lcquery = lcquery + "\"bm_bosbalance_num\", ";
                lcquery = lcquery + "\"bm_summarytrans_bl\", ";
                lcquery = lcquery + "\"enddate\", ";
                lcquery = lcquery + "\"summarytransaction\", ";
                lcquery = lcquery + "\"LastRefreshedOn\", ";
                lcquery = lcquery + "\"FinancialYear\"  ";
                // WHERE 1 = 1 lets every optional fragment start with AND. Unused fragments are
                // empty strings and add nothing.
                lcquery = lcquery + "FROM INDLAUDITVW WHERE 1 = 1 " + lcacctop + lcbranchquery + lcfilterquery;
                lcquery = lcquery + " AND INDLAUDITVW.\"aud_compcode_ac\" IS NOT NULL ";
                // Rows are limited to the firm number in gcFirmnumber. The dates are compared as
                // yyyy-MM-dd literals, so only rows whose from and to dates equal the requested
                // period exactly are returned.
                lcquery = lcquery + " and (\"aud_currentaccountsubtype_vc\") in ('" + loLdcommon.gcFirmnumber + "') ";
                lcquery = lcquery + " and \"aud_fromdate_dt\" ='" + tdAuditstartdate.ToString("yyyy-MM-dd") + "'";
                lcquery = lcquery + " AND \"aud_todate_dt\" ='" + tdAuditenddate.ToString("yyyy-MM-dd") + "'";

                // Adds the same query against LDBO.INDLAUDITVW, reusing the same account, branch
                // and filter fragments. No ORDER BY is added in this case; the combined rows are
                // sorted after the fill.
                if (loLdcommon.glRestrictAuditlogofLDBO && mbApplyLdborestriction)
                {
                    lcquery = lcquery + " UNION ALL ";
                    lcquery = lcquery + " ";
                    lcquery = lcquery + "SELECT \"aud_refno_al_sr\", \"aud_compcode_ac\", ";
                    lcquery = lcquery + "\"aud_currentaccountsubtype_vc\", \"aud_fromdate_dt\", ";
                    lcquery = lcquery + "\"aud_todate_dt\", \"aud_computername_dt\", ";
                    lcquery = lcquery + "\"aud_computername_vc\", \"bo_inds\", ";
                    lcquery = lcquery + "\"bo_branchid\", \"bo_activeaccount_bl\", ";
                    lcquery = lcquery + "\"bo_fname_vc\", \"bo_auname_vc\", ";
                    lcquery = lcquery + "\"bo_cudsclientcode_ac\", \"bj_transno_num\", ";
                    lcquery = lcquery + "\"bj_balanceqty_num\", \"bj_summarytrans_bl\", ";
                    lcquery = lcquery + "\"bk_transno_num\", \"bk_balanceqty_num\", ";
                    lcquery = lcquery + "\"bk_summarytrans_bl\", \"bl_transno_num\", ";
                    lcquery = lcquery + "\"bl_bos_num\", \"bl_summarytrans_bl\", ";
                    lcquery = lcquery + "\"bm_srno_num\", \"bm_debitqty_num\", ";
                    lcquery = lcquery + "\"bm_reversaldebit_num\", \"bm_dpdebitrevqty_num\", ";
                    lcquery = lcquery + "\"bm_dpcredit_num\", \"bm_coopdebit_num\", ";
                    lcquery = lcquery + "\"bm_coopcredit_num\", \"bm_surrenderpayin_num\", ";
                    lcquery = lcquery + "\"bm_surrenderpayout_num\", \"bm_summarytrans_bl\", ";
                    lcquery = lcquery + "\"bm_salecustomer_num\", \"bm_salecustomerrev_num\", ";
                    lcquery = lcquery + "\"bm_saleadjustment_num\", \"bm_safekeepingpledgedebit_num\", ";
                    lcquery = lcquery + "\"bm_safekeepingpledgedebitrev_num\", \"bm_dprevcredit_num\", ";
                    lcquery = lcquery + "\"bm_reversalcredit_num\", \"bm_purchasesales_caclient_num\", ";
                    lcquery = lcquery + "\"bm_safekeepingpledgecredit_num\", \"bm_purchasesales_bl\", ";
                    lcquery = lcquery + "\"bm_purchasesalesrevoke_bl\", \"bm_purchasecustomer_num\", ";
                    lcquery = lcquery + "\"bm_purchasecustomerrev_num\", ";
                    lcquery = lcquery + "\"bm_purchaseadjustment_num\", \"bm_debit_num\", ";
                    lcquery = lcquery + "\"bm_credit_num\", \"bm_bonusshare_num\", ";
                    lcquery = lcquery + "\"bm_rightshare_num\", \"bm_debiteffect_num\", ";
                    lcquery = lcquery + "\"bm_creditseffect_num\", \"bm_balance_num\", ";
                    lcquery = lcquery + "\"bm_bosbalance_num\", ";
                    lcquery = lcquery + "\"bm_summarytrans_bl\", ";
                    lcquery = lcquery + "\"enddate\", ";
                    lcquery = lcquery + "\"summarytransaction\", ";
                    lcquery = lcquery + "\"LastRefreshedOn\", ";
                    lcquery = lcquery + "\"FinancialYear\" ";
                    lcquery = lcquery + "FROM LDBO.INDLAUDITVW WHERE 1 = 1 " + lcacctop + lcbranchquery + lcfilterquery;
                    lcquery = lcquery + " AND LDBO.INDLAUDITVW.\"aud_compcode_ac\" IS NOT NULL ";
                    lcquery = lcquery + " and (\"aud_currentaccountsubtype_vc\") in ('" + loLdcommon.gcFirmnumber + "') ";
                    lcquery = lcquery + " and \"aud_fromdate_dt\" ='" + tdAuditstartdate.ToString("yyyy-MM-dd") + "'";
                    lcquery = lcquery + " AND \"aud_todate_dt\" ='" + tdAuditenddate.ToString("yyyy-MM-dd") + "'";
                    lcquery = lcquery + " ";
                }
                else
                {
                    // The ORDER BY is added only to the single-view query.
                    lcquery = lcquery + " ORDER BY \"aud_refno_al_sr\", ";
                    lcquery = lcquery + "\"bo_branchid\", ";
                    lcquery = lcquery + "\"bo_cudsclientcode_ac\" ";
                }

                // The adapter is kept on loLdcommon and disposed in the finally block. BindByName
                // is needed because in the UNION form each :acctcodeN placeholder appears twice.
                // Binding by position would require one parameter for each occurrence.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcquery, loLdcommon.gcConn);
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                for (int lnCode = 0; lnCode < laAccountcodes.Count; lnCode++)
                {
                    // Parameter names use the same indexes as the placeholders built from
                    // laAccountcodes, so acctcode0 binds to the first split code.
                    loLdcommon.moDataadapter.SelectCommand.Parameters.Add("acctcode" + lnCode.ToString(), laAccountcodes[lnCode]);
                }
                // The connection was already open, so Fill runs on it as it is.
                loLdcommon.moDataadapter.Fill(dt);

                if (loLdcommon.glRestrictAuditlogofLDBO && mbApplyLdborestriction)
                {
                    // The in-memory sort uses only aud_refno_al_sr, while the single-view SQL also
                    // orders by branch and client code. ToTable returns a new table in the sorted
                    // order.
                    dt.DefaultView.Sort = "aud_refno_al_sr";
                    dt = dt.DefaultView.ToTable();
                }

                // Closing here is followed by disposal in the finally block, so the caller cannot
                // reuse this connection.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                lcquery = null;

                // gcErrormessage also carries the success status, as the number of rows fetched.
                loLdcommon.gcErrormessage = "Record Fetched : " + dt.Rows.Count.ToString();
                return dt;
            }
            catch (Exception ex)
            {
                string lcLinenumber = string.Empty;

                // Takes the text after the first ":line " in the stack trace; the offset of 6
                // skips that marker and its space. It runs to the end of the trace, so lines from
                // deeper frames can follow. Without line information in the trace, lcLinenumber
                // stays empty.
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, @":line (\d| )+"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, @":line (\d| )+").Index > 0)
                    {
                        lcLinenumber = ex.StackTrace.Substring((ex.StackTrace.IndexOf(@":line", 0) + 6));
                    }
                }

                loLdcommon.gcErrormessage = "Error : " + ex.Message + Environment.NewLine + "Error in Function : " + System.Reflection.MethodBase.GetCurrentMethod().Name + " " + "Line No." + lcLinenumber;

                // The log receives the method name, stack trace, composed message, firm number and
                // the query text as built when the error occurred.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "Audit", lcquery);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // Runs after every return, including the early ones. It disposes and clears both
                // the adapter and the connection on the shared object, so a new gcConn must be set
                // on loLdcommon before the next database call.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
