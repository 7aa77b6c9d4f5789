/*
 * Runs a date-range audit query against Oracle and returns the rows as a one-table DataSet, or
 * null on failure with the reason left in gcErrormessage. One anonymous PL/SQL block opens three
 * ref cursors, and the adapter fills a single DataTable from it. The branch and account-name
 * filters are plain SQL text appended to the third cursor's query, and every literal passes
 * through EscapeLiteral. The finally block disposes the shared connection and adapter on the
 * ldclasslibrary object and nulls them, so each call needs a fresh, open gcConn.
 */
using System;
using System.Data;
using System.Reflection;
using Ldcommon;
using BLL;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;

namespace Auditreports
{
    public partial class Audit : BllDisposable
    {
        public DataSet getAuditOffOrderentry(ldclasslibrary loLdcommon, DateTime tdAuditstartdate, DateTime tdAuditenddate, string tcAccountcode, Int32 tnIgnoreacctopname)
        {
            string lcSqlstatement = string.Empty;

            DataSet loDataSet_All = new DataSet();



            try
            {
                // The caller must open the connection first. Even on this early return, the
                // finally block still disposes it and sets it to null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Database connection is not open.";
                    return null;
                }

                //20240220 - This process can only line up on 64 bit.
                if (Environment.Is64BitOperatingSystem)
                {
                    // The run is refused only when a 32-bit process runs on a 64-bit OS. On a
                    // 32-bit OS this check is skipped entirely.
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "This process can only run as a 64 bit process.";

                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }





                string lcSubbranchpnho = "";
                string lcSubbranchhocondition = "";

                // Only a branch id that starts with "-" and is not "-1" adds branch filters. A
                // null id, "-1" or any other id leaves both filter strings empty, so there is no
                // branch restriction.
                if (loLdcommon.gcBranchid != null && loLdcommon.gcBranchid.Substring(0, 1) == "-")
                {
                    if (loLdcommon.gcBranchid != "-1")
                    {
                        if (loLdcommon.gnSubho == 1)
                        {
                            int ix = 1;

                            lcSubbranchpnho += " and a.Pn_ho in (''";
                            ix = 0;
                            for (ix = 0; ix <= loLdcommon.gaSubbranchho.Length -1; ix++)
                            {
                                lcSubbranchpnho += ",'" + EscapeLiteral(loLdcommon.gaSubbranchho[ix]) + "'";

                                // A blank next entry marks the end of the usable values. The first
                                // entry is appended without any blank check.
                                if (ix + 1 <= (loLdcommon.gaSubbranchho.Length) - 1)
                                {
                                    if (loLdcommon.gaSubbranchho[ix + 1].Trim() != string.Empty)
                                    {
                                        lcSubbranchpnho += "";
                                    }
                                    else
                                    {
                                        lcSubbranchpnho += ")";
                                        break;
                                    }
                                }

                            }
                            // ix equals Length only when the loop finished without a break,
                            // including a zero-length array (ix = 0). The break path has already
                            // added the ")".
                            if (ix == loLdcommon.gaSubbranchho.Length) lcSubbranchpnho += ")";





                            // Any one of these filter flags adds a second Pn_ho IN list built from
                            // gaSubbranchcode. It is ANDed with the first, so a row must match
                            // both lists.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                            {
                                ix = 0;

                                lcSubbranchhocondition += " and a.Pn_ho in (''";
                                ix = 0;
                                for (ix = 0; ix <= loLdcommon.gaSubbranchcode.Length -1; ix++)
                                {
                                    // Every branch of this chain appends the same literal, so
                                    // which flag is set does not change the output.
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcSubbranchhocondition += ",'" + EscapeLiteral(loLdcommon.gaSubbranchcode[ix]) + "'";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcSubbranchhocondition += ",'" + EscapeLiteral(loLdcommon.gaSubbranchcode[ix]) + "'";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcSubbranchhocondition += ",'" + EscapeLiteral(loLdcommon.gaSubbranchcode[ix]) + "'";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcSubbranchhocondition += ",'" + EscapeLiteral(loLdcommon.gaSubbranchcode[ix]) + "'";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcSubbranchhocondition += ",'" + EscapeLiteral(loLdcommon.gaSubbranchcode[ix]) + "'";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcSubbranchhocondition += ",'" + EscapeLiteral(loLdcommon.gaSubbranchcode[ix]) + "'";
                                    }
                                    else
                                    {
                                        lcSubbranchhocondition += ",'" + EscapeLiteral(loLdcommon.gaSubbranchcode[ix]) + "'";
                                    }




                                    if (ix + 1 <= (loLdcommon.gaSubbranchcode.Length) - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[ix + 1].Trim() != string.Empty)
                                        {
                                            lcSubbranchhocondition += "";
                                        }
                                        else
                                        {
                                            lcSubbranchhocondition += ")";
                                            break;
                                        }
                                    }
                                }
                                if (ix == loLdcommon.gaSubbranchcode.Length) lcSubbranchhocondition += ")";


                            }

                        }
                        else
                        {
                            // When gnSubho is not 1, the filter is a single equality on
                            // gcBranchcode.
                            lcSubbranchpnho += " and a.pn_ho = '" + EscapeLiteral(loLdcommon.gcBranchcode) + "'";
                        }

                    }
                }

                DataTable loDataTable_Tran = new DataTable();

                string lcWhereacctopname = string.Empty;

                // The name filter applies only when tnIgnoreacctopname is 0. "*" becomes the SQL
                // wildcard, so "AB*" yields like 'AB%'. A null tcAccountcode throws here and ends
                // in the catch, which returns null.
                if (tnIgnoreacctopname == 0)
                {
                    lcWhereacctopname = " and a.acctopname like '" + tcAccountcode.Replace("*", "%").Replace("'", "''") + "'";
                }


                // The first two cursors are assigned to :1 and :2 at the end of the block. Their
                // queries filter only on the firm number, the first also on the listed HOCODE
                // values.
                lcSqlstatement = " declare ";
                lcSqlstatement += " cur_ArAppMaster connectdata.sgfglib.ref_cursor; ";
                lcSqlstatement += " cur_All_Tran connectdata.sgfglib.ref_cursor; ";
                lcSqlstatement += " begin open cur_ArAppMaster for Select Tran_code, acctopname, Pn_ho,sup_acctopname,hocode,mobile_phone from dba_ar_appmasterview ";
                lcSqlstatement += " where firmnumber = '" + EscapeLiteral(loLdcommon.gcFirmnumber) + "'";
                lcSqlstatement += " AND HOCODE IN ('K1','K2','K3','K4','K5') ;";
                lcSqlstatement += "  open cur_All_Tran for SELECT ";
                lcSqlstatement += "  A.tran_code,A.contract_num,a.postdate,a.tran_date,A.relcode,d.acctopname as relacctopname,  ";
                lcSqlstatement += "  a.debitqty,a.Creditqty,a.dealercode,a.leadercode  from dba_ar_transview  a ";
                lcSqlstatement += " left join appacctxn.bdbdlmaster d on a.relcode = d.acccode ";
                lcSqlstatement += " where firmnumber = '" + EscapeLiteral(loLdcommon.gcFirmnumber) + "'";

                // The third cursor is opened straight into :3. It carries the date range and all
                // the appended filters, and many of its columns are constants.
                lcSqlstatement += " ; open :3 for ";
                lcSqlstatement += "  Select a.acccode,x.acctopname as acctopname, a.Pn_ho, a.post_date as postdate,sup_acctopname,a.stockcode,a.HOCode,a.productname,a.productQty,a.tran_qty,c.acctopname as accacctopname,d.acctopname as othacctopname,1 as line_qty, Save_Price,Mand_price, 0 as adv_amt,0 as Improve_price_req,0 as imp_price,'' as rd_reason,0 as rc_defect_status,'' as rc_cust_req,'' as rc_remark,0 as rc_complete,0 as swap_cust,0 as swap_bank_system,0 as swapdone,'0' as RD_REVERSE,'N' as fin_updated,'N' as bf_updated,'Y' as pf_updated, '' as insurancestatus,0 as recvpf,0 as recvadv,'00' as reason,'' as swapcancelculprit,'' as swapcancelreason,'' as swap_appno,null as release_credit_dt,'N' as submitted_for_review,null as spec_release_date,'' as SAlesmanRelCode,'' as apon,1 as MathFlag,x.MOBILE_PHONE ";
                lcSqlstatement += "  from SGRDATA.BDHP_SRATS_DC a  ";
                lcSqlstatement += " inner join dba_ar_appmasterview x on a.acccode = x.acccode ";
                lcSqlstatement += "  left join appacctxn.bdbdlmaster c on c.acccode = a.ref1 ";
                lcSqlstatement += "  left join appacctxn.bdbdlmaster d on d.acccode = a.account ";
                lcSqlstatement += "  where a.firmnumber = '" + EscapeLiteral(loLdcommon.gcFirmnumber) + "' ";
                lcSqlstatement += " and a.jvpost_flag <> 1 ";
                // Both dates are reduced to day precision, so the time of day in either parameter
                // is ignored.
                lcSqlstatement += " and a.post_date >= to_date('" + tdAuditstartdate.ToString("dd/MM/yyyy") + "','DD/MM/YYYY') ";
                lcSqlstatement += " and a.post_date <= to_date('" + tdAuditenddate.ToString("dd/MM/yyyy") + "','DD/MM/YYYY') ";
                // These fragments use alias a, which here is BDHP_SRATS_DC. They must come after
                // the date conditions and before the order by, or the SQL would not parse.
                lcSqlstatement = lcSqlstatement + " " + lcWhereacctopname + lcSubbranchpnho + lcSubbranchhocondition;
                lcSqlstatement += " order by a.acccode;";
                lcSqlstatement += "  :1 := cur_ArAppMaster; :2:= cur_All_Tran ; ";
                lcSqlstatement += " end; ";


                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstatement, loLdcommon.gcConn);
                // This adds one RefCursor output parameter for each of the three placeholders. The
                // "cursorN" names do not appear in the SQL text.
                for (int lnCursor = 1; lnCursor <= 3; lnCursor++)
                    loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("cursor" + lnCursor, OracleDbType.RefCursor, ParameterDirection.Output));
                // Only the one DataTable passed in is filled. Its row count is reported below.
                loLdcommon.moDataadapter.Fill(loDataTable_Tran);

                loDataTable_Tran.TableName = "table";

                loDataSet_All.Tables.Add(loDataTable_Tran);

                // On success gcErrormessage carries the row count, not an error.
                loLdcommon.gcErrormessage = "Rows : " + loDataTable_Tran.Rows.Count.ToString();


                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                lcSqlstatement = null;

                return loDataSet_All;

            }
            catch (Exception ex)
            {
                string strLineNumber = string.Empty;
                {
                    if (Regex.IsMatch(ex.StackTrace, @":line \d+$"))
                    {

                        if (Regex.Match(ex.StackTrace, @":line \d+$").Index > 0)
                        {
                            strLineNumber = Regex.Match(ex.StackTrace, @":line \d+$").Value.Substring(6);
                        }
                    }
                }
                loLdcommon.gcErrormessage = "Error : " + ex.Message + System.Environment.NewLine + "At : "
                                            + MethodBase.GetCurrentMethod().Name + " Line : " + strLineNumber;  


                // lcSqlstatement holds whatever SQL text was built before the failure, so it may
                // be partial or empty.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "GEN", lcSqlstatement);

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // This runs after every return path, including the early null returns. The adapter
                // and connection are disposed and cleared on the shared object, so callers must
                // not reuse gcConn afterwards.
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
        /// Single quotes are doubled so a value stays inside its SQL literal, so a'b becomes a''b.
        /// A null value becomes an empty string.
        /// </summary>
        private static string EscapeLiteral(string tcValue)
        {
            return tcValue == null ? string.Empty : tcValue.Replace("'", "''");
        }
    }

}
