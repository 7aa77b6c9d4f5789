/*
 * Runs one Oracle query that lists receipts carrying voucher details within a date range and
 * returns them as a one-table DataSet. getAuditAccEdit first checks the connection and process
 * bitness. It then builds optional branch, sub-branch and account-name filters as SQL text and
 * appends them to a fixed select over the receipt rows. The table is filled through the adapter
 * stored on the shared ldclasslibrary object. Outcome text goes back through gcErrormessage, and
 * the connection and adapter on that object are disposed and nulled when every call ends, so each
 * call needs a newly opened connection.
 */
using System;
using System.Linq;
using System.Data;
using System.Reflection;

namespace Auditreports
{
    public partial class Audit : BLL.BllDisposable
    {
        /// <summary>
        /// tnIgnoreacctopname of 0 turns on the account-name filter, and tnAcctorOperator then
        /// picks LIKE (1) or NOT LIKE (anything else). Returns null on any early exit or exception,
        /// with the reason left in gcErrormessage.
        /// </summary>
        public System.Data.DataSet getAuditAccEdit(Ldcommon.ldclasslibrary loLdcommon, DateTime tdAuditstartdate, DateTime tdAuditenddate, Int32 tnAcctorOperator, string tcAccountcode, int tnIgnoreacctopname)
        {
            // Declared outside the try so the catch block can pass the query text built so far to
            // the error log.
            string cStrsql = string.Empty;
            System.Data.DataSet oDataset = new System.Data.DataSet();
            try
            {

                // Even this early return still runs the finally block, which disposes the
                // connection and sets gcConn to null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "In the Edit Receipt and Voucher for Editing,the database connection is not open.";
                    return null;
                }

                // A 32-bit process on a 64-bit OS is refused before any SQL is built.
                if (Environment.Is64BitOperatingSystem & !Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = "This Software requires 64-bit runtime library installed.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

                string cSubsql = "";
                string cSubbranchcodesql = "";
                // Branch filters apply only when the branch id starts with "G" and is not exactly
                // "GH"; any other id queries every branch of the firm.
                if (loLdcommon.gcBranchid != null)
                {
                    if (loLdcommon.gcBranchid.Substring(0, 1) == "G" & loLdcommon.gcBranchid != "GH")
                    {
                        // With gnSubho set to 1, the query is limited to the branch codes listed
                        // in gaSubbranchho; otherwise it is limited to the single gcBranchcode.
                        if (loLdcommon.gnSubho == 1)
                        {
                            int i = 1;
                            cSubsql = " and (";
                            // Joins entries with " or " and closes the bracket at the first blank
                            // entry that follows. For example, {"X","Y",""} stops at i=1 and gives
                            // " and ( (a.branchcode='X') or  (a.branchcode='Y'))".
                            for (i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                            {
                                cSubsql = cSubsql + " (a.branchcode='" + SqlText(loLdcommon.gaSubbranchho[i]) + "')";
                                if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
                                    {
                                        cSubsql = cSubsql + " or ";
                                    }
                                    else
                                    {
                                        cSubsql = cSubsql + ")";
                                        break;
                                    }
                                }
                            }
                            // Reached with i equal to Length only when the loop ran to the end
                            // without a blank entry (e.g. {"X","Y"}), so the bracket has not been
                            // closed yet.
                            if (i == loLdcommon.gaSubbranchho.Length) cSubsql = cSubsql + ")";
                            // The codes in gaSubbranchcode are matched against one column, picked
                            // by the first flag set in this order: family, sub-family, dealer,
                            // current dealer, team leader, introducer. When only the relationship
                            // flag is set, the else branch uses agent_id.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                            {
                                i = 0;
                                cSubbranchcodesql += " and (";
                                for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                {
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        cSubbranchcodesql = cSubbranchcodesql + " (a.rep_ids='" + SqlText(loLdcommon.gaSubbranchcode[i]) + "')";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        cSubbranchcodesql = cSubbranchcodesql + " (a.subrep_ids='" + SqlText(loLdcommon.gaSubbranchcode[i]) + "')";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        cSubbranchcodesql = cSubbranchcodesql + " (branch_id='" + SqlText(loLdcommon.gaSubbranchcode[i]) + "')";
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        cSubbranchcodesql = cSubbranchcodesql + " (a.cur_cus_id='" + SqlText(loLdcommon.gaSubbranchcode[i]) + "')";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        cSubbranchcodesql = cSubbranchcodesql + " (tlead_id='" + SqlText(loLdcommon.gaSubbranchcode[i]) + "')";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        cSubbranchcodesql = cSubbranchcodesql + " (ac_intro_rel.introducer_id='" + SqlText(loLdcommon.gaSubbranchcode[i]) + "')";
                                    }
                                    else
                                    {
                                        cSubbranchcodesql = cSubbranchcodesql + " (agent_id='" + SqlText(loLdcommon.gaSubbranchcode[i]) + "')";
                                    }
                                    // Same joining and closing rule as the branch loop above,
                                    // applied to the gaSubbranchcode entries.
                                    if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                        {
                                            cSubbranchcodesql = cSubbranchcodesql + " or ";
                                        }
                                        else
                                        {
                                            cSubbranchcodesql = cSubbranchcodesql + ")";
                                            break;
                                        }
                                    }
                                }
                                // Closes the bracket when no blank entry ended the loop early.
                                if (i == loLdcommon.gaSubbranchcode.Length) cSubbranchcodesql = cSubbranchcodesql + ")";
                            }
                        }
                        else
                        {
                            cSubsql = " and (a.branchcode='" + SqlText(loLdcommon.gcBranchcode) + "')";
                        }
                    }
                }

                DataTable oDt = new DataTable();

                string cAcctsql = string.Empty;

                // "*" in the account text works as a wildcard, and a trailing "%" is always added,
                // so "AB*C" gives " and acctname like 'AB%C%'".
                if (tnIgnoreacctopname == 0)
                {
                    if (tnAcctorOperator == 1)
                    {
                        cAcctsql = " and acctname like '" + SqlText(tcAccountcode.Replace("*", "%")) + "%'";
                    }
                    else
                    {
                        cAcctsql = " and acctname not like '" + SqlText(tcAccountcode.Replace("*", "%")) + "%'";
                    }
                }

                cStrsql += "select ";
                // Branch and dealer names come from scalar subqueries, so a missing match gives a
                // null column and keeps the row.
                cStrsql += "(select printname from br_branch b where b.firmnumber=a.firmnumber and b.branchcode=a.branchcode)";
                cStrsql += " as branchname, ";
                cStrsql += "(select printname from ac_dealer  where firmnumber=ac_intro_rel.firmnumber and ";
                cStrsql += "intr_id=ac_intro_rel.introducer_id) as introduname, a.acctname as intcusname,";
                cStrsql += "a.acctname as customername,b.mobileno,b.telephoneno,a.parentacctcode as accountcode,";
                cStrsql += "(select printname from ac_dealer  where firmnumber=a.firmnumber and ";
                cStrsql += "intr_id=a.agent_id) as dealername,rctno as receiptno,";
                cStrsql += "orddate as receiptdate,b.orgordno, ";
                cStrsql += "d.appcaddress||' '||d.locality as permanentaddr,e.appcaddress||' '||e.locality as correspondaddr, ";
                // nvl treats each null charge part as 0, so parts 100, null, 5, null, null sum to
                // 105.
                cStrsql += "nvl(b.dralloamt,0)+nvl(b.drintamt,0)+nvl(b.drodintamt,0)+nvl(b.drpenintamt,0)+nvl(b.drwaiveintamt,0) as chargeamount, ";
                // These columns carry fixed values, so every row shows zero for these amounts and
                // 'N' for these flags.
                cStrsql += "0 as bounceamount,0 as prepaidchargeamount,0 as foracamount,'N' as noninterest,";
                cStrsql += "'N' as preclose,'N' as chequeret,receipttype,voucherdate,voucherno,";
                cStrsql += "dimacctcode,issuedfavour,receiptamt,modeofpay,payref,chequedate,instrno,issuedat, ";
                cStrsql += "jvtype,narration,monthlyinc,okfl,'A' as process_type,fundable,loggeduser as entryuser ";
                cStrsql += "from fn_cust_mast a left outer join fn_cust_pers b on ";
                cStrsql += "a.firmnumber=b.firmnumber and a.customerid=b.customerid left outer join ag_pers_addr d on ";
                cStrsql += "a.firmnumber=d.firmnumber and a.customerid=d.customerid and a.cur_cus_id=d.setup_id ";
                cStrsql += "and d.add_type='P' left outer join ag_pers_addr e ";
                cStrsql += "on a.firmnumber=e.firmnumber and a.customerid=e.customerid and a.cur_cus_id=e.setup_id and e.add_type='C' ";
                cStrsql += "left outer join  ";
                // Rows from ac_rct_mast and vhac_rct_mast are merged with union all, so duplicates
                // across the two are kept. Their columns are renamed here, which lets the outer
                // where clause filter on voucherdate, voucherno and dimacctcode.
                cStrsql += "(select firmnumber,customerid,rectype,rctno,orddate,receipttype, ";
                cStrsql += "adddon_date as voucherdate, adddon_no as voucherno,";
                cStrsql += "status as dimacctcode, favour as issuedfavour,postamt as receiptamt, modeofpay,payref, ";
                cStrsql += "chqdate as chequedate,instrno,issuedat, adddon_type as jvtype,narration,monthlyinc,okfl,fundable, ";
                cStrsql += "loggeduser from ac_rct_mast  ";
                cStrsql += "union all ";
                cStrsql += "select firmnumber,customerid,rectype,rctno,orddate,receipttype,";
                cStrsql += "adddon_date as voucherdate, adddon_no as voucherno,";
                cStrsql += "status as dimacctcode, favour as issuedfavour,postamt as receiptamt, modeofpay,payref, ";
                cStrsql += "chqdate as chequedate,instrno,issuedat, ";
                cStrsql += "adddon_type as jvtype,narration,monthlyinc,okfl,fundable,loggeduser";
                cStrsql += " from vhac_rct_mast)  r on ";
                // The introducer relation is matched through a.relationshipid. It feeds
                // introduname and the introducer filter on ac_intro_rel.introducer_id.
                cStrsql += "a.firmnumber=r.firmnumber and a.customerid=r.customerid left outer join ac_intro_rel on ";
                cStrsql += " a.firmnumber=ac_intro_rel.firmnumber and a.customerid=ac_intro_rel.customerid and ";
                cStrsql += " a.relationshipid=ac_intro_rel.recordid  ";
                // The account filter comes first, followed by the branch filter and then the
                // sub-branch code filter. Each fragment is either empty or begins with " and ".
                cStrsql = cStrsql + " where a.firmnumber='" + SqlText(loLdcommon.gcFirmnumber) + "'" + cAcctsql + cSubsql + cSubbranchcodesql;
                cStrsql += " and cancelled<>'Y'";
                cStrsql += " and rectype='R'";
                // dimacctcode is the status column renamed in the subquery, so rows with status
                // 'CN' are left out.
                cStrsql += " and dimacctcode<>'CN'";
                // Both ends of the range use only the calendar day in dd/MM/yyyy form, and the
                // comparisons are inclusive.
                cStrsql = cStrsql + " and orddate>=to_date('" + tdAuditstartdate.ToString("dd/MM/yyyy") + "','DD/MM/YYYY')";
                cStrsql = cStrsql + " and orddate<=to_date('" + tdAuditenddate.ToString("dd/MM/yyyy") + "','DD/MM/YYYY')";
                // Together with the next condition, this keeps only receipts that have both an
                // add-on voucher date and a voucher number.
                cStrsql += " and voucherdate is not null";
                cStrsql += " and voucherno is not null";
                cStrsql += " order by receiptdate";

                // The adapter is kept on the shared object and not in a local, which lets the
                // finally block dispose it.
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(cStrsql, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(oDt);


                // Callers read the result from the table named "completeddata".
                oDt.TableName = "completeddata";
                oDataset.Tables.Add(oDt);
                // The row count is appended with no space, e.g. "Sucessfully Accessed12".
                loLdcommon.gcErrormessage = "Sucessfully Accessed" + oDt.Rows.Count.ToString();

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // The null is set in the try, so after a successful run the catch block never sees
                // it.
                cStrsql = null;
                return oDataset;

            }
            catch (Exception excep)
            {
                string cMessage = string.Empty;
                if (System.Text.RegularExpressions.Regex.IsMatch(excep.StackTrace, "Mdlset.vb"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(excep.StackTrace, "Mdlset.vb").Index > 0)
                    {
                        cMessage = System.Text.RegularExpressions.Regex.Match(excep.StackTrace.Substring(excep.StackTrace.IndexOf("Mdlset.vb", 0)), "[0-9]+").Value;
                    }
                }
                loLdcommon.gcErrormessage = "Error :" + excep.Message + Environment.NewLine + "Your Exception Function/Procedure Is:" + MethodBase.GetCurrentMethod().Name + "Exception Line Number: " + cMessage;
                // The log gets the method name, stack trace, composed message, firm number, the
                // category "General" and the SQL built so far.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, excep.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "General", cStrsql);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // Runs after every return path, including the two early returns, so the caller's
                // adapter and connection are always disposed and cleared.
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

        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. a'b
        /// becomes a''b; null stays null.
        /// </summary>
        private static string SqlText(string tcValue)
        {
            return tcValue == null ? null : tcValue.Replace("'", "''");
        }

    }
}
