/*
 * Two read-only audit queries fill a DataTable from Oracle, using the connection, firm number and
 * branch settings held on the shared ldclasslibrary object. Each method checks that the connection
 * is open and that a 64-bit OS is not running a 32-bit process. It then builds SQL text with a
 * list of named OracleParameters, runs it through an adapter parked on loLdcommon.moDataadapter,
 * and reports the row count in gcErrormessage. On any exception it logs the SQL, sets the message
 * and returns null. The finally block disposes both the adapter and gcConn and sets gcConn to
 * null, so callers must assign a fresh open connection before each call.
 */
namespace Auditreports
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.ComponentModel;
    using System.Runtime.CompilerServices;
    using System.Text.RegularExpressions;
    using Ldcommon;
    using Oracle.ManagedDataAccess.Client;
   using System.Reflection;
   using System.Data.Common;

    public partial class Audit : BLL.BllDisposable
    {
        #region Hawala audit
        
        /// <summary>
        /// Returns vouchers from jtvoucher whose debit or credit account is listed in
        /// property_lists under codename 'ACCTCODE' and codevalue 'OPENBAL', within the date range.
        /// tnIgnoreacctopname of 0 narrows the rows to the comma-separated tcAccountcode list, and
        /// tnAcctorOperator picks credit (1) or debit (anything else) as the column matched. Branch
        /// filters come from loLdcommon. gcConn must be non-null on entry.
        /// </summary>
        public DataTable getAuditOpeningBal(ldclasslibrary loLdcommon, DateTime tdAuditstartdate, DateTime tdAuditenddate, int tnAcctorOperator, string tcAccountcode, int tnIgnoreacctopname)
        {
            // Declared outside the try so the catch block can pass the SQL text to the error log.
            string lcComm = string.Empty;

            try
            {
                DataTable loDatatable = new DataTable();

                // This early return still runs the finally block, so even a closed connection is
                // disposed and gcConn is left null.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = ExecutionCodes.NoActiveConnection.GetStringValue();
                    return null;
                }

                // Only a 32-bit process on a 64-bit OS is rejected; a 32-bit OS passes this check.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = ExecutionCodes.Incompatible64Bit.GetStringValue();
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        return null;
                    }
                }

                // Parameters are collected in the order the filters are built, which differs from
                // their order in the final SQL; see the BindByName setting below.
                List<OracleParameter> loParams = new List<OracleParameter>();
                string lcBranchCondition = "";
                string lcBranchCodeCondition = "";
                // Branch filtering applies only when gcBranchid starts with "H" and is not
                // "H0001". A null gcBranchid adds no branch restriction, while an empty one makes
                // Substring throw and the method return null through the catch.
                if (!ReferenceEquals(loLdcommon.gcBranchid, null))
                {
                    if (loLdcommon.gcBranchid.Substring(0, 1) == "H")
                    {
                        if (loLdcommon.gcBranchid != "H0001")
                        {
                            // With gnSubho set to 1, the filter ORs together every sub-branch id
                            // in gaSubbranchho. Otherwise the else branch binds the single
                            // gcBranchcode.
                            if (loLdcommon.gnSubho == 1)
                            {
                                int i = 1;

                                lcBranchCondition = " and (";
                                i = 0;
                                // For gaSubbranchho ["B1","B2",""], this builds " and (a.branchid
                                // = :brho0 or a.branchid = :brho1)" and binds brho0 and brho1. The
                                // blank entry closes the bracket and stops the loop.
                                for (i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                                {
                                    lcBranchCondition = lcBranchCondition + "a.branchid = :brho" + i;
                                    loParams.Add(new OracleParameter("brho" + i, loLdcommon.gaSubbranchho[i]));
                                    // Looks one entry ahead so that " or " is written only when
                                    // another non-blank id follows. A blank id ends the list.
                                    if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
                                        {
                                            lcBranchCondition = lcBranchCondition + " or ";
                                        }
                                        else
                                        {
                                            lcBranchCondition = lcBranchCondition + ")";
                                            break;
                                        }
                                    }
                                }
                                // Closes the bracket when the loop ran to the end of the array
                                // without meeting a blank entry, for example ["B1","B2"].
                                if (!lcBranchCondition.EndsWith(")")) lcBranchCondition = lcBranchCondition + ")";

                                // One column is used for every code, chosen by precedence:
                                // famcode, then subfamcode, dealercode, TeamLeaderCode and
                                // IntroAuthCode. RelationshipCode is used when only
                                // gnRelationshipfilter is set. This filter exists only inside the
                                // gnSubho == 1 path.
                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1)
                                {
                                    i = 0;
                                    lcBranchCodeCondition = lcBranchCodeCondition + " and (";
                                    i = 0;
                                    for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                    {
                                        if (loLdcommon.gnFamilyfilter == 1)
                                            lcBranchCodeCondition = lcBranchCodeCondition + "  a.famcode= :brcode" + i;
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                            lcBranchCodeCondition = lcBranchCodeCondition + "  a.subfamcode= :brcode" + i;
                                        else if (loLdcommon.gnDealerfilter == 1)
                                            lcBranchCodeCondition = lcBranchCodeCondition + "  a.dealercode= :brcode" + i;
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                            lcBranchCodeCondition = lcBranchCodeCondition + "  a.TeamLeaderCode= :brcode" + i;
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                            lcBranchCodeCondition = lcBranchCodeCondition + "  a.IntroAuthCode= :brcode" + i;
                                        else
                                            lcBranchCodeCondition = lcBranchCodeCondition + "  a.RelationshipCode= :brcode" + i;
                                        loParams.Add(new OracleParameter("brcode" + i, loLdcommon.gaSubbranchcode[i]));

                                        // Same look-ahead and early close as the branch-id loop,
                                        // binding brcode0, brcode1 and so on.
                                        if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                            {
                                                lcBranchCodeCondition = lcBranchCodeCondition + " or ";
                                            }
                                            else
                                            {
                                                lcBranchCodeCondition = lcBranchCodeCondition + ")";
                                                break;
                                            }
                                        }
                                    }
                                    if (!lcBranchCodeCondition.EndsWith(")")) lcBranchCodeCondition = lcBranchCodeCondition + ")";
                                }
                            }
                            else
                            {
                                // Uses gcBranchcode, not gcBranchid, as the bound value.
                                lcBranchCondition = " and a.branchid = :branchcode";
                                loParams.Add(new OracleParameter("branchcode", loLdcommon.gcBranchcode));
                            }

                        }
                    }
                }

                string lcaccountCondition = string.Empty;
                // Each account is trimmed and bound separately. For example, "A1, B2" gives
                // ":acct0,:acct1" with the values "A1" and "B2". A null tcAccountcode throws in
                // Split and ends in the catch, and an empty string binds one empty value.
                if (tnIgnoreacctopname == 0)
                {
                    string[] laAccountcodes = tcAccountcode.Split(',');
                    string lcAccountList = string.Empty;
                    for (int j = 0; j < laAccountcodes.Length; j++)
                    {
                        if (j > 0)
                            lcAccountList = lcAccountList + ",";
                        lcAccountList = lcAccountList + ":acct" + j;
                        loParams.Add(new OracleParameter("acct" + j, laAccountcodes[j].Trim()));
                    }
                    if (tnAcctorOperator == 1)
                        lcaccountCondition = " and (a.cracctcode in (" + lcAccountList + "))";
                    else
                        lcaccountCondition = " and (a.dracctcode in (" + lcAccountList + "))";
                }
                // Debit and credit are split by which side of the voucher matched the OPENBAL
                // account. BaseAmount goes to that side, negated when reversal is nonzero, and the
                // other side gets 0.
                lcComm = " select a.TranDate,a.TranBasecode AS BASECODE,A.RevFlag,Modname,a.Trancode as ID ,Voucherno as Narration, ";
                lcComm = lcComm + " a.narration AS trnnarrate,(case when  a.dracctcode=property_lists.codevaluee then (case when a.reversal = 0 Then  A.BaseAmount else A.BaseAmount*-1 end) else 0 end) AS debit, ";
                lcComm = lcComm + " (case when  a.cracctcode=property_lists.codevaluee then (case when a.reversal = 0 Then  A.BaseAmount else A.BaseAmount*-1 end) else 0 end) AS credit, ";
                lcComm = lcComm + " Property_lists.codevaluee, ";
                lcComm = lcComm + " PROPERTY_LISTS.CODEVALUE AS PropValue, ";
                lcComm = lcComm + " (select count(1) from onlacttran where bascode='AU' and vouchercode=a.vouchercode) as verifyVouCnt ,property_lists.codevalue ";
                // A voucher matches a property row when either its debit or its credit account
                // equals codevaluee, so one voucher can appear once for each matching property
                // row.
                lcComm = lcComm + " from property_lists left join jtvoucher a on (a.dracctcode=property_lists.codevaluee or a.cracctcode=property_lists.codevaluee) ";
                // Keeps only unreversed rows and leaves out journal modules and the four listed
                // module names, compared in lower case.
                lcComm = lcComm + " WHERE 1=1 and property_lists.codename='ACCTCODE' and property_lists.codevalue='OPENBAL' AND A.REVERSAL=0 AND A.REVFLAG=0  ";
                lcComm = lcComm + " and a.modname not like 'Journal%' and lower(a.MODNAME) not in ('transaction','nostro transfer','cash flow','order pass') ";
                // Rows tagged with firm 0 are included together with rows for the caller's firm.
                lcComm = lcComm + " and a.excfirmcode in  (0,:firmno";
                loParams.Add(new OracleParameter("firmno", loLdcommon.gcFirmnumber));
                // Dates are written into the SQL as invariant dd-MM-yyyy literals, so the time of
                // day in the arguments is dropped. BETWEEN includes both end dates.
                lcComm = lcComm + ") and a.trandate between to_date('" + tdAuditstartdate.ToString("dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "','dd-mm-yyyy')";
                lcComm = lcComm + " and to_date('" + tdAuditenddate.ToString("dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "','dd-mm-yyyy')";
                // The account, branch and code filters are appended in that order, and each is
                // empty when its case does not apply.
                lcComm = lcComm + " " + lcaccountCondition + lcBranchCondition + lcBranchCodeCondition;
                lcComm = lcComm + " order by Break_opt,a.trandate,a.trantime";

                OracleDataAdapter loAdapter = new  OracleDataAdapter(lcComm, loLdcommon.gcConn);
                // Binding by name is required here. firmno is added to loParams last but appears
                // first in the SQL, so binding by position would pair values with the wrong
                // placeholders.
                loAdapter.SelectCommand.BindByName = true;
                loAdapter.SelectCommand.Parameters.AddRange(loParams.ToArray());
                // The adapter is stored on the shared object so the finally block can dispose it
                // on every exit path.
                loLdcommon.moDataadapter = loAdapter;

                loLdcommon.moDataadapter.Fill(loDatatable);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                lcComm = null;
                // On success, gcErrormessage carries a row-count message rather than an error.
                loLdcommon.gcErrormessage = "Audit records found : " + loDatatable.Rows.Count.ToString();
                return loDatatable;
            }
            catch (Exception er)
            {
                string lcErrPosition = string.Empty;
                // The error position is taken from the stack trace starting six characters after
                // the first " in ", but only when " line" appears after its first character.
                if (Regex.IsMatch(er.StackTrace, " line"))
                {
                    if (Regex.Match(er.StackTrace, " line").Index > 0) { lcErrPosition = er.StackTrace.Substring(((er.StackTrace.IndexOf(" in ", 0))) + 6); }
                }
                loLdcommon.gcErrormessage = "Error occured in : " + er.Message + Environment.NewLine + "Method Name: " + MethodBase.GetCurrentMethod().Name + "\nError position : " + lcErrPosition;
                // The logged SQL is whatever lcComm held when the failure happened. That is null
                // if the failure came after the fill, since lcComm is cleared there.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, er.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "", lcComm);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                return null;
            }
            finally
            {
                // Runs after every return, including the early ones, and disposes the caller's
                // connection unconditionally.
                if (loLdcommon.moDataadapter != null)
                    loLdcommon.moDataadapter.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }

        /// <summary>
        /// Returns houvertran rows tagged 'AC' for the firm and date range, joined to appvariable
        /// by module name, with amounts spread into debit and credit column sets. A non-blank
        /// tcOperator limits the rows to one branchcode. The same connection preconditions and
        /// cleanup apply as in the opening-balance query.
        /// </summary>
        public DataTable getAuditHavala(DateTime tdAuditstartdate, DateTime tdAuditenddate, string tcOperator, ldclasslibrary loLdcommon)
        {
            string lcComm = string.Empty;

            try
            {
                DataTable loDatatable = new DataTable();

                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = ExecutionCodes.NoActiveConnection.GetStringValue();
                    return null;
                }

                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = ExecutionCodes.Incompatible64Bit.GetStringValue();
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        return null;
                    }
                }

                List<OracleParameter> loParams = new List<OracleParameter>();
                string lcOperatorCondition = String.Empty;

                // A null tcOperator throws here and returns null through the catch. The whole
                // untrimmed string is bound as a single value, so "B1,B2" matches only a
                // branchcode equal to that text.
                if (tcOperator.Trim() != string.Empty)
                {
                    lcOperatorCondition = lcOperatorCondition + " and (branchcode in (:oper))";
                    loParams.Add(new OracleParameter("oper", tcOperator));
                }
                else
                {
                    lcOperatorCondition = "";
                }

                lcComm = " select a.empcode as ReferenceNumber ,a.branchcode as branchcode, a.acctcode , A.ACCTOPNAME, A.BANKNAME, ";
                // When OPER_FLG is 'M', the debit, debitinOpen, debitinClose and debitinNex
                // columns receive the amount. When it is 'D', the credit columns do. Any other
                // flag gives 0 in all of them. The amount is LFEAMOUNT for account 'HVLFE' and
                // BASEAMOUNT otherwise.
                lcComm = lcComm + " a.debit, a.open as AmountInOpen, a.close as AmountInClose, a.nex as AmountInNEX,a.narration,CASE WHEN B.OPER_FLG='M' THEN (CASE WHEN A.ACCTCODE='HVLFE' THEN A.LFEAMOUNT ELSE A.BASEAMOUNT END)   ";
                lcComm = lcComm + "  else 0 END as debitinOpen,CASE  WHEN B.OPER_FLG='M' THEN (CASE WHEN A.ACCTCODE='HVLFE' THEN A.LFEAMOUNT ELSE A.BASEAMOUNT END) else 0 END as debitinClose, CASE when B.OPER_FLG='M' THEN (CASE WHEN A.ACCTCODE='HVLFE' THEN A.LFEAMOUNT ELSE A.BASEAMOUNT END)  ";
                lcComm = lcComm + " else 0 END as debitinNex,Case WHEN B.OPER_FLG='D' THEN (CASE WHEN A.ACCTCODE='HVLFE' THEN A.LFEAMOUNT ELSE A.BASEAMOUNT END) else 0 END  as credit,Case WHEN B.OPER_FLG='D' THEN (CASE WHEN A.ACCTCODE='HVLFE' THEN A.LFEAMOUNT ELSE A.BASEAMOUNT END) else 0 end as creditinOpen, ";
                lcComm = lcComm + " CASE WHEN B.OPER_FLG='D' THEN (CASE WHEN A.ACCTCODE='HVLFE' THEN A.LFEAMOUNT ELSE A.BASEAMOUNT END) else 0 END as creditinClose,CASE WHEN B.OPER_FLG='D' THEN (CASE WHEN A.ACCTCODE='HVLFE' THEN A.LFEAMOUNT ELSE A.BASEAMOUNT END) else 0 END as creditinNex, ";
                // Fixed values give these rows basecode 'HVD' and an ID of 'HAW/' plus the
                // trancode, so trancode 123 becomes 'HAW/123'.
                lcComm = lcComm + " 'HVD' BASECODE,A.TRANDATE,A.MODNAME,'HAW/'||A.TRANCODE as ID,'-' AS TRNNARRATE, ";
                lcComm = lcComm + " (select count(1) from onlacttran where bascode='AU' and vouchercode=a.vouchercode) as verifyVouCnt, ";
                // Blank placeholder columns, with containerno holding acctcode, give the result a
                // fixed set of column names regardless of the source table.
                lcComm = lcComm + "' ' as storiescode,' ' as storiesname,' ' as vesselcode,' ' as vesselname,' ' as orderno,' ' as poln,' ' as pod,' ' as detention,' ' as demurrage ";
                lcComm = lcComm + ",  a.acctcode as containerno,' ' as Category,' ' as Type,' ' as weight,' ' as Found,' ' as Status,' ' as bookingCode,' ' as bookingName, ";
                lcComm = lcComm + "' ' as sisuiid,' ' as shipcode,' ' as shipname,' ' as blno ";
                lcComm = lcComm + " from houvertran A  ";
                // The inner join drops transactions whose modname has no row in appvariable, and
                // it repeats a transaction for each matching appvariable row.
                lcComm = lcComm + " join appvariable b on a.modname=b.modname ";
                lcComm = lcComm + " WHERE 1=1 AND A.REVERSAL=0 AND A.REVFLAG=0 ";
                lcComm = lcComm + " and a.excfirmcode in  (0,:firmno";
                loParams.Add(new OracleParameter("firmno", loLdcommon.gcFirmnumber));
                lcComm = lcComm + ") and a.tagcode='AC' ";
                lcComm = lcComm + " and a.trandate between to_date('" + tdAuditstartdate.ToString("dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "','dd-mm-yyyy')";
                lcComm = lcComm + " and to_date('" + tdAuditenddate.ToString("dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "','dd-mm-yyyy')" + lcOperatorCondition;
                // Unlike the opening-balance query, this one sorts newest first within each
                // BREAK_OPT group, with VERNAME as the last tie-breaker.
                lcComm = lcComm + " order by BREAK_OPT,A.TRANDATE desc,A.TRANTIME desc,A.VERNAME ";

                OracleDataAdapter loAdapter = new  OracleDataAdapter(lcComm, loLdcommon.gcConn);
                // Named binding keeps firmno and oper matched to their placeholders regardless of
                // the order they were added.
                loAdapter.SelectCommand.BindByName = true;
                loAdapter.SelectCommand.Parameters.AddRange(loParams.ToArray());
                loLdcommon.moDataadapter = loAdapter;

                loLdcommon.moDataadapter.Fill(loDatatable);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                lcComm = null;
                // The count message replaces any earlier message, just as it does in
                // getAuditOpeningBal.
                loLdcommon.gcErrormessage = "Audit records found : " + loDatatable.Rows.Count.ToString();
                return loDatatable;
            }
            catch (Exception er)
            {
                string lcErrPosition = string.Empty;
                if (Regex.IsMatch(er.StackTrace, " line"))
                {
                    if (Regex.Match(er.StackTrace, " line").Index > 0) { lcErrPosition = er.StackTrace.Substring(((er.StackTrace.IndexOf(" in ", 0))) + 6); }
                }
                loLdcommon.gcErrormessage = "Error occured in : " + er.Message + Environment.NewLine + "Method Name: " + MethodBase.GetCurrentMethod().Name + "\nError position : " + lcErrPosition;
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, er.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "", lcComm);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                return null;
            }
            finally
            {
                if (loLdcommon.moDataadapter != null)
                    loLdcommon.moDataadapter.Dispose();
                loLdcommon.moDataadapter = null;
                // After this, loLdcommon.gcConn is null, so any later call on the shared object
                // must receive a new open connection first.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
        #endregion 
    }
}
