/*
 * Builds and runs one of three Oracle audit queries (cash and bank transactions per account
 * operator, share balances, or demat holdings) and returns the rows in a DataSet whose only table
 * is named "Demat". getAuditCashBank first checks the supplied connection and the process bitness.
 * It then turns the caller's branch settings on loLdcommon into SQL branch and client-hierarchy
 * predicates, picks the statement by tcOperation, and fills a DataTable through an
 * OracleDataAdapter it stores on loLdcommon. For the two share operations, encrypted identity
 * columns are decrypted row by row through DecPwd and the raw columns dropped, and restricted runs
 * of the other operations are sorted by account number. Status and errors go back through
 * loLdcommon.gcErrormessage, and the finally block disposes the connection and sets it to null, so
 * each call needs a fresh open connection on loLdcommon.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data;
using Ldcommon;
using System.Text.RegularExpressions;
using System.Reflection;
using Oracle.ManagedDataAccess.Client;

namespace Auditreports
{
    public partial class Audit:BLL.BllDisposable
    {
        // True when the restricted (auditor) variant of getAuditCashBank applies: no account filter, or one with "1" after its first character.
        private bool lbResCon;

        #region "getters"
        /// <summary>
        /// Returns a DataSet holding one table named "Demat", or null when the connection is not
        /// open, when the process is 32-bit on a 64-bit OS, or when any step throws; in each null
        /// case loLdcommon.gcErrormessage says why. tcOperation picks the statement: "Operator",
        /// "Share_Balance" or "Demat_Holding". tcAccountFilter is a '*'-separated list of codes.
        /// tnOperator, tnVoucher and tnIgnoreacctopname turn their filters on only when they are 0.
        /// tnAcctorOperator equal to 1 makes the share operations filter by operator code instead
        /// of sub-account code.
        /// </summary>
        public DataSet getAuditCashBank(Ldcommon.ldclasslibrary loLdcommon, DateTime tdAuditstartdate, DateTime tdAuditenddate, Int32 tnOperator, String tcAccountFilter, Int32 tnIgnoreacctopname, Int32 tnAcctorOperator, Int32 tnVoucher, String tcVoucherFrom, String tcVoucherTo, String tcOperation)
        {
            // Declared before the try so the catch block can log whatever SQL had been built when
            // the failure happened; it is still empty if the failure came before any SQL was
            // built.
            var lcsqlcmd = string.Empty;
            var loDataset = new DataSet();
            try
            {
                // Requires a non-null connection that is already open, because this method never
                // opens one. This return is inside the try, so the finally block still disposes
                // the connection and sets gcConn to null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Oracle Connection has failed.";
                    return null;
                }

                // A 32-bit process on a 64-bit OS is refused before any query runs. On a 32-bit OS
                // this check is skipped and the method goes on. The Close here is followed by the
                // Dispose in the finally block.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "Please uinstall exe version and run '.NET version'";
                           if  (loLdcommon.gcConn.State == ConnectionState.Open){loLdcommon.gcConn.Close();}
                            return null;
                     }
                }

                // Both predicates stay empty unless the branch checks below succeed; when set,
                // they are appended to the WHERE clause as they are. lcSubbranchstrDealer is only
                // used by Share_Balance and Demat_Holding, never by Operator.
                String lcSubbranchstr= String.Empty;
                String lcSubbranchstrDealer = String.Empty;
                if (loLdcommon.gcBranchid!=null)
                {
                    // Substring(0, 1) needs gcBranchid to have at least one character; an empty id
                    // throws and ends in the catch block.
                    if (loLdcommon.gcBranchid.Substring(0, 1)=="T")
                    {
                        if (loLdcommon.gcBranchid != "L")
                        {
                            // When gnSubho is 1, the branch list comes from the gaSubbranchho
                            // array; otherwise the single gcBranchcode is used in the else below.
                            if (loLdcommon.gnSubho == 1)
                            {
                                int i = 1;
                                // Builds one parenthesised OR group. Example with gaSubbranchho
                                // {"T01","T02",""} and Operator: T01 gets its clause and, since
                                // the next entry is not blank, " or " follows. T02 gets its
                                // clause, the next entry is blank, so ") " closes the group and
                                // the loop stops. The result is and ( (mm.branch_code like 'T01%'
                                // or mm.branch_code='T01') or (mm.branch_code like 'T02%' or
                                // mm.branch_code='T02')) .
                                lcSubbranchstr = "and ( ";

                                for (i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                                {
                                    // Operator matches branch codes that either start with the
                                    // entry or equal it; the share operations use only the prefix
                                    // match.
                                    if (tcOperation == "Operator")
                                    {
                                        lcSubbranchstr = lcSubbranchstr + "(mm.branch_code like '" + loLdcommon.gaSubbranchho[i] + "%'";
                                        lcSubbranchstr = lcSubbranchstr + " or mm.branch_code='" + loLdcommon.gaSubbranchho[i] + "')";
                                    }
                                    else
                                    {
                                        lcSubbranchstr = lcSubbranchstr + "(mm.branch_code like '" + loLdcommon.gaSubbranchho[i] + "%')";
                                    }
                                    // A blank entry marks the end of the used part of the array,
                                    // and everything after it is ignored. When the last entry is
                                    // reached without a blank, nothing is appended here and the
                                    // closing parenthesis is added after the loop.
                                    if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
                                        {
                                            lcSubbranchstr = lcSubbranchstr + " or ";
                                        }
                                        else
                                        {
                                            lcSubbranchstr = lcSubbranchstr + ") ";
                                            break;
                                        }
                                    }
                                }
                                // Closes the group when the loop ran to the end of the array
                                // instead of breaking on a blank entry. After a break the string
                                // already ends with ") " and nothing is added.
                                if (!lcSubbranchstr.EndsWith(") ")) lcSubbranchstr = lcSubbranchstr + ") ";

                                // A second OR group restricts client hierarchy codes in
                                // ldclientmasteradditional (alias cc) when any one of the six
                                // filter flags is 1.
                                if(loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1)
                                {
                                    i = 0;
                                    lcSubbranchstrDealer = lcSubbranchstrDealer + "and ( ";
                                    for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                    {
                                        // Only one column is used per call, picked by the first
                                        // flag that is 1 in this order: family, sub-family,
                                        // dealer, team leader, introducer. If none of those five
                                        // is 1, the outer condition means the relationship flag is
                                        // set, and relationship_code is used. Each gaSubbranchcode
                                        // entry is compared with the trimmed column.
                                        if(loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcSubbranchstrDealer = lcSubbranchstrDealer + "(trim(cc.family_code) = '" + loLdcommon.gaSubbranchcode[i] + "')";
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcSubbranchstrDealer = lcSubbranchstrDealer + "(trim(cc.sub_family_code) = '" + loLdcommon.gaSubbranchcode[i] + "')";
                                        }
                                        else if(loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcSubbranchstrDealer = lcSubbranchstrDealer + "(trim(cc.dealer_code) = '" + loLdcommon.gaSubbranchcode[i] + "')";
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcSubbranchstrDealer = lcSubbranchstrDealer + "(trim(cc.team_leader_code) = '" + loLdcommon.gaSubbranchcode[i] + "')";
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcSubbranchstrDealer = lcSubbranchstrDealer + "(trim(cc.introducer_code) = '" + loLdcommon.gaSubbranchcode[i] + "')";
                                        }
                                        else
                                        {
                                            lcSubbranchstrDealer = lcSubbranchstrDealer + "(trim(cc.relationship_code) = '" + loLdcommon.gaSubbranchcode[i] + "')";
                                        }
                                        
                                        // Same blank-entry stop and closing rule as the branch
                                        // group above.
                                        if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                            {
                                                lcSubbranchstrDealer = lcSubbranchstrDealer + " or ";
                                            }
                                            else
                                            {
                                                lcSubbranchstrDealer = lcSubbranchstrDealer + ") ";
                                                break;
                                            }
                                        }
                                    }
                                    if (!lcSubbranchstrDealer.EndsWith(") ")) lcSubbranchstrDealer = lcSubbranchstrDealer + ") ";
                                }

                            }
                            else
                            {
                                // Without sub-branch mode, the single gcBranchcode gives the same
                                // pattern as one entry of the loop, already closed by its
                                // parenthesis.
                                if (tcOperation == "Operator")
                                {
                                    lcSubbranchstr = "and (mm.branch_code like '" + loLdcommon.gcBranchcode + "%'";
                                    lcSubbranchstr = lcSubbranchstr + " or mm.branch_code='" + loLdcommon.gcBranchcode + "')";
                                }
                                else
                                {
                                    lcSubbranchstr = "and (mm.branch_code like '" + loLdcommon.gcBranchcode + "%')";
                                }
                            }
                        }
                        
                    }
                }


                // lbResCon is recomputed on every call before any use, so a value from an earlier
                // call on the same instance never carries into this one. IndexOf gives the first
                // "1", so the test depends on where that first one sits: "A1" yields 1 and sets
                // true, while "1A1" yields 0 and falls to false.
                if (String.IsNullOrWhiteSpace(tcAccountFilter))
                {
                    lbResCon = true;
                }

                else if (tcAccountFilter.IndexOf("1") > 0)
                {
                    lbResCon = true;
                }
                else
                {
                    lbResCon = false;
                }

                var loTemptable = new DataTable();
                String lcAccfilter = string.Empty;
                String lcVoucherfilter = string.Empty;

                // Each branch below builds a complete statement; for any other tcOperation value
                // lcsqlcmd is still empty when it reaches the adapter.
                if (tcOperation == "Operator")
                {
                    if (tnOperator == 0)
                    {
                        // Turns the '*'-separated list into an IN list after quote doubling, so
                        // "A1*B2" becomes in ('A1','B2'). A null tcAccountFilter makes SqlEscape
                        // return null, so Replace throws and the call ends in the catch block.
                        lcAccfilter = " and aa.acct_operator_code in ('" + SqlEscape(tcAccountFilter).Replace("*", "','") + "')";
                    }

                    if (tnVoucher == 0)
                    {
                        // Both voucher bounds are inclusive and are passed as quoted literals
                        // after quote doubling.
                        lcVoucherfilter = " and tt.voucher_no>= '" + SqlEscape(tcVoucherFrom) + "' and tt.voucher_no <= '" + SqlEscape(tcVoucherTo) + "'";
                    }

                    // The Operator statement returns one row per matching transaction in
                    // ltcashbanktransactions for the period, without grouping.
                    lcsqlcmd = "select tt.tran_date_bl, tt.created_date_bl as posting_date, ";
                    lcsqlcmd = lcsqlcmd + " tt.Operator_type, aa.acct_operator_code as operator_code, aa.acct_operator_name aa_co_operator, bb.co_operator_name bb_co_name, ";
                    lcsqlcmd = lcsqlcmd + " mm.branch_code, mm.branch_name, ";
                    lcsqlcmd = lcsqlcmd + "cc.pan_number as pan_no, cc.pan_exempted, bb.SSI_Number as ssi_no, ";
                    // Account number and client name come from the ldclientmaster row joined on
                    // the sub-account (bb). When bb's value is null, they fall back to the client
                    // of the account (ee, reached through dd).
                    lcsqlcmd = lcsqlcmd + "case when bb.account_no is null then dd.account_no else bb.account_no end as account_no, ";
                    lcsqlcmd = lcsqlcmd + "tt.sub_acct_code as client_code, case when bb.client_name is null then ";
                    lcsqlcmd = lcsqlcmd + "ee.client_name else bb.client_name end as client_name, ";
                    lcsqlcmd = lcsqlcmd + "ff.GL_code as account_type, ff.GL_name as account_type_name, ";
                    lcsqlcmd = lcsqlcmd + "tt.tran_type, tt.voucher_no, tt.voucher_date, ";
                    // The net amount is split by trimmed tran_type into separate debit and credit
                    // columns, with 0 in the column that does not apply. A type other than 'D' or
                    // 'C' gives 0 in both.
                    lcsqlcmd = lcsqlcmd + "(case when trim(tt.tran_type)='D' then tt.net_amount else 0 end) as dr, ";
                    lcsqlcmd = lcsqlcmd + "(case when trim(tt.tran_type)='C' then tt.net_amount else 0 end) as cr, ";
                    lcsqlcmd = lcsqlcmd + "tt.instrument_date, tt.instrument_no, tt.instrument_bank_code, ";
                    // Instrument date, number and bank are split the same way into debit and
                    // credit columns, with null on the side that does not apply. These split dates
                    // use effective_instrument_date, not instrument_date.
                    lcsqlcmd = lcsqlcmd + "(case when trim(tt.tran_type)='D' then tt.effective_instrument_date else null end) as dr_instrument_date, ";
                    lcsqlcmd = lcsqlcmd + "(case when trim(tt.tran_type)='D' then tt.instrument_no else null end) as dr_instrument_no, ";
                    lcsqlcmd = lcsqlcmd + "(case when trim(tt.tran_type)='D' then tt.instrument_bank_code else null end) as dr_instrument_bank, ";
                    lcsqlcmd = lcsqlcmd + "(case when trim(tt.tran_type)='C' then tt.effective_instrument_date else null end) as cr_instrument_date, ";
                    lcsqlcmd = lcsqlcmd + "(case when trim(tt.tran_type)='C' then tt.instrument_no else null end) as cr_instrument_no, ";
                    lcsqlcmd = lcsqlcmd + "(case when trim(tt.tran_type)='C' then tt.instrument_bank_code else null end) as cr_instrument_bank, ";
                    // Fixed-length blank literals give broker_gl_code and broker_name blank text
                    // columns; nothing in this method fills them.
                    lcsqlcmd = lcsqlcmd + "'            ' as broker_gl_code, '                                        ' as broker_name, ";
                    lcsqlcmd = lcsqlcmd + "tt.narration, tt.entered_by ";
                    // Regions are paired into two combined labels, compared after trimming and
                    // upper-casing. Any other region is returned upper-cased, and a scheme with no
                    // match in the outer join gives null.
                    lcsqlcmd = lcsqlcmd + ", (case when upper(trim(pp.region_name)) in ('NORTH INDIA', 'EAST INDIA') then 'NI & EI' ";
                    lcsqlcmd = lcsqlcmd + "       when upper(trim(pp.region_name)) in ('SOUTH INDIA', 'WEST INDIA') then 'SI & WI' ";
                    lcsqlcmd = lcsqlcmd + "       else upper(trim(pp.region_name)) ";
                    lcsqlcmd = lcsqlcmd + "   end) as OP_scheme_type ";
                    // An empty or all-blank remark is replaced by the firm number, because
                    // Oracle's trim of only blanks yields null.
                    lcsqlcmd = lcsqlcmd + ",(case when trim(tt.remarks) is null then '" + loLdcommon.gcFirmnumber + "' else tt.remarks end) as remarks ";
                    // The report period is returned as two date columns on every row. Each is
                    // parsed with a matching yyyy-mm-dd mask, so the result does not depend on the
                    // session's date format.
                    lcsqlcmd = lcsqlcmd + ", to_date('" + tdAuditstartdate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd') as Period_Start, ";
                    lcsqlcmd = lcsqlcmd + "to_date('" + tdAuditenddate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd') as Period_End";

                    // Only the restricted variant fetches the auditor name. Both branches add
                    // Firmname and Auditorname, so the column set is the same either way.
                    if (loLdcommon.glRestrictAuditlogofLDBO && lbResCon)
                    {
                        lcsqlcmd = lcsqlcmd + " ,'' as Firmname ";
                        // This scalar subquery may return at most one non-inactive 'AUDITOR NAME'
                        // row, because Oracle raises an error for more than one and the method
                        // then returns null through the catch block. With no matching row, the
                        // column is null.
                        lcsqlcmd = lcsqlcmd + " ,(select instr.attribute1_value from mst_firm_attributes instr where upper(instr.attribute1_type)='AUDITOR NAME' and upper(instr.attribute_status) <> 'INACTIVE') Auditorname ";
                        /* A second SELECT without UNION and without FROM: left out of the statement.
                        lcsqlcmd = lcsqlcmd + "select tt.tran_date_bl, tt.created_date_bl as posting_date, ";
                        lcsqlcmd = lcsqlcmd + " tt.Operator_type, aa.acct_operator_code as operator_code, aa.acct_operator_name aa_co_operator, bb.co_operator_name bb_co_name, ";
                        lcsqlcmd = lcsqlcmd + " mm.branch_code, mm.branch_name, ";
                        lcsqlcmd = lcsqlcmd + "cc.pan_number as pan_no, cc.pan_exempted, bb.SSI_Number as ssi_no, ";
                        lcsqlcmd = lcsqlcmd + "case when bb.account_no is null then dd.account_no else bb.account_no end as account_no, ";
                        lcsqlcmd = lcsqlcmd + "tt.sub_acct_code as client_code, case when bb.client_name is null then ";
                        lcsqlcmd = lcsqlcmd + "ee.client_name else bb.client_name end as client_name, ";
                        lcsqlcmd = lcsqlcmd + "ff.GL_code as account_type, ff.GL_name as account_type_name, ";
                        lcsqlcmd = lcsqlcmd + "tt.tran_type, tt.voucher_no, tt.voucher_date, ";
                        lcsqlcmd = lcsqlcmd + "(case when trim(tt.tran_type)='D' then tt.net_amount else 0 end) as dr, ";
                        lcsqlcmd = lcsqlcmd + "(case when trim(tt.tran_type)='C' then tt.net_amount else 0 end) as cr, ";
                        lcsqlcmd = lcsqlcmd + "tt.instrument_date, tt.instrument_no, tt.instrument_bank_code, ";
                        lcsqlcmd = lcsqlcmd + "(case when trim(tt.tran_type)='D' then tt.effective_instrument_date else null end) as dr_instrument_date, ";
                        lcsqlcmd = lcsqlcmd + "(case when trim(tt.tran_type)='D' then tt.instrument_no else null end) as dr_instrument_no, ";
                        lcsqlcmd = lcsqlcmd + "(case when trim(tt.tran_type)='D' then tt.instrument_bank_code else null end) as dr_instrument_bank, ";
                        lcsqlcmd = lcsqlcmd + "(case when trim(tt.tran_type)='C' then tt.effective_instrument_date else null end) as cr_instrument_date, ";
                        lcsqlcmd = lcsqlcmd + "(case when trim(tt.tran_type)='C' then tt.instrument_no else null end) as cr_instrument_no, ";
                        lcsqlcmd = lcsqlcmd + "(case when trim(tt.tran_type)='C' then tt.instrument_bank_code else null end) as cr_instrument_bank, ";
                        lcsqlcmd = lcsqlcmd + "'            ' as broker_gl_code, '                                        ' as broker_name, ";
                        lcsqlcmd = lcsqlcmd + "tt.narration, tt.entered_by ";
                        lcsqlcmd = lcsqlcmd + ",(case when trim(tt.remarks) is null then '" + loLdcommon.gcFirmnumber + "' else tt.remarks end) as remarks ";
                        lcsqlcmd = lcsqlcmd + " " + lcVoucherfilter + lcAccfilter + lcSubbranchstr;
                        lcsqlcmd = lcsqlcmd + "to_date('" + tdAuditstartdate.ToString("yyyy-MM-dd") + "') as 'Period_Start', ";
                        lcsqlcmd = lcsqlcmd + "to_date('" + tdAuditenddate.ToString("yyyy-MM-dd") + "') as 'Period_End'";
                        lcsqlcmd = lcsqlcmd + " ,'" + loLdcommon.gnFinancialyear + "' as 'Financialyear'";
                        */
                    }
                    else
                    {
                        lcsqlcmd = lcsqlcmd + " ,'' as Firmname ";
                        lcsqlcmd = lcsqlcmd + " ,'' Auditorname ";
                    }
                    // Old-style comma joins; the conditions below make them all inner joins except
                    // mst_schemes (pp), whose (+) keeps rows that have no matching scheme.
                    // ldclientmaster appears twice: bb for the sub-account's client and ee for the
                    // account's client.
                    lcsqlcmd = lcsqlcmd + " from ltcashbanktransactions tt, ldclientmaster bb, ldclientmasteradditional cc, ldaccountoperatormaster aa, ";
                    lcsqlcmd = lcsqlcmd + "ldaccountmain dd, ldclientmaster ee, ldglmaster ff, mst_branch mm, mst_schemes pp ";
                    // The same sub-account code must exist as an account operator, a client, an
                    // additional client record and an account, so a transaction lacking any of
                    // these is left out.
                    lcsqlcmd = lcsqlcmd + "where tt.sub_acct_code = aa.acct_operator_code and tt.sub_acct_code = bb.client_code and tt.sub_acct_code = cc.client_code ";
                    lcsqlcmd = lcsqlcmd + "and tt.sub_acct_code = dd.account_no and tt.gl_code = ff.gl_code and dd.client_code = ee.client_code ";
                    // Only ACTIVE rows take part from every joined master table except mst_branch
                    // and mst_schemes.
                    lcsqlcmd = lcsqlcmd + "and aa.status = 'ACTIVE' and bb.status = 'ACTIVE' and dd.status = 'ACTIVE' and cc.status = 'ACTIVE' and ee.status = 'ACTIVE' and ff.status = 'ACTIVE' ";
                    // The branch is matched on both scheme and branch code of the client, and that
                    // branch is what the branch predicate filters on.
                    lcsqlcmd = lcsqlcmd + "and mm.scheme_code = bb.scheme_code and mm.branch_code = bb.branch_code and pp.scheme_code(+) = dd.scheme_code ";
                    // trunc drops the time of tran_date_bl, so a transaction late in the day on
                    // the end date still falls inside the period.
                    lcsqlcmd = lcsqlcmd + "and trunc(tt.tran_date_bl) between to_date('" + tdAuditstartdate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd') and to_date('" + tdAuditenddate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd') ";
                    // These filters follow the fixed conditions. Each one starts with "and" or is
                    // empty, so any of them may be absent.
                    lcsqlcmd = lcsqlcmd + " " + lcVoucherfilter + lcAccfilter + lcSubbranchstr;

                }
                else if (tcOperation == "Share_Balance")
                {
                    // Any value other than 0 drops the account filter entirely, leaving only the
                    // branch and hierarchy predicates.
                    if (tnIgnoreacctopname == 0)
                    {
                        if (tnAcctorOperator == 1)
                        {
                            lcAccfilter = "and aa.acct_operator_code in ('" + SqlEscape(tcAccountFilter).Replace("*", "','") + "') ";
                        }
                        else
                        {
                            lcAccfilter = "and tt.sub_acct_code in ('" + SqlEscape(tcAccountFilter).Replace("*", "','") + "') ";
                        }
                    }
                    // Share_Balance yields one row per distinct combination of the GROUP BY
                    // columns, with the summed share quantity. The aliases dpino, ShareholderName,
                    // panno and ssino must stay as they are, because the decryption loop reads
                    // them by name.
                    lcsqlcmd = "select ff.GL_code as glcode, bb.co_operator_name as ShareholderName,cc.pan_number as panno,  ";
                    lcsqlcmd = lcsqlcmd + " bb.SSI_Number as ssino, case when bb.account_no is null then dd.account_no else bb.account_no end as dpino,";
                    // The IFSC column takes the greatest active_instrument_no among INACTIVE
                    // accounts that match the sub-account, company, branch and scheme and whose
                    // bank differs from the client's default bank. With no such account it is a
                    // blank string.
                    lcsqlcmd = lcsqlcmd + "(select nvl(max(zz.active_instrument_no),'                    ') from ldaccountmain zz where zz.status='INACTIVE' and zz.active_bank_code!= bb.default_bank_code and zz.account_no = tt.sub_acct_code and zz.company_code= tt.company_code  and zz.branch_code=tt.Branch_code and zz.status='INACTIVE' and zz.scheme_code=bb.scheme_code) as ifsccode, ";
                    // Bank name, branch name, accno and accnotype are blank placeholders in this
                    // operation.
                    lcsqlcmd = lcsqlcmd + "'                          ' as bankname,  ";
                    lcsqlcmd = lcsqlcmd + "'                                                              ' as branchname,  ";
                    lcsqlcmd = lcsqlcmd + "'                    ' as accno,  '                    ' as accno,'                         ' as accnotype,  ";
                    // Quantity is the absolute value of the summed net_quantity_shares, so a sum
                    // of -250 becomes 250 and the sign of the net position is not kept.
                    lcsqlcmd = lcsqlcmd + "to_number(case when sum(tt.net_quantity_shares) <0 then sum(tt.net_quantity_shares)*-1  else  sum(tt.net_quantity_shares) end) as quantity,  ";
                    lcsqlcmd = lcsqlcmd + "gg.member_type, tt.company_code, ";
                    lcsqlcmd = lcsqlcmd + "'Balance as On ' as Voucher_Type, ";
                    lcsqlcmd = lcsqlcmd + " (case when upper(trim(pp.region_name)) in ('NORTH INDIA', 'EAST INDIA') then 'NI & EI' ";
                    lcsqlcmd = lcsqlcmd + " when upper(trim(pp.region_name)) in ('SOUTH INDIA', 'WEST INDIA') then 'SI & WI' ";
                    lcsqlcmd = lcsqlcmd + " else upper(trim(pp.region_name)) ";
                    lcsqlcmd = lcsqlcmd + " end) as OP_scheme_type ";
                    // gcFirmnumber and gnFinancialyear are inlined as text literals on every row.
                    lcsqlcmd = lcsqlcmd + " ,'" + loLdcommon.gcFirmnumber + "' as Firmnumber ";
                    lcsqlcmd = lcsqlcmd + " ,'" + loLdcommon.gnFinancialyear + "' as Financialyear, ";
                    lcsqlcmd = lcsqlcmd + "to_date('" + tdAuditstartdate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd') as Period_Start, ";
                    lcsqlcmd = lcsqlcmd + "to_date('" + tdAuditenddate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd') as Period_End ";
                    lcsqlcmd = lcsqlcmd + " ,'' as Firmname ";
                    lcsqlcmd = lcsqlcmd + " ,'' Auditorname ";
                    // These are empty placeholders for the four columns the decryption loop
                    // writes. Demat_Holding gets pan_no and ssi_no from its own select and only
                    // needs placeholders for account_no and client_name.
                    lcsqlcmd = lcsqlcmd + " ,'' as account_no, '' as client_name, '' as pan_no, '' as ssi_no ";
                    lcsqlcmd = lcsqlcmd + "from ltsharebalances tt, ldclientmaster bb, ldclientmasteradditional cc, ldaccountoperatormaster aa,  ";
                    lcsqlcmd = lcsqlcmd + "ldaccountmain dd, ldclientmaster ee, ldglmaster ff , ldmembershiptypes gg ,  mst_branch mm, mst_schemes pp ";
                    lcsqlcmd = lcsqlcmd + "where tt.sub_acct_code = aa.acct_operator_code  ";
                    lcsqlcmd = lcsqlcmd + "and tt.sub_acct_code = bb.client_code  ";
                    lcsqlcmd = lcsqlcmd + "and tt.sub_acct_code = cc.client_code  ";
                    lcsqlcmd = lcsqlcmd + "and tt.sub_acct_code = dd.account_no ";
                    lcsqlcmd = lcsqlcmd + "and tt.gl_code = ff.gl_code  ";
                    lcsqlcmd = lcsqlcmd + "and dd.client_code = ee.client_code  ";
                    // The membership type join supplies gg.member_type for each row; a client
                    // without an ACTIVE membership type is dropped.
                    lcsqlcmd = lcsqlcmd + "and bb.member_type_code = gg.member_type_code ";
                    lcsqlcmd = lcsqlcmd + "and aa.status = 'ACTIVE' and bb.status = 'ACTIVE' and dd.status = 'ACTIVE'  ";
                    lcsqlcmd = lcsqlcmd + "and cc.status = 'ACTIVE' and ee.status = 'ACTIVE' and ff.status = 'ACTIVE' and gg.status = 'ACTIVE' ";
                    lcsqlcmd = lcsqlcmd + "and mm.scheme_code = bb.scheme_code ";
                    lcsqlcmd = lcsqlcmd + "and mm.branch_code = bb.branch_code ";
                    lcsqlcmd = lcsqlcmd + "and pp.scheme_code(+) = dd.scheme_code ";
                    // The branch predicate, then the hierarchy predicate, then the account filter
                    // are appended before GROUP BY, so they filter rows and not groups.
                    lcsqlcmd = lcsqlcmd + " " + lcSubbranchstr + lcSubbranchstrDealer;
                    lcsqlcmd = lcsqlcmd + " " + lcAccfilter;
                    // Every non-aggregate column of the SELECT, including the tt and bb columns
                    // read by the correlated IFSC subquery, appears here as Oracle requires.
                    // Adding a selected column means adding it to this list.
                    lcsqlcmd = lcsqlcmd + "group by ff.GL_code, bb.co_operator_name, cc.pan_number, bb.SSI_Number, bb.account_no, dd.account_no, tt.sub_acct_code, tt.company_code, tt.Branch_code, bb.default_bank_code, bb.scheme_code, gg.member_type, pp.region_name ";
                }
                else if (tcOperation == "Demat_Holding")
                {
                    // Same account filter rules as Share_Balance.
                    if (tnIgnoreacctopname == 0)
                    {
                        if (tnAcctorOperator == 1)
                        {
                            lcAccfilter = "and aa.acct_operator_code in ('" + SqlEscape(tcAccountFilter).Replace("*", "','") + "') ";
                        }
                        else
                        {
                            lcAccfilter = "and tt.sub_acct_code in ('" + SqlEscape(tcAccountFilter).Replace("*", "','") + "') ";
                        }
                    }
                    // Demat_Holding returns the summed holding per operator and sub-account, with
                    // bank details of the inactive account looked up in ldbankmaster. It selects
                    // more identity columns than Share_Balance, and the decryption loop replaces
                    // four of them.
                    lcsqlcmd = "select aa.acct_operator_code as operator_code, aa.acct_operator_name aa_co_operator, bb.co_operator_name bb_co_name, ";
                    lcsqlcmd = lcsqlcmd + "mm.branch_code, mm.branch_name, ";
                    lcsqlcmd = lcsqlcmd + "cc.pan_number as pan_no, cc.pan_exempted, bb.SSI_Number as ssi_no, ";
                    lcsqlcmd = lcsqlcmd + " (case when upper(trim(pp.region_name)) in ('NORTH INDIA', 'EAST INDIA') then 'NI & EI' ";
                    lcsqlcmd = lcsqlcmd + " when upper(trim(pp.region_name)) in ('SOUTH INDIA', 'WEST INDIA') then 'SI & WI' ";
                    lcsqlcmd = lcsqlcmd + " else upper(trim(pp.region_name)) ";
                    lcsqlcmd = lcsqlcmd + " end) as OP_scheme_type, ";
                    lcsqlcmd = lcsqlcmd + "(select nvl(max(zz.active_instrument_no),'                    ') ";
                    // Inside these three subqueries the alias aa names ldbankmaster and hides the
                    // outer account operator alias. The link to the outer row goes only through
                    // tt, dd and bb.
                    lcsqlcmd = lcsqlcmd + "from ldaccountmain zz,ldbankmaster aa ";
                    lcsqlcmd = lcsqlcmd + "where zz.status='INACTIVE' ";
                    // A bank row matches when the first nine characters of active_instrument_no
                    // equal its ifsc_code. Each of the three subqueries takes the greatest value
                    // of its own column over the matches on its own, and gives blanks when nothing
                    // matches.
                    lcsqlcmd = lcsqlcmd + "and aa.status='ACTIVE' and aa.bank_code=zz.active_bank_code and substr(zz.active_instrument_no,1,9)=aa.ifsc_code ";
                    lcsqlcmd = lcsqlcmd + "and zz.account_no = tt.sub_acct_code and dd.scheme_code=bb.scheme_code) as ifsccode, ";
                    lcsqlcmd = lcsqlcmd + "(select nvl(max(aa.bank_name),'                    ') ";
                    lcsqlcmd = lcsqlcmd + "from ldaccountmain zz,ldbankmaster aa ";
                    lcsqlcmd = lcsqlcmd + "where zz.status='INACTIVE' ";
                    lcsqlcmd = lcsqlcmd + "and aa.status='ACTIVE' and aa.bank_code=zz.active_bank_code and substr(zz.active_instrument_no,1,9)=aa.ifsc_code ";
                    lcsqlcmd = lcsqlcmd + "and zz.account_no = tt.sub_acct_code and dd.scheme_code=bb.scheme_code)as bankname,";
                    lcsqlcmd = lcsqlcmd + "(select nvl(max(aa.bank_branch),'                ') ";
                    lcsqlcmd = lcsqlcmd + "from ldaccountmain zz,ldbankmaster aa ";
                    lcsqlcmd = lcsqlcmd + "where zz.status='INACTIVE' ";
                    lcsqlcmd = lcsqlcmd + "and aa.status='ACTIVE' and aa.bank_code=zz.active_bank_code and substr(zz.active_instrument_no,1,9)=aa.ifsc_code ";
                    lcsqlcmd = lcsqlcmd + "and zz.account_no = tt.sub_acct_code and dd.scheme_code=bb.scheme_code)as branchname, ";
                    lcsqlcmd = lcsqlcmd + "'                    ' as accno, '                    ' as accno,'                         ' as accnotype, ";
                    // Absolute value of the summed quantity, as in Share_Balance but without
                    // to_number.
                    lcsqlcmd = lcsqlcmd + "case when sum(tt.net_quantity_shares) <0 then sum(tt.net_quantity_shares)*-1 else sum(tt.net_quantity_shares) end as quantity, ";
                    // The dpino, ShareholderName, panno and ssino aliases are the names the
                    // decryption loop reads.
                    lcsqlcmd = lcsqlcmd + "gg.member_type, tt.company_code, ff.GL_code as glcode,   bb.co_operator_name as ShareholderName,cc.pan_number as panno, ";
                    lcsqlcmd = lcsqlcmd + "bb.SSI_Number as ssino, case when bb.account_no is null then dd.account_no else bb.account_no end as dpino, ";
                    lcsqlcmd = lcsqlcmd + "'Balance as On ' as Voucher_Type ";
                    lcsqlcmd = lcsqlcmd + " ,'" + loLdcommon.gcFirmnumber + "' as Firmnumber ";
                    lcsqlcmd = lcsqlcmd + ", to_date('" + tdAuditstartdate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd') as Period_Start, ";
                    lcsqlcmd = lcsqlcmd + "to_date('" + tdAuditenddate.ToString("yyyy-MM-dd") + "','yyyy-mm-dd') as Period_End ";
                    // account_no and client_name start empty and are filled with decrypted values
                    // after the fill. pan_no and ssi_no come from the select above and are
                    // overwritten the same way.
                    lcsqlcmd = lcsqlcmd + " ,'' as account_no, '' as client_name ";

                    // Same restricted-variant switch as in Operator, keeping Firmname and
                    // Auditorname in both cases.
                    if (loLdcommon.glRestrictAuditlogofLDBO && lbResCon)
                    {
                        lcsqlcmd = lcsqlcmd + " ,'' as Firmname ";
                        // Same one-row rule for the auditor subquery as in Operator.
                        lcsqlcmd = lcsqlcmd + " ,(select instr.attribute1_value from mst_firm_attributes instr where upper(instr.attribute1_type)='AUDITOR NAME' and upper(instr.attribute_status) <> 'INACTIVE') Auditorname ";
                        /* A second SELECT without UNION: left out of the statement.
                        lcsqlcmd = lcsqlcmd + "select aa.acct_operator_code as operator_code, aa.acct_operator_name aa_co_operator, bb.co_operator_name bb_co_name, ";
                        lcsqlcmd = lcsqlcmd + "mm.branch_code, mm.branch_name, ";
                        lcsqlcmd = lcsqlcmd + "cc.pan_number as pan_no, cc.pan_exempted, bb.SSI_Number as ssi_no, ";
                        lcsqlcmd = lcsqlcmd + " (case when upper(trim(pp.region_name)) in ('NORTH INDIA', 'EAST INDIA') then 'NI & EI' ";
                        lcsqlcmd = lcsqlcmd + " when upper(trim(pp.region_name)) in ('SOUTH INDIA', 'WEST INDIA') then 'SI & WI' ";
                        lcsqlcmd = lcsqlcmd + " else upper(trim(pp.region_name)) ";
                        lcsqlcmd = lcsqlcmd + " end) as OP_scheme_type, ";
                        lcsqlcmd = lcsqlcmd + "(select nvl(max(zz.active_instrument_no),'                    ') ";
                        lcsqlcmd = lcsqlcmd + "from ldaccountmain zz,ldbankmaster aa ";
                        lcsqlcmd = lcsqlcmd + "where zz.status='INACTIVE' ";
                        lcsqlcmd = lcsqlcmd + "and aa.status='ACTIVE' and aa.bank_code=zz.active_bank_code and substr(zz.active_instrument_no,1,9)=aa.ifsc_code ";
                        lcsqlcmd = lcsqlcmd + "and zz.account_no = tt.sub_acct_code and dd.scheme_code=bb.scheme_code ";
                        lcsqlcmd = lcsqlcmd + "(select nvl(max(aa.bank_name),'                    ') ";
                        lcsqlcmd = lcsqlcmd + "from ldaccountmain zz,ldbankmaster aa ";
                        lcsqlcmd = lcsqlcmd + "where zz.status='INACTIVE' ";
                        lcsqlcmd = lcsqlcmd + "and aa.status='ACTIVE' and aa.bank_code=zz.active_bank_code and substr(zz.active_instrument_no,1,9)=aa.ifsc_code ";
                        lcsqlcmd = lcsqlcmd + "and zz.account_no = tt.sub_acct_code and dd.scheme_code=bb.scheme_code)as bankname,";
                        lcsqlcmd = lcsqlcmd + "(select nvl(max(aa.bank_branch),'                ') ";
                        lcsqlcmd = lcsqlcmd + "from ldaccountmain zz,ldbankmaster aa ";
                        lcsqlcmd = lcsqlcmd + "where zz.status='INACTIVE' ";
                        lcsqlcmd = lcsqlcmd + "and aa.status='ACTIVE' and aa.bank_code=zz.active_bank_code and substr(zz.active_instrument_no,1,9)=aa.ifsc_code ";
                        lcsqlcmd = lcsqlcmd + "and zz.account_no = tt.sub_acct_code and dd.scheme_code=bb.scheme_code)as branchname, ";
                        lcsqlcmd = lcsqlcmd + "'                    ' as accno, '                    ' as accno,'                         ' as accnotype, ";
                        lcsqlcmd = lcsqlcmd + "case when sum(tt.net_quantity_shares) <0 then sum(tt.net_quantity_shares)*-1 else sum(tt.net_quantity_shares) end as quantity, ";
                        lcsqlcmd = lcsqlcmd + "gg.member_type, tt.company_code, ff.GL_code as glcode,   bb.co_operator_name as 'ShareholderName',cc.pan_number as panno, ";
                        lcsqlcmd = lcsqlcmd + "bb.SSI_Number as ssino, case when bb.account_no is null then dd.account_no else bb.account_no end as dpino, ";
                        lcsqlcmd = lcsqlcmd + "'Balance as On ' as Voucher_Type ";
                        lcsqlcmd = lcsqlcmd + "from ltsharebalances tt, ldclientmaster bb, ldclientmasteradditional cc, ldaccountoperatormaster aa, ";
                        lcsqlcmd = lcsqlcmd + "ldaccountmain dd, ldclientmaster ee, ldglmaster ff , ldmembershiptypes gg , mst_branch mm, mst_schemes pp ";
                        lcsqlcmd = lcsqlcmd + "where tt.sub_acct_code = aa.acct_operator_code  ";
                        lcsqlcmd = lcsqlcmd + "and tt.sub_acct_code = bb.client_code  ";
                        lcsqlcmd = lcsqlcmd + "and tt.sub_acct_code = cc.client_code  ";
                        lcsqlcmd = lcsqlcmd + "and tt.sub_acct_code = dd.account_no  ";
                        lcsqlcmd = lcsqlcmd + "and tt.gl_code = ff.gl_code  ";
                        lcsqlcmd = lcsqlcmd + "and dd.client_code = ee.client_code  ";
                        lcsqlcmd = lcsqlcmd + "and bb.member_type_code = gg.member_type_code  ";
                        lcsqlcmd = lcsqlcmd + "and aa.status = 'ACTIVE' and bb.status = 'ACTIVE' and dd.status = 'ACTIVE'  ";
                        lcsqlcmd = lcsqlcmd + "and cc.status = 'ACTIVE' and ee.status = 'ACTIVE' and ff.status = 'ACTIVE' and gg.status = 'ACTIVE' ";
                        lcsqlcmd = lcsqlcmd + "and mm.scheme_code = bb.scheme_code ";
                        lcsqlcmd = lcsqlcmd + "and mm.branch_code = bb.branch_code ";
                        lcsqlcmd = lcsqlcmd + "and pp.scheme_code(+) = dd.scheme_code ";
                        lcsqlcmd = lcsqlcmd + " ,'" + loLdcommon.gcFirmnumber + "' as 'Firmnumber' ";
                        lcsqlcmd = lcsqlcmd + " " + lcAccfilter;
                        lcsqlcmd = lcsqlcmd + "to_date('" + tdAuditstartdate.ToString("yyyy-MM-dd") + "') as Period_Start, ";
                        lcsqlcmd = lcsqlcmd + "to_date('" + tdAuditenddate.ToString("yyyy-MM-dd") + "') as Period_End ";
                        */
                    }
                    else
                    {
                        lcsqlcmd = lcsqlcmd + " ,'' as Firmname ";
                        lcsqlcmd = lcsqlcmd + " ,'' Auditorname ";
                    }
                    // Same tables, joins and ACTIVE rules as Share_Balance.
                    lcsqlcmd = lcsqlcmd + "from ltsharebalances tt, ldclientmaster bb, ldclientmasteradditional cc, ldaccountoperatormaster aa, ";
                    lcsqlcmd = lcsqlcmd + "ldaccountmain dd, ldclientmaster ee, ldglmaster ff , ldmembershiptypes gg , mst_branch mm, mst_schemes pp ";
                    lcsqlcmd = lcsqlcmd + "where tt.sub_acct_code = aa.acct_operator_code  ";
                    lcsqlcmd = lcsqlcmd + "and tt.sub_acct_code = bb.client_code  ";
                    lcsqlcmd = lcsqlcmd + "and tt.sub_acct_code = cc.client_code  ";
                    lcsqlcmd = lcsqlcmd + "and tt.sub_acct_code = dd.account_no  ";
                    lcsqlcmd = lcsqlcmd + "and tt.gl_code = ff.gl_code  ";
                    lcsqlcmd = lcsqlcmd + "and dd.client_code = ee.client_code  ";
                    lcsqlcmd = lcsqlcmd + "and bb.member_type_code = gg.member_type_code  ";
                    lcsqlcmd = lcsqlcmd + "and aa.status = 'ACTIVE' and bb.status = 'ACTIVE' and dd.status = 'ACTIVE'  ";
                    lcsqlcmd = lcsqlcmd + "and cc.status = 'ACTIVE' and ee.status = 'ACTIVE' and ff.status = 'ACTIVE' and gg.status = 'ACTIVE' ";
                    lcsqlcmd = lcsqlcmd + "and mm.scheme_code = bb.scheme_code ";
                    lcsqlcmd = lcsqlcmd + "and mm.branch_code = bb.branch_code ";
                    lcsqlcmd = lcsqlcmd + "and pp.scheme_code(+) = dd.scheme_code ";
                    // Filters are appended in the same order as in Share_Balance, before GROUP BY.
                    lcsqlcmd = lcsqlcmd + " " + lcSubbranchstr + lcSubbranchstrDealer;
                    lcsqlcmd = lcsqlcmd + " " + lcAccfilter;
                    // Lists every selected non-aggregate column. The bank subqueries also need
                    // tt.sub_acct_code, dd.scheme_code and bb.scheme_code to be here.
                    lcsqlcmd = lcsqlcmd + "group by aa.acct_operator_code, aa.acct_operator_name, bb.co_operator_name, mm.branch_code, mm.branch_name, cc.pan_number, cc.pan_exempted, bb.SSI_Number, pp.region_name, tt.sub_acct_code, dd.scheme_code, bb.scheme_code, gg.member_type, tt.company_code, ff.GL_code, bb.account_no, dd.account_no ";
                }

                // The adapter is stored on loLdcommon so the finally block can dispose it. Fill
                // runs the statement and creates one column per selected alias.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcsqlcmd, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loTemptable);

                // Both share operations go through this post-processing, which relies on the
                // column names common to their two statements.
                if (tcOperation == "Demat_Holding" || tcOperation == "Share_Balance")
                {
                    String l_AccountNo = String.Empty;
                    String l_ClientName = String.Empty;
                    String l_Pan_No = String.Empty;
                    String l_SSINo = String.Empty; 

                    // Each row's encrypted identity values are decrypted with mode 1. A DBNull
                    // value reads as an empty string through Convert.ToString before DecPwd trims
                    // it.
                    for (int i=0; i<= loTemptable.Rows.Count-1;i++)
                    {
                        l_AccountNo= DecPwd(Convert.ToString(loTemptable.Rows[i]["dpino"]), 1, loLdcommon);
                        l_ClientName = DecPwd(Convert.ToString(loTemptable.Rows[i]["ShareholderName"]), 1, loLdcommon);
                        l_Pan_No = DecPwd(Convert.ToString(loTemptable.Rows[i]["panno"]), 1, loLdcommon);
                        l_SSINo = DecPwd(Convert.ToString(loTemptable.Rows[i]["ssino"]), 1, loLdcommon);

                        // A null or empty result is stored as an empty string, and anything else
                        // is stored trimmed.
                        loTemptable.Rows[i]["account_no"] = String.IsNullOrEmpty(l_AccountNo) ? "" : l_AccountNo.Trim();
                        loTemptable.Rows[i]["client_name"] = String.IsNullOrEmpty(l_ClientName) ? "" : l_ClientName.Trim();
                        loTemptable.Rows[i]["pan_no"] = String.IsNullOrEmpty(l_Pan_No) ? "" : l_Pan_No.Trim();
                        loTemptable.Rows[i]["ssi_no"] = String.IsNullOrEmpty(l_SSINo) ? "" : l_SSINo.Trim();
                        l_AccountNo = String.Empty ;
                        l_ClientName = String.Empty;
                        l_Pan_No = String.Empty;
                        l_SSINo = String.Empty; 
                    }

                    // The source columns are removed only after every row has been read from them.
                    loTemptable.Columns.Remove("accno");
                    loTemptable.Columns.Remove("ShareholderName");
                    loTemptable.Columns.Remove("panno");
                    loTemptable.Columns.Remove("ssino");
                }

                // When the audit-log restriction and lbResCon both hold, Operator and
                // Demat_Holding rows are sorted by account_no; Share_Balance keeps the order the
                // database returned.
                if (loLdcommon.glRestrictAuditlogofLDBO && lbResCon)
                {
                    if (!tcOperation . Equals( "Share_Balance"))
                    {
                        // DefaultView.ToTable copies the rows in view order into a new table that
                        // replaces loTemptable, so the returned rows really are in sorted order.
                        loTemptable.DefaultView.Sort = "account_no";
                        loTemptable = loTemptable.DefaultView.ToTable();
                    }

                }

                // Every operation returns its table under this same name.
                loTemptable.TableName = "Demat";
                loDataset.Tables.Add(loTemptable);

                // On success gcErrormessage carries the row count rather than an error, so callers
                // read it on every outcome.
                loLdcommon.gcErrormessage ="No of Rows Fetched: " + loTemptable.Rows.Count;

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                lcsqlcmd = null;
                return loDataset;
            }


            catch (Exception e)
            {

                var lcLinenumber = string.Empty;
                // Only when the stack trace holds "line", digits and a space somewhere past its
                // start is the text from six characters after the first " line" up to the end of
                // the trace kept. Otherwise the line part stays empty.
                if (Regex.IsMatch(e.StackTrace, "line \\d+ "))
                {
                    if (Regex.Match(e.StackTrace, "line \\d+ ").Index > 0)
                    {
                        lcLinenumber = e.StackTrace.Substring(e.StackTrace.IndexOf(" line", 0) + 6);
                    }
                }
                // The message names this method through reflection and appends whatever line text
                // was found.
                loLdcommon.gcErrormessage = "Error: " + e.Message + Environment.NewLine + "Method name: " + MethodInfo.GetCurrentMethod().Name + " ErroLine: " + lcLinenumber;
                // The SQL built so far is logged together with the trace, so the statement that
                // failed can be read back.
                loLdcommon.WriteToErrorLog(MethodInfo.GetCurrentMethod().Name,e.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber," ",  lcsqlcmd);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // Every failure returns null; the cause is recorded only in gcErrormessage and the
                // error log.
                return null;
            }

            finally
            {
                // Runs after every return and exception in the try, including the early returns.
                // The adapter and the caller's connection are disposed, and both references on
                // loLdcommon are set to null.
                if (loLdcommon.moDataadapter != null)
                {
                    loLdcommon.moDataadapter.Dispose();
                }
                loLdcommon.moDataadapter = null;
                // The connection is disposed even when no query ran, so the next call needs a new
                // connection assigned to loLdcommon.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
        #endregion

        /// <summary>
        /// Doubles single quotes so the value stays a single SQL string literal: A'B becomes A''B.
        /// A null value passes through as null.
        /// </summary>
        private static string SqlEscape(string tcValue)
        {
            return tcValue == null ? null : tcValue.Replace("'", "''");
        }

        // Decrypts a value the back office stores encrypted: the same decryption as getAuditJournal's DecryptText.
        private string DecPwd(string tcValue, int tnMode, Ldcommon.ldclasslibrary loLdcommon)
        {
            // Trims before decrypting. A null tcValue throws here, but the values passed in
            // through Convert.ToString are never null.
            return DecryptText(tcValue.Trim(), tnMode, loLdcommon);
        }
    }
}
