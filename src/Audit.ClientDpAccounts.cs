/*
 * Builds and runs an Oracle query that returns client account audit rows for one firm and date
 * range, as a DataSet holding a single table named VF_AUDITPARAMLINE. getAuditClientDpAccounts
 * checks the connection and process bitness, then turns the caller's branch settings into frmsho
 * conditions. It passes the account-code text through SplitAccountcodes to get one bind parameter
 * per code. When the shared flag glRestrictAuditlogofLDBO and the instance field
 * mbApplyLdborestriction are both true, a second query over v_auditreportldbo is unioned in and
 * the rows are sorted by ttdate. The finally block disposes the adapter and connection held on the
 * passed ldclasslibrary and sets both to null, so each call needs a fresh open connection; the
 * outcome is reported through gcErrormessage.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using BLL;
using System.Text.RegularExpressions;
using System.Reflection;
using Oracle.ManagedDataAccess.Client;


namespace Auditreports
{
    public partial class Audit : BLL.BllDisposable
    {
        /// <summary>
        /// A tnAcctorOperator of 1 filters on a.cacctcode, and any other value filters on
        /// a.csellcode. A nonzero tnIgnoreacctopname drops the account filter. Both dates bound
        /// whole days inclusively. The method returns null when the connection is not open, when a
        /// 32-bit process runs on a 64-bit OS, or when any exception is caught.
        /// </summary>
        public DataSet getAuditClientDpAccounts(Ldcommon.ldclasslibrary loLdcommon, DateTime tdAuditstartdate, DateTime tdAuditenddate,int tnAcctorOperator, string tcAccountcode, int tnIgnoreacctopname)
        {
            
            #region Variable Declaration
            string lcsql = string.Empty;
            DataTable loDatatable = default(DataTable);
            DataSet loDataset = new DataSet();
            #endregion
            try
            {
                // This early return leaves the connection alone here, but the finally block below
                // still disposes gcConn and sets it to null.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Database connection is not open";
                    return null;
                }  
                // Only a 32-bit process on a 64-bit OS is refused; on a 32-bit OS the check
                // passes. The connection is closed before returning.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "Please run the application as a 64-bit process";
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                //Branch filter
                string lcsubbranchshoname = "";
                string lcsubbranchcode = "";
                // Branch conditions apply only to branch ids that start with "H" and are not
                // "H00"; a null or other id adds none. Both filter strings begin with " and ", so
                // they can be appended directly after the account filter in the WHERE clause.
                if (loLdcommon.gcBranchid != null)
                {
                    if (loLdcommon.gcBranchid.Substring(0, 1) == "H")
                    {
                        if (loLdcommon.gcBranchid != "H00")
                        {
                            // With gnSubho set to 1, each entry of gaSubbranchho becomes its own
                            // in-list, joined by OR. Otherwise a single equality on gcBranchcode
                            // is used.
                            if (loLdcommon.gnSubho == 1)
                            {
                                int lnSubbrcount = 1;
                                lcsubbranchshoname = " and (a.frmsho in (";
                                // The loop stops at the first blank entry. For {"B1","B2",""}:
                                // index 0 appends 'B1', and since "B2" is not blank it adds ") OR
                                // a.frmsho in ("; index 1 appends 'B2', sees "" next, closes with
                                // "))" and breaks. The result is " and (a.frmsho in ('B1') OR
                                // a.frmsho in ('B2'))".
                                for (lnSubbrcount = 0; lnSubbrcount <= loLdcommon.gaSubbranchho.Length - 1; lnSubbrcount++)
                                {
                                    lcsubbranchshoname = lcsubbranchshoname + "'" + loLdcommon.gaSubbranchho[lnSubbrcount] + "'";
                                    if (lnSubbrcount + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[lnSubbrcount + 1].Trim() != string.Empty)
                                        {
                                            lcsubbranchshoname += ") OR a.frmsho in (";
                                        }
                                        else
                                        {
                                            lcsubbranchshoname += "))";
                                            break;
                                        }
                                    }
                                }
                                // This closes the group when the loop ran to the end without
                                // meeting a blank entry; for {"B1"} the result is " and (a.frmsho
                                // in ('B1'))". A quoted value always ends in a quote, so the
                                // EndsWith test skips only when the break already closed the
                                // group.
                                if (!lcsubbranchshoname.EndsWith("))")) lcsubbranchshoname += "))";
                                //Multiple filter
                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || 
                                    loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1||
                                    loLdcommon.gnCurDealerfilter==1)
                                {
                                    // A second group is built from gaSubbranchcode and ANDed with
                                    // the first, so a row must match an entry of both arrays.
                                    // Every flag branch in the loop appends the same quoted code,
                                    // so which filter flag is set does not change the text.
                                    lnSubbrcount = 0;
                                    lcsubbranchcode += (" and (a.frmsho in (");

                                    for (lnSubbrcount = 0; lnSubbrcount <= loLdcommon.gaSubbranchcode.Length - 1; lnSubbrcount++)
                                    {
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcsubbranchcode = lcsubbranchcode + "'" + loLdcommon.gaSubbranchcode[lnSubbrcount] + "'";
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcsubbranchcode = lcsubbranchcode + "'" + loLdcommon.gaSubbranchcode[lnSubbrcount] + "'";
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcsubbranchcode = lcsubbranchcode + "'" + loLdcommon.gaSubbranchcode[lnSubbrcount] + "'";
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcsubbranchcode = lcsubbranchcode + "'" + loLdcommon.gaSubbranchcode[lnSubbrcount] + "'";

                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcsubbranchcode = lcsubbranchcode + "'" + loLdcommon.gaSubbranchcode[lnSubbrcount] + "'";
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcsubbranchcode = lcsubbranchcode + "'" + loLdcommon.gaSubbranchcode[lnSubbrcount] + "'";
                                        }
                                        else
                                        {
                                            lcsubbranchcode = lcsubbranchcode + "'" + loLdcommon.gaSubbranchcode[lnSubbrcount] + "'";
                                        }
                                        // This uses the same rule as the first group: stop at the
                                        // first blank entry and close with "))".
                                        if (lnSubbrcount + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[lnSubbrcount + 1].Trim() != string.Empty)
                                            {
                                                lcsubbranchcode += ") OR a.frmsho in (";
                                            }
                                            else
                                            {
                                                lcsubbranchcode += "))";
                                                break;
                                            }
                                        }                                  
                                    }
                                    if (!lcsubbranchcode.EndsWith("))")) lcsubbranchcode += "))";
                                }
                            }
                            else
                            {
                                lcsubbranchshoname = " and a.frmsho = '" + loLdcommon.gcBranchcode + "'";   
                            }
                        }
                    }
                }

                 
                              
                // The flag is true when no account code is given or when the text contains a
                // quote. With a plain code it is false, which leaves the v_auditreportldbo union
                // out below.
                if (string.IsNullOrWhiteSpace(tcAccountcode))
                {
                    mbApplyLdborestriction = true;
                }
                else
                {
                    if (tcAccountcode.IndexOf("'") >= 0)
	                {
                        mbApplyLdborestriction = true;
	                }
                    else
	                {
                        mbApplyLdborestriction = false;
	                }

                }              

                loDatatable = new DataTable();

                string lcAccountsFltr = string.Empty;
                List<string> laAccountcodes = new List<string>();
                // The account filter is built only when tnIgnoreacctopname is 0. Otherwise
                // laAccountcodes stays empty, so no acctcode parameters are bound later.
                if (tnIgnoreacctopname == 0)
                {
                    // A user's * becomes the SQL wildcard % before splitting. Null is treated as
                    // empty, which SplitAccountcodes returns as one empty item, so a single
                    // :acctcode0 condition is still built.
                    laAccountcodes = SplitAccountcodes((tcAccountcode ?? string.Empty).Replace("*", "%"));
                    // a code with a wildcard is compared with like, the others for equality
                    string lcAccountparams = string.Join(" or ", laAccountcodes.Select((lcCode, lnIndex) => "{0}" + (lcCode.Contains("%") ? " like" : " =") + " :acctcode" + lnIndex.ToString()));
                    if (tnAcctorOperator == 1)
                    {
                        lcAccountsFltr = " and (" + string.Format(lcAccountparams, "a.cacctcode") + ")";
                    }
                    else
                    {
                        lcAccountsFltr = " and (" + string.Format(lcAccountparams, "a.csellcode") + ")";
                    }
                }
                

                // UNION pairs columns by position, so this column list must keep the same count
                // and order as the v_auditreportldbo select and the NULL select below.
                lcsql = @"SELECT a.cacctcode, a.ttdate, a.caccttype, a.cclicode, a.cacctname, a.opendt, a.cstatcode, a.csubbrcode, a.cbrcode, " +
                "a.crelmgr, a.chomebrcode, a.ddatedocloading, a.cagenauth, a.crmsperson, a.cgroupcode, a.frmsho, a.csuptype, a.sup1, a.sup2, a.sup3, " +
                "a.cclitype, a.expnewcl, a.nexptot, a.cforceclose, a.exchbrkg, a.cauthrsnby, a.saudittype, a.guardian1, a.guardian2, a.guardian3, " +
                "a.bgparent, a.settlbank, a.cauthpers, a.bactchk, a.bnomsgcr, a.bnomsgtype, a.bfno, a.bfnosms, a.bfnomail, a.exchsetupdt, a.exchstopdt, " +
                "a.oloading, a.crelationship, a.cnriorganization, a.cnchildof, a.cnresident, a.cnpurpose, a.cnsource, a.cnincometype, a.cnincomebracket, " +
                "a.cuser, a.ldocloading, a.bissttapproved, a.bissttexproved, a.dDateAuthorized, a.bISmartOrder, a.bequityterm, a.bcashtransfer, a.bninternetallwd, a.bnisttallwd, " +
                "a.sup1cltcode, a.sup2cltcode, a.sup3cltcode, a.nlockcode, a.clbranchcode, a.lARQAndIDUploaded, a.lisstanding, a.brelintsubmt, a.ntaggingacct, a.craceairspskip, " +
                "a.cdpid, a.nacctstatus, a.nklaccttype, a.lemailnotify, a.lisicc, b.cmobile, c.cpicture, d.abkbranch, e.cemail, f.nrsnby, f.srsnby, f.brsnby, g.ccompname, h.carstatus, " +
                "i.csource, j.cplace, k.cindusdesc, l.crisk, l.frisk, m.cometorisk, n.cmstatus, o.cforworkpermit, o.cdtofarrival, o.nvisalength, o.dvisaexpirydate, o.clocofregistration, p.cfullname, " +
                "p.cjointacctholdername AS cjointacctholdername1, q.cfullname AS cfullname1, q.cjointacctholdername AS cjointacctholdername2, r.cfullname AS cfullname2, r.cjointacctholdername AS cjointacctholdername3 " +
                "FROM v_auditreport a " +
                "LEFT OUTER JOIN (SELECT phandle, cmobile FROM clientacctmobile WHERE cprimary = '1') b ON a.phandle = b.phandle " +
                "LEFT OUTER JOIN picture c ON a.cclicode = c.cclicode " +
                "LEFT OUTER JOIN (SELECT cbranchid AS ccode, cbranchname AS abkbranch FROM bankbranch UNION SELECT CAST(cexchcode AS VARCHAR2(20)) AS ccode, cexchname AS abkbranch FROM exchange) d " +
                "ON a.csettlbank = d.ccode " +
                "LEFT OUTER JOIN (SELECT phandle, cemail FROM v_clientacctemail WHERE cprimary = '1') e ON a.phandle = e.phandle " +
                "LEFT OUTER JOIN (SELECT cclicode, cregulators AS crsnby, cregulatorref AS srsnby, bregulated AS brsnby, nsequence AS nrsnby FROM v_clientacctclientregulator WHERE nsequence = 1) f " +
                "ON a.cclicode = f.cclicode  LEFT OUTER JOIN (SELECT x.cclicode, y.ccompname FROM clientacct x, clientacctemployee y WHERE x.phandle = y.phandle) g ON a.cclicode = g.cclicode " +
                "LEFT OUTER JOIN (SELECT cclicode, carstatus FROM clientacctfatca) h ON a.cclicode = h.cclicode   LEFT OUTER JOIN clientacctdocobt i ON a.cclicode = i.cclicode " +
                "LEFT OUTER JOIN clientacctdocobt j ON a.cclicode = j.cclicode  LEFT OUTER JOIN clientacctworkinfo k ON a.cclicode = k.cclicode  LEFT OUTER JOIN (SELECT cclicode, crisk, frisk FROM clientacctrisk WHERE lclose = 0) l " +
                "ON a.cclicode = l.cclicode  LEFT OUTER JOIN (SELECT cclicode, crisk AS cometorisk, frisk AS nnfrisk FROM clientacctrisk WHERE lclose = 1) m " +
                "ON a.cclicode = m.cclicode  LEFT OUTER JOIN (SELECT phandle, cmstatus FROM v_clientacctmarital WHERE nsequence = 1 ) n " +
                "ON a.phandle = n.phandle  LEFT OUTER JOIN clientacctstayinfo o ON a.cclicode = o.cclicode  LEFT OUTER JOIN (SELECT cclicode, cname1 AS cfullname,   coalesce(cnameholder, ' ') AS cjointacctholdername FROM v_clientauthorizedperson WHERE cauthtype = '1' AND nclientno = 1 " +
                "AND nsequence = 1";
                // :firmnumber appears in the p, q and r subqueries and in the WHERE clause; with
                // name binding, the one parameter added below fills every occurrence.
                lcsql = lcsql + " AND firmnumber = :firmnumber";
                lcsql += ") p ON a.cclicode = p.cclicode   LEFT OUTER JOIN (SELECT cclicode, cname1 AS cfullname, coalesce(cnameholder, ' ') AS cjointacctholdername FROM v_clientauthorizedperson WHERE cauthtype = '1' AND nclientno = 1  AND nsequence = 2";
                lcsql = lcsql + " AND firmnumber = :firmnumber";
                lcsql += ") q ON a.cclicode = q.cclicode  ";
                lcsql += "LEFT OUTER JOIN (SELECT cclicode, cname1 AS cfullname,   coalesce(cnameholder, ' ') AS cjointacctholdername FROM v_clientauthorizedperson WHERE cauthtype = '1' AND nclientno = 1 AND nsequence = 3 AND firmnumber = :firmnumber) r ON a.cclicode = r.cclicode ";
                // The account filter, sub-branch in-lists and sub-branch code lists are appended
                // in that order. Each is empty or starts with " and ", so they chain onto the firm
                // condition.
                lcsql = lcsql + "WHERE a.firmnumber = :firmnumber" + lcAccountsFltr + lcsubbranchshoname + lcsubbranchcode;
                // Dates are written as day/month/year without leading zeros and read back with
                // to_date. trunc removes the time of day from ttdate, so both bounds include their
                // whole day.
                lcsql = lcsql + " and trunc(a.ttdate) >= to_date('" + tdAuditstartdate.ToString("d/M/yyyy") + "','dd/MM/yyyy')";
                lcsql = lcsql + " and trunc(a.ttdate) <= to_date('" + tdAuditenddate.ToString("d/M/yyyy") + "','dd/MM/yyyy')";


                                

                // Rows from v_auditreportldbo are added only when the shared restriction setting
                // and the flag set above from the account-code text are both true.
                if (loLdcommon.glRestrictAuditlogofLDBO == true && mbApplyLdborestriction==true)
                {
                    // This query uses the same joins, bindings and filters as the main query but
                    // reads v_auditreportldbo. UNION removes rows that are identical across the
                    // two views.
                    lcsql +=  @" union
                                SELECT a.cacctcode, a.ttdate, a.caccttype, a.cclicode, a.cacctname, a.opendt, a.cstatcode, a.csubbrcode, a.cbrcode, " +
                               "a.crelmgr, a.chomebrcode, a.ddatedocloading, a.cagenauth, a.crmsperson, a.cgroupcode, a.frmsho, a.csuptype, a.sup1, a.sup2, a.sup3, " +
                               "a.cclitype, a.expnewcl, a.nexptot, a.cforceclose, a.exchbrkg, a.cauthrsnby, a.saudittype, a.guardian1, a.guardian2, a.guardian3, " +
                               "a.bgparent, a.settlbank, a.cauthpers, a.bactchk, a.bnomsgcr, a.bnomsgtype, a.bfno, a.bfnosms, a.bfnomail, a.exchsetupdt, a.exchstopdt, " +
                               "a.oloading, a.crelationship, a.cnriorganization, a.cnchildof, a.cnresident, a.cnpurpose, a.cnsource, a.cnincometype, a.cnincomebracket, " +
                               "a.cuser, a.ldocloading, a.bissttapproved, a.bissttexproved, a.dDateAuthorized, a.bISmartOrder, a.bequityterm, a.bcashtransfer, a.bninternetallwd, a.bnisttallwd, " +
                               "a.sup1cltcode, a.sup2cltcode, a.sup3cltcode, a.nlockcode, a.clbranchcode, a.lARQAndIDUploaded, a.lisstanding, a.brelintsubmt, a.ntaggingacct, a.craceairspskip, " +
                               "a.cdpid, a.nacctstatus, a.nklaccttype, a.lemailnotify, a.lisicc, b.cmobile, c.cpicture, d.abkbranch, e.cemail, f.nrsnby, f.srsnby, f.brsnby, g.ccompname, h.carstatus, " +
                               "i.csource, j.cplace, k.cindusdesc, l.crisk, l.frisk, m.cometorisk, n.cmstatus, o.cforworkpermit, o.cdtofarrival, o.nvisalength, o.dvisaexpirydate, o.clocofregistration, p.cfullname, " +
                               "p.cjointacctholdername AS cjointacctholdername1, q.cfullname AS cfullname1, q.cjointacctholdername AS cjointacctholdername2, r.cfullname AS cfullname2, r.cjointacctholdername AS cjointacctholdername3 " +
                               "FROM v_auditreportldbo a " +
                               "LEFT OUTER JOIN (SELECT phandle, cmobile FROM clientacctmobile WHERE cprimary = '1') b ON a.phandle = b.phandle " +
                               "LEFT OUTER JOIN picture c ON a.cclicode = c.cclicode " +
                               "LEFT OUTER JOIN (SELECT cbranchid AS ccode, cbranchname AS abkbranch FROM bankbranch UNION SELECT CAST(cexchcode AS VARCHAR2(20)) AS ccode, cexchname AS abkbranch FROM exchange) d " +
                               "ON a.csettlbank = d.ccode " +
                               "LEFT OUTER JOIN (SELECT phandle, cemail FROM v_clientacctemail WHERE cprimary = '1') e ON a.phandle = e.phandle " +
                               "LEFT OUTER JOIN (SELECT cclicode, cregulators AS crsnby, cregulatorref AS srsnby, bregulated AS brsnby, nsequence AS nrsnby FROM v_clientacctclientregulator WHERE nsequence = 1) f " +
                               "ON a.cclicode = f.cclicode  LEFT OUTER JOIN (SELECT x.cclicode, y.ccompname FROM clientacct x, clientacctemployee y WHERE x.phandle = y.phandle) g ON a.cclicode = g.cclicode " +
                               "LEFT OUTER JOIN (SELECT cclicode, carstatus FROM clientacctfatca) h ON a.cclicode = h.cclicode   LEFT OUTER JOIN clientacctdocobt i ON a.cclicode = i.cclicode " +
                               "LEFT OUTER JOIN clientacctdocobt j ON a.cclicode = j.cclicode  LEFT OUTER JOIN clientacctworkinfo k ON a.cclicode = k.cclicode  LEFT OUTER JOIN (SELECT cclicode, crisk, frisk FROM clientacctrisk WHERE lclose = 0) l " +
                               "ON a.cclicode = l.cclicode  LEFT OUTER JOIN (SELECT cclicode, crisk AS cometorisk, frisk AS nnfrisk FROM clientacctrisk WHERE lclose = 1) m " +
                               "ON a.cclicode = m.cclicode  LEFT OUTER JOIN (SELECT phandle, cmstatus FROM v_clientacctmarital WHERE nsequence = 1 ) n " +
                               "ON a.phandle = n.phandle  LEFT OUTER JOIN clientacctstayinfo o ON a.cclicode = o.cclicode  LEFT OUTER JOIN (SELECT cclicode, cname1 AS cfullname,   coalesce(cnameholder, ' ') AS cjointacctholdername FROM v_clientauthorizedperson WHERE cauthtype = '1' AND nclientno = 1 " +
                               "AND nsequence = 1";
                    lcsql = lcsql + " AND firmnumber = :firmnumber";
                    lcsql += ") p ON a.cclicode = p.cclicode   LEFT OUTER JOIN (SELECT cclicode, cname1 AS cfullname, coalesce(cnameholder, ' ') AS cjointacctholdername FROM v_clientauthorizedperson WHERE cauthtype = '1' AND nclientno = 1  AND nsequence = 2";
                    lcsql = lcsql + " AND firmnumber = :firmnumber";
                    lcsql += ") q ON a.cclicode = q.cclicode  ";
                    lcsql += "LEFT OUTER JOIN (SELECT cclicode, cname1 AS cfullname,   coalesce(cnameholder, ' ') AS cjointacctholdername FROM v_clientauthorizedperson WHERE cauthtype = '1' AND nclientno = 1 AND nsequence = 3 AND firmnumber = :firmnumber) r ON a.cclicode = r.cclicode ";
                    lcsql = lcsql + "WHERE a.firmnumber = :firmnumber" + lcAccountsFltr + lcsubbranchshoname + lcsubbranchcode;
                    lcsql = lcsql + " and trunc(a.ttdate) >= to_date('" + tdAuditstartdate.ToString("d/M/yyyy") + "','dd/MM/yyyy')";
                    lcsql = lcsql + " and trunc(a.ttdate) <= to_date('" + tdAuditenddate.ToString("d/M/yyyy") + "','dd/MM/yyyy')";
                }
                else
                {
                    // The "where 1=2" select returns no rows, so the result is only the main
                    // query. It still passes through UNION, which removes duplicate rows from it.
                    // It needs one NULL per column of the main select, in the same order.
                    lcsql += @" UNION SELECT NULL AS cacctcode, NULL AS ttdate,  NULL AS caccttype, NULL AS cclicode, NULL AS cacctname, NULL AS opendt, NULL AS cstatcode, NULL AS csubbrcode, NULL AS cbrcode, NULL AS crelmgr, NULL AS chomebrcode, NULL AS ddatedocloading, NULL AS cagenauth, NULL AS crmsperson, NULL AS cgroupcode, NULL AS frmsho, NULL AS csuptype, NULL AS sup1, NULL AS sup2, NULL AS sup3, NULL AS cclitype, NULL AS expnewcl, NULL AS nexptot, NULL AS cforceclose, NULL AS exchbrkg, 
                    NULL AS cauthrsnby, NULL AS saudittype, NULL AS guardian1, NULL AS guardian2, NULL AS guardian3, NULL AS bgparent, NULL AS settlbank, NULL AS cauthpers, NULL AS bactchk, NULL AS bnomsgcr, NULL AS bnomsgtype, NULL AS bfno, NULL AS bfnosms, NULL AS bfnomail, NULL AS exchsetupdt, NULL AS exchstopdt, NULL AS oloading, NULL AS crelationship, NULL AS cnriorganization, NULL AS cnchildof, NULL AS cnresident, NULL AS cnpurpose, NULL AS cnsource, 
                    NULL AS cnincometype, NULL AS cnincomebracket, NULL AS cuser, NULL AS ldocloading, NULL AS bissttapproved, NULL AS bissttexproved, NULL AS dDateAuthorized, NULL AS bISmartOrder, NULL AS bequityterm, NULL AS bcashtransfer, NULL AS bninternetallwd, NULL AS bnisttallwd, NULL AS sup1cltcode, NULL AS sup2cltcode, NULL AS sup3cltcode, NULL AS nlockcode, NULL AS clbranchcode, NULL AS lARQAndIDUploaded, NULL AS lisstanding, 
                     NULL AS brelintsubmt, NULL AS ntaggingacct, NULL AS craceairspskip, NULL AS cdpid, NULL AS nacctstatus, NULL AS nklaccttype, NULL AS lemailnotify, NULL AS lisicc, NULL AS cmobile, NULL AS cpicture, NULL AS abkbranch, NULL AS cemail, NULL AS nrsnby, NULL AS srsnby, NULL AS brsnby, NULL AS ccompname, NULL AS carstatus, NULL AS csource, NULL AS cplace, NULL AS cindusdesc, NULL AS crisk, NULL AS frisk, 
                    NULL AS cometorisk, NULL AS cmstatus, NULL AS cforworkpermit, NULL AS cdtofarrival, NULL AS nvisalength,  NULL AS dvisaexpirydate, NULL AS clocofregistration, NULL AS cfullname, NULL AS cjointacctholdername1, NULL AS cfullname1,  NULL AS cjointacctholdername2, NULL AS cfullname2, NULL AS cjointacctholdername3 from center_crmreportview where 1=2";
                }

                               

                OracleDataAdapter loOracleadapter = new OracleDataAdapter(lcsql, loLdcommon.gcConn);
                // ODP.NET binds by position unless BindByName is set. Name binding lets one
                // firmnumber parameter serve all its placeholders and matches acctcodeN to
                // :acctcodeN.
                loOracleadapter.SelectCommand.BindByName = true;
                loOracleadapter.SelectCommand.Parameters.Add("firmnumber", loLdcommon.gcFirmnumber);
                // Parameter names use the same index as the :acctcodeN placeholders built from
                // laAccountcodes, so the list order ties each value to its condition.
                for (int lnCode = 0; lnCode < laAccountcodes.Count; lnCode++)
                {
                    loOracleadapter.SelectCommand.Parameters.Add("acctcode" + lnCode.ToString(), laAccountcodes[lnCode]);
                }
                // The adapter is stored on loLdcommon so the finally block can dispose it on every
                // path.
                loLdcommon.moDataadapter = loOracleadapter;


                loLdcommon.moDataadapter.Fill(loDatatable);
                
                // UNION gives no row order, so the combined result is sorted by ttdate here.
                // ToTable copies the rows into a new table in view order. The path without the
                // union keeps the order the database returned.
                if (loLdcommon.glRestrictAuditlogofLDBO == true && mbApplyLdborestriction == true)
                {
                    loDatatable.DefaultView.Sort = "ttdate asc";
                    loDatatable=loDatatable.DefaultView.ToTable();
                }
                // The name is set after the sort because ToTable returns a different DataTable.
                loDatatable.TableName = "VF_AUDITPARAMLINE";

                    loDataset.Tables.Add(loDatatable);

                // The success message carries the row count after a colon, for example "Load
                // successful:42".
                loLdcommon.gcErrormessage = "Load successful" + ":" + loDatatable.Rows.Count.ToString();
                
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                lcsql = null;
                return loDataset;
            }
            catch (Exception myexception)
            {
                string lcLinenumber = string.Empty;
                // A line number is taken only when the stack trace has a drive-letter path
                // followed by ":line" and digits, and the match does not start at position 0. The
                // Substring keeps everything after the first ":line ", so any later frames of the
                // trace come along.
                if ((System.Text.RegularExpressions.Regex.IsMatch(myexception.StackTrace, @"((.+:\\(.+))):line\s(\d)+")) == true)
                {
                    if (System.Text.RegularExpressions.Regex.Match(myexception.StackTrace,@"((.+:\\(.+))):line\s(\d)+").Index > 0)
                    {
                        lcLinenumber = myexception.StackTrace.Substring(myexception.StackTrace.IndexOf(":line ", 0) + 6);
                    }
                }
                loLdcommon.gcErrormessage = "Load failed :" + myexception.Message + Environment.NewLine + "Method :" + MethodBase.GetCurrentMethod().Name + "Line Numver:" + lcLinenumber;
                // The log entry gets the method name, stack trace, composed message, firm number,
                // a fixed file label and the SQL text as far as it was built.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, myexception.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, @"Valvanix.Center.Crm.Productcenter.Bl.Service1.cs", lcsql);
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // This runs after every return above, including the early null returns. The
                // adapter and the connection are both disposed and set to null on loLdcommon, so
                // the caller must supply a new open connection before the next query.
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
        /// Splits comma-separated account codes, treating single quotes as grouping marks. Inside
        /// quotes, commas and spaces are kept and a doubled quote stands for one quote. Outside
        /// quotes, whitespace is dropped. For example, "'O''Brien, J', X 1" gives ["O'Brien,
        /// J","X1"].
        /// </summary>
        private static List<string> SplitAccountcodes(string tcList)
        {
            List<string> laItems = new List<string>();
            System.Text.StringBuilder loItem = new System.Text.StringBuilder();
            bool llQuoted = false;
            for (int lnPos = 0; lnPos < tcList.Length; lnPos++)
            {
                char lcChar = tcList[lnPos];
                if (llQuoted)
                {
                    // Inside a quoted section, a doubled quote appends one literal quote and skips
                    // the second character. A single quote ends the section and is not kept.
                    if (lcChar == '\'')
                    {
                        if (lnPos + 1 < tcList.Length && tcList[lnPos + 1] == '\'')
                        {
                            loItem.Append('\'');
                            lnPos++;
                        }
                        else
                        {
                            llQuoted = false;
                        }
                    }
                    else
                    {
                        loItem.Append(lcChar);
                    }
                }
                else if (lcChar == '\'')
                {
                    // An opening quote is not kept and may start in the middle of a token, so
                    // "A'B'C" yields "ABC".
                    llQuoted = true;
                }
                else if (lcChar == ',')
                {
                    // A comma outside quotes ends the current item, and empty items are kept:
                    // "A,,B" gives ["A","","B"].
                    laItems.Add(loItem.ToString());
                    loItem.Clear();
                }
                else if (!char.IsWhiteSpace(lcChar))
                {
                    // Whitespace outside quotes is skipped, so "X 1" becomes "X1".
                    loItem.Append(lcChar);
                }
            }
            // The last item is always added, so the list has at least one entry, an empty string
            // for empty input. An unclosed quote leaves the rest of the text in this item.
            laItems.Add(loItem.ToString());
            return laItems;
        }
    }

   
   
}
