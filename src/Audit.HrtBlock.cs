/*
 * Runs two Oracle audit reports and starts background audit inserts, all through the shared state
 * on an ldclasslibrary object: its open connection gcConn, the data adapter slot moDataadapter and
 * the status text gcErrormessage. Each report method first checks that gcConn is open and that a
 * 64-bit OS isn't running a 32-bit process. It then builds the SQL text with the firm number,
 * dates and branch or operator filters, fills a table, and reports the row count in
 * gcErrormessage. On an exception it logs through WriteToErrorLog and returns null. Every exit
 * runs the finally block, which disposes the adapter and the connection and sets both to null, so
 * a caller needs a fresh open connection on loLdcommon before each call.
 */
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using Ldcommon;
using BLL;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Threading.Tasks;


namespace Auditreports
{
    public partial class Audit : BllDisposable
    {
        /// <summary>
        /// Builds one aggregate query over firm_brok_pnl and returns it as a DataSet holding a
        /// single table named "Audit". The select list has only aggregates and no GROUP BY, so the
        /// result is one row whose columns join the values of every matched record. On any failure
        /// it returns null, with the reason in gcErrormessage.
        /// </summary>
        public  DataSet getHrtBlockAudit(ldclasslibrary loLdcommon, DateTime tdHrtBlockStartdate, DateTime tdHrtBlockEnddate, int tnAcctorOperator, string tcAccountcode, int tnIgnoreacctopname)
        {
            string lcSqlstring = string.Empty;
            DataSet loDataset = new DataSet();
            try
            {
                if (loLdcommon.gcConn.State != ConnectionState.Open)      //Connection should be open for this operation
                {
                    // Even this early return passes through the finally block, so the connection
                    // is disposed and gcConn is left null.
                    loLdcommon.gcErrormessage = "Database not connected";
                    return null;
                }
                // Only a 32-bit process on a 64-bit OS is refused; on a 32-bit OS the check is
                // skipped.
                if (Environment.Is64BitOperatingSystem)
                {
                    switch (Environment.Is64BitProcess)
                    {
                        case false:
                            loLdcommon.gcErrormessage = "Run time architecture error...";
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                            {
                                loLdcommon.gcConn.Close();
                            }
                            return null;
                        default:
                            break;
                    }
                }
                string lcCommand = "";
                string lcFilter = "";
                // Branch scoping applies only when gcBranchid is set, starts with "A" and isn't
                // "AAA". An empty gcBranchid makes Substring throw, so the catch logs it and null
                // is returned.
                if (!(loLdcommon.gcBranchid == null))
                {
                    if (loLdcommon.gcBranchid.Substring(0, 1) == "A")
                    {
                        if (!(loLdcommon.gcBranchid == "AAA"))
                        {
                            // With gnSubho set, the IN list comes from gaSubbranchho. Otherwise a
                            // single equality is used, comparing a.Branchid with gcBranchcode.
                            if (loLdcommon.gnSubho == 1)
                            {
                                int lnI = 1;
                                lcCommand = " and  a.Branchid in (";
                                for (lnI = 0; lnI <= loLdcommon.gaSubbranchho.Length - 1; lnI++)
                                {
                                    lcCommand = lcCommand + " '" + loLdcommon.gaSubbranchho[lnI] + "'";
                                    if (lnI + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[lnI + 1].Trim() != string.Empty)
                                        {
                                            lcCommand = lcCommand + " " + ",";
                                            continue;
                                        }

                                        lcCommand = lcCommand + ",' '" + ")";
                                        break;
                                    }
                                }
                                if (!lcCommand.EndsWith(")")) lcCommand = lcCommand + ")";

                                // This sub-branch filter is built only inside the gnSubho case.
                                // The column comes from the first set flag in the order shown, and
                                // family and sub-family both use f.guardianlinkcode. Because the
                                // outer test needs at least one flag, the final else is reached
                                // only when gnRelationshipfilter alone is set.
                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1)
                                {
                                    lnI = 0;
                                    lcFilter = lcFilter + " and ( ";
                                    for (lnI = 0; lnI <= loLdcommon.gaSubbranchcode.Length - 1; lnI++)
                                    {
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcFilter = lcFilter + " f.guardianlinkcode" + " ='" + loLdcommon.gaSubbranchcode[lnI] + "'";

                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcFilter = lcFilter + " f.guardianlinkcode" + " ='" + loLdcommon.gaSubbranchcode[lnI] + "'";

                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcFilter = lcFilter + " e.subdealbranch" + " ='" + loLdcommon.gaSubbranchcode[lnI] + "'";

                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcFilter = lcFilter + " e.Team_Tl" + " ='" + loLdcommon.gaSubbranchcode[lnI] + "'";

                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcFilter = lcFilter + " e.Introducersubbran" + " ='" + loLdcommon.gaSubbranchcode[lnI] + "'";

                                        }
                                        else
                                        {
                                            lcFilter = lcFilter + " f.secguardianlinkcode" + " ='" + loLdcommon.gaSubbranchcode[lnI] + "'";

                                        }
                                        if (lnI + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {

                                            if (loLdcommon.gaSubbranchcode[lnI + 1].Trim() != string.Empty)
                                            {
                                                lcFilter = lcFilter + " " + "or";
                                            }
                                            else
                                            {
                                                lcFilter = lcFilter + ")";
                                                break;
                                            }
                                        }
                                    }
                                    if (!lcFilter.EndsWith(")")) lcFilter = lcFilter + ")";
                                }
                            }
                            else
                            {
                                lcCommand = " and  a.Branchid='" + loLdcommon.gcBranchcode + "'";
                            }
                        }
                    }
                }

                DataTable loDt = new DataTable();
                string lcAccountfilter = string.Empty;
                string lcAccountcode = null;
                // The account filter is used only when tnIgnoreacctopname is 0. A tnAcctorOperator
                // of 1 matches accountcode and any other value matches modified_user, with spaces
                // removed from both sides, so "AB 12" matches "AB12". A null tcAccountcode makes
                // Replace throw, which leads to the catch.
                if (tnIgnoreacctopname == 0)
                {
                    if (tnAcctorOperator == 1)
                    {
                        lcAccountcode = tcAccountcode.Replace(" ", string.Empty);
                        lcAccountfilter = " and ( Replace(a.accountcode,' ','') = :accountcode )";
                    }
                    else
                    {
                        lcAccountcode = tcAccountcode.Replace(" ", string.Empty);
                        lcAccountfilter = " and ( Replace(a.modified_user,' ','') = :accountcode )";
                    }
                }
                // Currency, account_family and account_dealer are outer-joined with (+), so a
                // record is still included without a match in them. The listagg columns join with
                // '!', except amount, which uses '*', and they are ordered by currencytype. Each
                // String2_Agg call is given '!' as well.
                lcSqlstring = " select  /*+ RULE */ listagg(v.currencyprefix||amount,'*') within group ( order by a.currencytype) as amount " +
                    "                   ,String2_Agg(CASE WHEN v.currencyprefix is null THEN v.currencyprefix else to_char(nvl(a.currencytype,1))end,'!') as currencyid  " +
                    "                   ,String2_Agg(a.alreadyterminated,'!')  " +
                    "                   as alreadyterminated1 " +
                    "                   ,String2_Agg(a.runningcontract,'!')  as runningcontract " +
                    "                   ,String2_Agg(a.voiceconfirmation,'!')  as voiceconfirmation1 " +
                    "                   ,String2_Agg(a.Alreadyupdated ,'!')  as alreadyupdated " +
                    "                   ,String2_Agg(a.Disableprint,'!')  as disableprint2 " +
                    "                   ,String2_Agg(a.chargehalf,'!')          " +
                    "                   as chargehalf " +
                    "                    ,String2_Agg(a.visablepnl,'!')  as visablepnl2 " +
                    "                   ,String2_Agg( decode(a.settlementpbdate ,null,'N','Y'),'!') as cpbsettledflag1 " +
                    "                   ,String2_Agg( a.currencytype ,'!') as currencytype " +
                    "                   ,listagg( getvalues(a.pnlid),'!') within group (order by a.currencytype)  as pnl " +
                    "                   ,listagg( getvalues(a.txnnumber),'!') within group (order by a.currencytype)  as txnnumber " +
                    "                   ,listagg(getvalues(a.openrate),'!') within group (order by a.currencytype)  as openrate " +
                    "                   ,listagg( getvalues( a.QTY),'!') within group (order by a.currencytype)  as qty " +
                    "                   ,String2_Agg(a.writonid,'!') as writonid " +
                    "                         ,listagg( getvalues(write_on_amt ),'!') within group (order by a.currencytype)   as write_on_amt " +
                    "                    ,String2_Agg(a.pnlsettledid,'!') as pnlsettledid " +
                    "                   ,String2_Agg( getvalues(a.premiumfinanceinterest),'!')  as premiumfinanceinterest " +
                    "                   ,String2_Agg(a.premiumfinanceflag ,'!')  as premiumfinanceflag " +
                    "                   ,String2_Agg( getvalues(  a.cpbsettle )  ,'!')  as cpbsettle " +
                    "                        ,listagg( getvalues( a.profit_on_amt ) ,'!') within group (order by a.currencytype)   as profit_on_amt " +
                    "                   ,String2_Agg( getvalues(a.charges) ,'!')  as charges " +
                    "                  ,String2_Agg(a.ClientSide,'!') as ClientSide  " +
                    "                   ,String2_Agg( getvalues(a.lienpledgeid),'!')  as lienpledgeid " +
                    "                   ,listagg( getvalues(a.lienpledgerelease) ,'!') within group (order by a.currencytype)  as lienpledgerelease " +
                    "                                      ,listagg( getvalues(a.modifieddate) ,'!') within group (order by a.currencytype)   as modifieddate " +
                    "                   ,String2_Agg(a.modified_user ,'!')  as modified_user " +
                    "                   ,String2_Agg(a.source_country ,'!')  as source_country " +
                    "                   ,String2_Agg( a.source_terminal,'!')  as source_terminal " +
                    "                   ,String2_Agg( a.source_name,'!')  as source_name " +
                    "                   ,String2_Agg( replace(a.source_ipaddress,'.','][') ,'!')  as source_ipaddress " +
                    "                   ,String2_Agg( a.source_realipaddress,'!')  as source_realipaddress " +
                    "                   ,String2_Agg( decode(a.source_usb_machineid,null,'NONE','USBA'),'!')  as source_usb " +
                    "                   ,listagg( getvalues(a.source_usb_machineid) ,'!') within group (order by a.currencytype)  as source_usb_machineid " +
                    "                  ,String2_Agg(a.auditcid,'!') as auditcid " +
                    "                  ,String2_Agg(casewhenapprove(a.approved) ,'!') as approved " +
                    "                   ,String2_Agg(name(a.approved_user),'!')  as approved_user " +
                    "                  ,String2_Agg(nvl(to_char(a.approved_date,'dd-Mon-yy HH24:MI:SS'),' '),'!') as approved_date " +
                    "                  ,String2_Agg(BINARYBASE64(a.BROKERDEVICEID),'!') as BROKERDEVICEID " +
                    "                 from firm_brok_pnl a  ,currency v ,account_family f ,account_dealer e  where a.currencytype=v.currencyid(+) " +
                    " and a.firmnumber=f.firmnumber(+) and a.accountcode=f.accountcode(+) and a.firmnumber=e.firmnumber(+) and a.accountcode=e.accountcode(+) " +
                    " and a.hedgeroundturnflag='F'  ";
                // The firm number and the dates are written into the text as literals; the dates
                // use dd-MMM-yyyy with the current culture's month names.
                lcSqlstring = lcSqlstring + " and a.firmnumber='" + loLdcommon.gcFirmnumber + "' ";
                // A record qualifies when its vip_startdate..vip_enddate range overlaps the
                // requested one. With a request of 01-Jan..31-Jan, a record from 15-Dec to 05-Jan
                // matches the first test and one from 10-Jan to 20-Feb matches the third.
                lcSqlstring = lcSqlstring + "              and ('" + tdHrtBlockStartdate.ToString("dd-MMM-yyyy") + "' between vip_startdate and vip_enddate ";
                lcSqlstring = lcSqlstring + "                  or  '" + tdHrtBlockEnddate.ToString("dd-MMM-yyyy") + "' between vip_startdate and vip_enddate ";
                lcSqlstring = lcSqlstring + "                  or  vip_startdate between '" + tdHrtBlockStartdate.ToString("dd-MMM-yyyy") + "' and '" + tdHrtBlockEnddate.ToString("dd-MMM-yyyy") + "' ";
                // The ")" closes the date group before the optional account, branch and sub-branch
                // filters are ANDed on.
                lcSqlstring = lcSqlstring + ")" + lcAccountfilter + lcCommand + lcFilter;
                // Keeps only records whose trade month is loaded for the same firm, with load_flag
                // compared case-insensitively.
                lcSqlstring += " and exists (\n select trademonth from cdtmonth where firmnumber=a.firmnumber and upper(load_flag)='Y' and trademonth = a.trademonth) ";
                // Keeps only the smallest auditid in each firmnumber, txnnumber and sequence_no
                // group of firm_brok_audit.
                lcSqlstring += "                 and a.auditid in (select  /*+ INDEX(firm_brok_audit CPTY_AUDIT_FIRMNUMBER) */ min(auditid) " +
                    "                       from firm_brok_audit group by firmnumber,txnnumber,sequence_no)";
                lcSqlstring += " and a.chargehalf='N'";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstring, loLdcommon.gcConn);
                if (lcAccountcode != null)
                {
                    loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("accountcode", lcAccountcode));
                }
                loLdcommon.moDataadapter.Fill(loDt);
                // The table name is set before the table is added, so callers can find it as
                // "Audit".
                loDt.TableName = "Audit";
                loDataset.Tables.Add(loDt);
                lcSqlstring = null;
                loLdcommon.gcErrormessage = "Records retrieved:" + loDt.Rows.Count.ToString();
                // The connection is closed here and then disposed again in finally.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return loDataset;
            }
            catch (Exception loEx)
            {
                string lcLinenumber = string.Empty;
                // A line marker is extracted only when "Program line " occurs after the start of
                // the stack trace. The rest of the trace from six characters into the marker is
                // taken; otherwise lcLinenumber stays empty.
                if (Regex.IsMatch(loEx.StackTrace, "Program line "))
                {
                    if (Regex.Match(loEx.StackTrace, "Program line ").Index > 0)
                    {
                        lcLinenumber = loEx.StackTrace.Substring(loEx.StackTrace.IndexOf("Program line ", 0) + 6);
                    }
                }
                loLdcommon.gcErrormessage = "Error executing " + loEx.Message + Environment.NewLine + "Check ErrorLog for additional details in " + MethodBase.GetCurrentMethod().Name + ": " + lcLinenumber;
                // lcSqlstring holds whatever query text was built before the failure, or an empty
                // string if the failure came first.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loEx.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, ")", lcSqlstring);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // Runs on every exit, including the early returns and the catch. Because gcConn is
                // disposed and set to null here, the next call on the same loLdcommon needs a new
                // connection.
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
        /// Returns delbrok_audit rows for the firm whose TXNDATE day falls between the two dates,
        /// optionally limited to operators, with lookups outer-joined in. On failure it returns
        /// null, with the reason in gcErrormessage.
        /// </summary>
        public DataTable getAuditDelBrokDevice(DateTime tdStartdate, DateTime tdEnddate, int tnSelectioncriteria, string tcOperator, ldclasslibrary loLdcommon)
        {
            string lcSqlstring = string.Empty;
            try
            {
                if (loLdcommon.gcConn.State != ConnectionState.Open)      //Connection should be open for this operation
                {
                    loLdcommon.gcErrormessage = "Database not connected";
                    return null;
                }
                if (Environment.Is64BitOperatingSystem)
                {
                    switch (Environment.Is64BitProcess)
                    {
                        case false:
                            loLdcommon.gcErrormessage = "Run time architecture error...";
                            if (loLdcommon.gcConn.State == ConnectionState.Open)
                            {
                                loLdcommon.gcConn.Close();
                            }
                            return null;
                        default:
                            break;
                    }
                }
                string lcOperatorfilter = string.Empty;
                string[] laOperator = tcOperator.Trim() != string.Empty ? tcOperator.Replace(" ", string.Empty).Split(',') : new string[0];
                string lcOperatorbinds = string.Empty;
                for (int lnOperator = 0; lnOperator < laOperator.Length; lnOperator++) lcOperatorbinds += (lnOperator == 0 ? ":op" : ",:op") + lnOperator;
                if (tcOperator.Trim() != string.Empty) { lcOperatorfilter += " and  BROKERNUMBERProd_1 in (" + lcOperatorbinds + ")"; lcOperatorfilter += " or BROKERNUMBERev_1 in(" + lcOperatorbinds + "))"; }
                else { lcOperatorfilter = ")"; }

                // TRADEDIRECTION is inverted when PNLID is negative: PNLID -5 with 'S' gives 'B',
                // and with any other value gives 'S'. For trade method 'MAR', ORDERTYPE is the
                // market status text instead of the order type. TRIGGERPRICE falls back to
                // stopdistance when triggerprice is null.
                lcSqlstring = " SELECT a.crossguid," +
                          " nvl(b.DESCRIPTION,' ') AS ORDERSTATUS," +
                          " nvl(c.FORMTYPEDESCRIPTION,' ') AS FORMTYPE," +
                          " TO_CHAR(a.FORMSUBMITTEDTIME,'DD-MON-YYYY HH:MI')  AS FORMSUBMITTEDTIME," +
                          " TO_CHAR(a.ORDERDATE,'DD-MON-YYYY HH:MI')  AS ORDERDATE," +
                          " a.FORMUSERID," +
                          " a.AUSTRACID," +
                          " a.ORDERNO," +
                          " a.USERID," +
                          " a.BROKERNUMBERPROD_1," +
                          " NVL(d.BROKERNAME,' ')," +
                          " NVL(TO_CHAR(a.AUTHORIZEDTIMEOPERPROD_1),' ')," +
                          " NVL(Overridden(a.OVERRIDDENPROD_1),' ')," +
                          " a.BROKERNUMBEREV_1," +
                          " NVL(e.BROKERNAME,' '),' '," +
                          " NVL(TO_CHAR(a.AUTHORIZEDTIMEOPEREV_1),' ')," +
                          " NVL(Overridden(a.OVERRIDDENEV_1),' ')," +
                          " NVL(TO_CHAR(a.PNLID),' ')," +
                          " NVL(TO_CHAR(a.TERMINALNUMBER),' ')," +
                          " NVL(TO_CHAR(a.CLIENTNUMBER),' ')," +
                          " NVL(f.NAME,' ')," +
                          " NVL(STATUS(a.CUSTOMERSTATUS),' ')," +
                          " NVL(STATUS(a.IBSTATUS),' ')," +
                          " NVL(l.COUNTRY,' ')," +
                          " NVL(TO_CHAR(a.TRADEDATE,'DD-MON-YYYY HH24:MI:SS'),' ')," +
                          " NVL(TO_CHAR(a.SETTLEMENTPBDATE,'DD-MON-YYYY'),' ')," +
                          " NVL(a.BRANCHCODE,' ')," +
                          " NVL(a.TRADEMONTH,' ')," +
                          " NVL(a.CURRENCYTYPE,' ')," +
                          " NVL(h.BROKERNAME,' ')," +
                          " TO_CHAR(a.TXNNUMBER) AS TXNNUMBER," +
                          " NVL(i.RICCODE,' ')," +
                          " a.BRANCHIDPROD_1," +
                          " a.BRANCHIDEV_1," +
                          " a.BRANCHID1," +
                          " a.BRANCHID2," +
                          " case when a.trademethodprod_2 = 'MAR' then nvl(j.dealtypedesc,' ') else ' ' end as dealtypedesc, " +
                          " nvl(CASE WHEN a.PNLID < 0 THEN    CASE WHEN a.TRADEDIRECTION = 'S' THEN    'B' ELSE    'S' END ELSE    a.TRADEDIRECTION END,' ') AS TRADEDIRECTION, " +
                          " nvl(a.CONTRACTLOT,' ') AS CONTRACTLOT, " +
                          " nvl(a.COSTPRICE,' ') AS COSTPRICE, " +
                          " NVL(nvl(triggerprice,stopdistance),' ') AS TRIGGERPRICE," +
                          " case when trademethodprod_2!='MAR' then NVL(TO_CHAR(a.ORDERTYPE),' ') else nvl(m.MARKETSTATUS,' ') end ORDERTYPE, " +
                          " nvl(TO_CHAR(a.REMARKS),' ') AS REMARKS, " +
                          " NVL(k.BROKERNAME,' ')as BROKERNAME, " +
                          " nvl(a.PRODVERSION,' ') AS PRODVERSION, nvl(a.EVVERSION,' ') AS EVVERSION, " +
                          " nvl(BinaryBase64(a.BROKERDEVICEID),' ') as BROKERDEVICEID from delbrok_audit a	   " +
                          " LEFT OUTER JOIN ORDERSTATUS b ON a.ORDERSTATUS=b.ORDERSTATUS " +
                          " LEFT OUTER JOIN FORMTYPE c ON a.FORMTYPE=c.FORMTYPE " +
                          " LEFT OUTER JOIN firm_broker d ON a.firmnumber=d.firmnumber and a.BROKERNUMBERPROD_1 = d.BROKERNUMBER " +
                          " LEFT OUTER JOIN firm_broker e ON a.firmnumber=e.firmnumber and a.BROKERNUMBEREV_1 = e.BROKERNUMBER " +
                          " LEFT OUTER JOIN IBLOGIN f ON a.firmnumber=f.firmnumber and a.CUSTOMERID = f.CUSTOMERID " +
                          " LEFT OUTER JOIN COUNTRYRELEVANCE l ON a.DELIVERINGCOUNTRY=l.COUNTRYID " +
                          " LEFT OUTER JOIN firm_broker h ON a.firmnumber=h.firmnumber and a.APPROVED_USER = h.BROKERNUMBER " +
                          " LEFT OUTER JOIN RICMASTER i ON a.RICCODE = i.RICCODE " +
                          " LEFT OUTER JOIN dealtype j ON a.dealtype = j.dealtype " +
                          " LEFT OUTER JOIN firm_broker k ON a.firmnumber=k.firmnumber and a.BROKERNUMBERBATCH = k.BROKERNUMBER " +
                          " LEFT OUTER JOIN MarketStatus m ON a.trademethod = m.Marketstatusid";
                lcSqlstring = lcSqlstring + " WHERE (1=1 " + lcOperatorfilter;
                lcSqlstring = lcSqlstring + " and a.FIRMNUMBER='" + loLdcommon.gcFirmnumber + "'";
                // The trunc comparisons make both bounds whole days, inclusive. The subquery
                // repeats the firm and date range and keeps the smallest auditid per FIRMNUMBER
                // and TXNNUMBER, so each transaction appears once, as its earliest audit in the
                // window.
                lcSqlstring = lcSqlstring + " and trunc(a.TXNDATE) between '" + tdStartdate.ToString("dd-MMM-yyyy") + "'";
                lcSqlstring = lcSqlstring + " and '" + tdEnddate.ToString("dd-MMM-yyyy") +
                          "' and a.auditid in(select  /*+ INDEX(delbrok_audit DELBROK_AUDIT_FIRMNUMBER) */ min(auditid) " +
                          "   from DELBROK_AUDIT where FIRMNUMBER=a.FIRMNUMBER";
                lcSqlstring = lcSqlstring + " and trunc(TXNDATE) between '" + tdStartdate.ToString("dd-MMM-yyyy") + "'";
                lcSqlstring = lcSqlstring + " and '" + tdEnddate.ToString("dd-MMM-yyyy") + "' group by FIRMNUMBER,TXNNUMBER";
                lcSqlstring += ")";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlstring, loLdcommon.gcConn);
                // Named binding is needed because each :opN placeholder appears twice in the text,
                // once for each broker column, while each parameter is added only once.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                for (int lnOperator = 0; lnOperator < laOperator.Length; lnOperator++)
                {
                    loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("op" + lnOperator, laOperator[lnOperator]));
                }
                DataTable loDt = new DataTable();
                loLdcommon.moDataadapter.Fill(loDt);
                // The connection is closed before the row count is reported, and finally disposes
                // it.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                lcSqlstring = null;
                loLdcommon.gcErrormessage = "Records retrieved:" + loDt.Rows.Count.ToString();
                return loDt;
            }
            catch (Exception loEx)
            {
                string lcLinenumber = string.Empty;
                // Uses the same line extraction and logging as getHrtBlockAudit, with this
                // method's name.
                if (Regex.IsMatch(loEx.StackTrace, "Program line "))
                {
                    if (Regex.Match(loEx.StackTrace, "Program line ").Index > 0)
                    {
                        lcLinenumber = loEx.StackTrace.Substring(loEx.StackTrace.IndexOf("Program line ", 0) + 6);
                    }
                }
                loLdcommon.gcErrormessage = "Error executing " + loEx.Message + Environment.NewLine + "Check ErrorLog for additional details in " + MethodBase.GetCurrentMethod().Name + ": " + lcLinenumber;
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loEx.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, ")", lcSqlstring);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // As in getHrtBlockAudit, the adapter and connection are disposed and set to null
                // on every exit.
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
        /// Starts four tasks that call BaseAuditInsert with 1, 2, 3 and 4, all sharing the same
        /// loLdcommon. The method returns without waiting for them, so their completion and
        /// exceptions aren't observed here.
        /// </summary>
        public void ProcessTaskAsync(ldclasslibrary loLdcommon)
        {
            //async call asynchronous audit
            Task.Factory.StartNew(() => {
                BaseAuditInsert(loLdcommon, 1);
            });
            Task.Factory.StartNew(() => {
                BaseAuditInsert(loLdcommon, 2);
            });
            Task.Factory.StartNew(() => {
                BaseAuditInsert(loLdcommon, 3);
            });
            Task.Factory.StartNew(() => {
                BaseAuditInsert(loLdcommon, 4);
            });
        }
    }
}
