/*
 * Builds and runs an Oracle query over the account-details audit tables for a date range, and
 * returns the insert and update rows it finds as one table in a DataSet, or null with a message in
 * gcErrormessage. getAuditDemat first checks the connection and the process bitness. It then turns
 * the branch, sub-branch and group settings held on the ldclasslibrary object into SQL fragments
 * with named binds, kept in one shared parameter list that AccountBinds also fills. tcOperation
 * picks one of two column layouts, and with glRestrictAuditlogofLDBO and IsLdboDatabase both set,
 * each layout unions the log table with the details table. The connection and data adapter live on
 * the ldclasslibrary object and are disposed and set to null in the finally block on every path,
 * so each call needs a newly assigned open connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Oracle.ManagedDataAccess.Client;
using Initconnect;
using Ldcommon;

namespace Auditreports
{
    public partial class Audit: BLL.BllDisposable
    {
        // True when the connection is to the LDBO database: with glRestrictAuditlogofLDBO, getAuditDemat also reads the other audit table.
        public bool IsLdboDatabase { get; set; }

        /// <summary>
        /// Returns null on failure and leaves the reason in loLdcommon.gcErrormessage; on success
        /// that field holds the record count message instead. tcExchangefilter, tcBooktypefilter
        /// and tcSettlementfilter are pasted into the where clause as given, so each must be empty
        /// or a complete condition starting with and. A tnIgnoreacctopname of 0 turns on the
        /// account filter. A tnAcctorOperator of 1 makes that filter an include list, and any other
        /// value makes it an exclude list.
        /// </summary>
        public DataSet getAuditDemat(ldclasslibrary loLdcommon, DateTime tdAuditstartdate, DateTime tdAuditenddate, int tnOperator
                                              , string tcAccountFilter, int tnIgnoreacctopname, int tnAcctorOperator
                                              , string tcExchangefilter, string tcBooktypefilter, string tcSettlementfilter, string tcOperation)
        {

            string lcSqlstr = String.Empty;
            DataSet loDs = new DataSet();
            // Shared by every filter below: the sub-branch, group, single-branch and account binds
            // all collect here. They are attached to the command only after the firm number bind,
            // once the SQL is complete. Their name prefixes (subbranch, subcode, branchcode,
            // acctcode) keep them apart in the one list.
            List<OracleParameter> loParameters = new List<OracleParameter>();
            try
            {

                // This early return still runs the finally block, so the connection is disposed
                // and gcConn is set to null even though nothing was queried.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = CommonLoaders.Messages.connClose;
                    return null;
                }

                // A 32-bit process on a 64-bit system is refused with msgInvalidConfig before any
                // SQL is built; on a 32-bit system the check is skipped.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = CommonLoaders.Messages.msgInvalidConfig;
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }

                // Both stay empty unless the branch checks below fill them, and they are appended
                // to the SQL either way, so empty strings simply add no condition.
                string SubBranch = String.Empty;
                string strfamily = String.Empty;

                // Branch filtering applies only to ids starting with H other than H000000000; a
                // null id, or any other id, leaves both fragments empty, so the query covers the
                // whole firm.
                if (loLdcommon.gcBranchid != null)
                {
                    if (loLdcommon.gcBranchid.Substring(0, 1) == "H" && loLdcommon.gcBranchid != "H000000000")
                    {
                        // A gnSubho of 1 filters on the list in gaSubbranchho and may add a group
                        // filter; any other value filters on the single gcBranchcode.
                        if (loLdcommon.gnSubho == 1)
                        {
                            int lnCount = 1;

                            #region Subbranch Loader

                            SubBranch = " and a.clb1code in (";

                            // Each element is bound as :subbranchN and followed by a comma. The
                            // first element is always bound. After that the loop looks one entry
                            // ahead and stops at the first blank, so codes after a blank are never
                            // used. Example: {"B1","B2",""} gives " and a.clb1code in
                            // (:subbranch0, :subbranch1,'')".
                            for (lnCount = 0; lnCount <= loLdcommon.gaSubbranchho.Length - 1; lnCount++)
                            {

                                SubBranch = SubBranch + ":subbranch" + lnCount + ",";
                                loParameters.Add(new OracleParameter("subbranch" + lnCount, loLdcommon.gaSubbranchho[lnCount]));
                                // The look-ahead runs only while a next element exists, so nothing
                                // is added after the last element here.
                                if (lnCount + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchho[lnCount + 1].Trim() != String.Empty)
                                    {
                                        SubBranch += " ";
                                    }
                                    else
                                    {
                                        SubBranch += "'')";
                                        break;
                                    }
                                }
                            }
                            // When the loop reaches the end without meeting a blank, the list
                            // still ends in a comma and is closed here the same way. An empty
                            // gaSubbranchho gives " and a.clb1code in ('')". Oracle reads '' as
                            // null, so that list matches no row.
                            if (!SubBranch.EndsWith(")")) SubBranch = SubBranch + "'')";

                            #endregion

                            #region subbranch filter
                            // The group filter is built only when at least one of the six flags is
                            // 1. If several are set, the first one in this order wins: family,
                            // sub-family, dealer, team leader, introducer, then relationship.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1
                                || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1)
                            {
                                lnCount = 0;

                                #region subbranchfilter
                                
                                // The codes become one bracketed chain of OR tests, each code
                                // bound as :subcodeN against the chosen column. The chain is
                                // closed by the always-false 1=2, so the trailing or stays valid
                                // SQL.
                                strfamily += " and (";

                                for (lnCount = 0; lnCount <= loLdcommon.gaSubbranchcode.Length - 1; lnCount++)
                                {
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        // The family filter compares the family code and
                                        // FINCONSUBCODE joined by a hyphen, the same form that the
                                        // AuditReport layout selects as ucc_branchcode.
                                        strfamily += " nvl(trim(i.ucc_FamilyCode)||'-'||trim(i.FINCONSUBCODE),' ') = :subcode" + lnCount + " or ";
                                    }
                                    else if (loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        strfamily += " nvl(trim(i.ucc_subfamilycode),' ') = :subcode" + lnCount + " or ";
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        strfamily += " nvl(trim(i.ucc_Dealercode),' ') = :subcode" + lnCount + " or ";
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        strfamily += " nvl(trim(i.ucc_teamleadercode),' ') = :subcode" + lnCount + " or ";
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        strfamily += " nvl(trim(i.ucc_introducercode),' ') = :subcode" + lnCount + " or ";
                                    }
                                    else
                                    {
                                        strfamily += " nvl(trim(fmrelcode),'') = :subcode" + lnCount + " or ";
                                    }
                                    // Bound as subcodeN to the N-th code, matching the placeholder
                                    // just appended.
                                    loParameters.Add(new OracleParameter("subcode" + lnCount, loLdcommon.gaSubbranchcode[lnCount]));
                                    // Uses the same look-ahead as the sub-branch loop: a blank
                                    // next code ends the chain. Example: {"F1",""} with the family
                                    // flag gives " and (
                                    // nvl(trim(i.ucc_FamilyCode)||'-'||trim(i.FINCONSUBCODE),' ')
                                    // = :subcode0 or 1=2)".
                                    if (lnCount + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[lnCount + 1].Trim() != String.Empty)
                                        {
                                            strfamily += " ";
                                        }
                                        else
                                        {
                                            strfamily += "1=2)";
                                            break;
                                        }
                                    }
                                }
                                // Closes the chain when no blank was met. An empty gaSubbranchcode
                                // gives " and (1=2)", which removes every row.
                                if (!strfamily.EndsWith(")")) strfamily = strfamily + "1=2)";

                                #endregion
                            }
                            #endregion
                        }
                        else
                        {
                            // Single-branch filter: the stored code is trimmed before it is
                            // compared with gcBranchcode.
                            SubBranch = " and trim(a.clb1code) = :branchcode ";
                            loParameters.Add(new OracleParameter("branchcode", loLdcommon.gcBranchcode));
                        }						
                    }
                }

                DataTable loDt = new DataTable();
                // Holds the account filter, and stays empty when tnIgnoreacctopname is not 0.
                string lcwhr = String.Empty;

                if (tcOperation == Crystal_Report.AuditReport)
                {
                    if (tnIgnoreacctopname == 0)
                    {
                        if (tnAcctorOperator == 1)
                        {
                            // Asterisks in the caller's list become percent signs before the codes
                            // are split and bound, and the result is a plain in list of :acctcodeN
                            // binds. Example: two codes give " and a.accountnumber
                            // in(:acctcode0,:acctcode1)".
                            lcwhr = " and a.accountnumber in(" + AccountBinds(tcAccountFilter.Replace("*", "%"), loParameters) + ")";
                        }
                        else
                        {
                            // Uses the same binds as the include list, but leaves the listed
                            // accounts out.
                            lcwhr = " and a.accountnumber not in(" + AccountBinds(tcAccountFilter.Replace("*", "%"), loParameters) + ")";
                        }
                    }

                    // AuditReport layout. A null inactivefrom or activefrom is replaced by a fixed
                    // date literal. The deposit type and deposit account number are joined with '
                    // - ', and deptype and depname come back as single spaces.
                    lcSqlstr = "select gr5.groupname GDEPput, ";
                    lcSqlstr = lcSqlstr + " gr4.groupname GDEPname, ";
                    lcSqlstr = lcSqlstr + " gr3.groupname GTYPname, ";
                    lcSqlstr = lcSqlstr + " gr2.groupname GSUBname, ";
                    lcSqlstr = lcSqlstr + " nvl(a.inactivefrom,'31-MAR-9999') inactivefrom, ";
                    lcSqlstr = lcSqlstr + " nvl(a.activefrom,'01-APR-1900') activefrom, ";
                    lcSqlstr = lcSqlstr + " a.accountnumber, ";
                    lcSqlstr = lcSqlstr + " a.ucctype,  ";
                    lcSqlstr = lcSqlstr + " a.name1, ";
                    lcSqlstr = lcSqlstr + " nvl(a.name2,' ')name2, ";
                    lcSqlstr = lcSqlstr + " nvl(a.name3,' ')name3, ";
                    lcSqlstr = lcSqlstr + " nvl(a.deptype||' - '||a.depaccountnumber,' ') deptypeandname, ";
                    lcSqlstr = lcSqlstr + " a.createdt, ";
                    lcSqlstr = lcSqlstr + " a.clb1code, ";
                    lcSqlstr = lcSqlstr + " a.clb1accountnumber, ";
                    lcSqlstr = lcSqlstr + " a.clb2code, ";
                    lcSqlstr = lcSqlstr + " a.clb2accountnumber, ";
                    lcSqlstr = lcSqlstr + " a.firmcode, ";
                    lcSqlstr = lcSqlstr + " a.firmnumber, ";

                    // ucc_branchcode is the family code and FINCONSUBCODE joined by a hyphen, the
                    // same value the family filter compares.
                    lcSqlstr = lcSqlstr + " i.ucc_FamilyCode || '-' || i.FINCONSUBCODE ucc_branchcode, ";
                    // ucc_sbcatcode is the code, a hyphen, then the code from its ninth character
                    // on; for example ABCDEFGH12 becomes ABCDEFGH12-12.
                    lcSqlstr = lcSqlstr + " i.ucc_sbcatcode || '-' || substr(i.ucc_sbcatcode ,9) ucc_sbcatcode, ";
                    lcSqlstr = lcSqlstr + " i.ucc_FamilyCode, ";
                    lcSqlstr = lcSqlstr + " i.ucc_subfamilycode, ";
                    lcSqlstr = lcSqlstr + " i.ucc_Dealercode, ";
                    lcSqlstr = lcSqlstr + " i.ucc_teamleadercode, ";

                    lcSqlstr = lcSqlstr + " a.introducercode, ";
                    lcSqlstr = lcSqlstr + " a.fmrelcode, ";
                    lcSqlstr = lcSqlstr + " a.proccode, ";
                    lcSqlstr = lcSqlstr + " a.clcode, ";
                    lcSqlstr = lcSqlstr + " a.clsegment, ";
                    lcSqlstr = lcSqlstr + " a.shortname, ";
                    lcSqlstr = lcSqlstr + " a.contractpersonname, ";
                    lcSqlstr = lcSqlstr + " a.contractdesignation, ";
                    lcSqlstr = lcSqlstr + " a.contracttype, ";
                    lcSqlstr = lcSqlstr + " a.contracttype1, ";
                    lcSqlstr = lcSqlstr + " a.contracttype2, ";
                    lcSqlstr = lcSqlstr + " a.contracttype3, ";
                    lcSqlstr = lcSqlstr + " a.contracttype4, ";
                    lcSqlstr = lcSqlstr + " a.dpid,  ";
                    lcSqlstr = lcSqlstr + " a.dpname, ";
                    lcSqlstr = lcSqlstr + " a.cltype, ";
                    lcSqlstr = lcSqlstr + " nvl(a.category1,'') category1, ";
                    lcSqlstr = lcSqlstr + " nvl(a.category2,'') category2, ";
                    lcSqlstr = lcSqlstr + " nvl(a.category3,'') category3, ";
                    lcSqlstr = lcSqlstr + " nvl(a.category4,'') category4, ";
                    lcSqlstr = lcSqlstr + " nvl(a.category5,'') category5, ";
                    lcSqlstr = lcSqlstr + " ' ' as deptype, ";
                    lcSqlstr = lcSqlstr + " ' ' as depname, ";
                    lcSqlstr = lcSqlstr + " a.banknameandacno, ";
                    lcSqlstr = lcSqlstr + " a.pan ";
                    lcSqlstr = lcSqlstr + " from ";
                    // The GR5 group join is inner, so audit rows with no gentable row of type GR5
                    // and lad 1 are dropped. The GR4, GR3 and GR2 joins and the customer details
                    // join are outer, so their columns come back null when there is no match.
                    lcSqlstr = lcSqlstr + " " + BLL.BllReportCommon.TableNameAuditAccountDetailslog + " a inner join gentable gr5 on ";
                    lcSqlstr = lcSqlstr + " a.con_a = gr5.enttypcd and ";
                    lcSqlstr = lcSqlstr + " a.con_b = gr5.entcd and ";
                    lcSqlstr = lcSqlstr + " gr5.enttyp = 'GR5' and ";
                    lcSqlstr = lcSqlstr + " gr5.lad = 1 left outer join gentable gr4 on ";
                    lcSqlstr = lcSqlstr + " a.con_a = gr4.enttypcd and ";
                    lcSqlstr = lcSqlstr + " a.con_b = gr4.entcd and ";
                    lcSqlstr = lcSqlstr + " gr4.enttyp = 'GR4' and ";
                    lcSqlstr = lcSqlstr + " gr4.lad = 1 left outer join gentable gr3 on ";
                    lcSqlstr = lcSqlstr + " a.con_a = gr3.enttypcd and ";
                    lcSqlstr = lcSqlstr + " a.con_b = gr3.entcd and ";
                    lcSqlstr = lcSqlstr + " gr3.enttyp = 'GR3' and ";
                    lcSqlstr = lcSqlstr + " gr3.lad = 1 left outer join gentable gr2 on ";
                    lcSqlstr = lcSqlstr + " a.con_a = gr2.enttypcd and ";
                    lcSqlstr = lcSqlstr + " a.con_b = gr2.entcd and ";
                    lcSqlstr = lcSqlstr + " gr2.enttyp = 'GR2' and ";
                    lcSqlstr = lcSqlstr + " gr2.lad = 1 left outer join ";
                    lcSqlstr = lcSqlstr + " irep_customeraccountdetails i on a.accountnumber = i.accountnumber ";
                    lcSqlstr = lcSqlstr + " where ";
                    // Every query this method builds filters on :firmnumber, and the binding step
                    // below looks for this name before it attaches any parameter.
                    lcSqlstr = lcSqlstr + " trim(a.firmnumber)= :firmnumber ";
                    // SubBranch is used twice: first against the trimmed clb1code, then against
                    // the trimmed clb2code, so with a sub-branch list a row must have both codes
                    // in the list. With the single-branch form the replacement yields
                    // trim(trim(a.clb1code)), which compares the same way.
                    lcSqlstr = lcSqlstr + " " + SubBranch.Replace("a.clb1code", "trim(a.clb1code)");
                    // lcwhr and the second SubBranch copy are joined with no space between them,
                    // but each starts with a space, so the SQL stays well formed.
                    lcSqlstr = lcSqlstr + " " + lcwhr + SubBranch.Replace("a.clb1code", "trim(a.clb2code)");
                    // Keeps only insert (I) and update (U) audit rows. The caller's exchange, book
                    // type and settlement fragments and the group filter follow as given.
                    lcSqlstr = lcSqlstr + " and (a.operation='I' or a.operation='U') " + tcExchangefilter + tcBooktypefilter + tcSettlementfilter + strfamily;
                    // Both bounds cover whole days. trunc drops the time from cdt, and each date
                    // is written with the invariant culture as a two-digit day, an English
                    // three-letter month and a four-digit year, so the start day and the end day
                    // are both included.
                    lcSqlstr = lcSqlstr + " and trunc(a.cdt) >= '" + tdAuditstartdate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "'";
                    lcSqlstr = lcSqlstr + " and trunc(a.cdt) <= '" + tdAuditenddate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "'";
                    // When the restriction is on and the connection is to LDBO, the same query is
                    // repeated against the details table and joined with union, which also drops
                    // rows that are identical in both tables. No order by is added in this case;
                    // the rows are sorted after the fill instead.
                    if (loLdcommon.glRestrictAuditlogofLDBO && IsLdboDatabase)
                    {
                        lcSqlstr = lcSqlstr + " union ";
                        lcSqlstr = lcSqlstr + " select gr5.groupname GDEPput, ";
                        lcSqlstr = lcSqlstr + " gr4.groupname GDEPname, ";
                        lcSqlstr = lcSqlstr + " gr3.groupname GTYPname, ";
                        lcSqlstr = lcSqlstr + " gr2.groupname GSUBname, ";
                        lcSqlstr = lcSqlstr + " nvl(a.inactivefrom,'31-MAR-9999') inactivefrom, ";
                        lcSqlstr = lcSqlstr + " nvl(a.activefrom,'01-APR-1900') activefrom, ";
                        lcSqlstr = lcSqlstr + " a.accountnumber, ";
                        lcSqlstr = lcSqlstr + " a.ucctype,  ";
                        lcSqlstr = lcSqlstr + " a.name1, ";
                        lcSqlstr = lcSqlstr + " nvl(a.name2,' ')name2, ";
                        lcSqlstr = lcSqlstr + " nvl(a.name3,' ')name3, ";
                        lcSqlstr = lcSqlstr + " nvl(a.deptype||' - '||a.depaccountnumber,' ') deptypeandname, ";
                        lcSqlstr = lcSqlstr + " a.createdt, ";
                        lcSqlstr = lcSqlstr + " a.clb1code, ";
                        lcSqlstr = lcSqlstr + " a.clb1accountnumber, ";
                        lcSqlstr = lcSqlstr + " a.clb2code, ";
                        lcSqlstr = lcSqlstr + " a.clb2accountnumber, ";
                        lcSqlstr = lcSqlstr + " a.firmcode, ";
                        lcSqlstr = lcSqlstr + " a.firmnumber, ";
                        lcSqlstr = lcSqlstr + " i.ucc_FamilyCode || '-' || i.FINCONSUBCODE ucc_branchcode, ";
                        lcSqlstr = lcSqlstr + " i.ucc_sbcatcode || '-' || substr(i.ucc_sbcatcode ,9) ucc_sbcatcode, ";
                        lcSqlstr = lcSqlstr + " i.ucc_FamilyCode, ";
                        lcSqlstr = lcSqlstr + " i.ucc_subfamilycode, ";
                        lcSqlstr = lcSqlstr + " i.ucc_Dealercode, ";
                        lcSqlstr = lcSqlstr + " i.ucc_teamleadercode, ";
                        lcSqlstr = lcSqlstr + " a.introducercode, ";
                        lcSqlstr = lcSqlstr + " a.fmrelcode, ";
                        lcSqlstr = lcSqlstr + " a.proccode, ";
                        lcSqlstr = lcSqlstr + " a.clcode, ";
                        lcSqlstr = lcSqlstr + " a.clsegment, ";
                        lcSqlstr = lcSqlstr + " a.shortname, ";
                        lcSqlstr = lcSqlstr + " a.contractpersonname, ";
                        lcSqlstr = lcSqlstr + " a.contractdesignation, ";
                        lcSqlstr = lcSqlstr + " a.contracttype, ";
                        lcSqlstr = lcSqlstr + " a.contracttype1, ";
                        lcSqlstr = lcSqlstr + " a.contracttype2, ";
                        lcSqlstr = lcSqlstr + " a.contracttype3, ";
                        lcSqlstr = lcSqlstr + " a.contracttype4, ";
                        lcSqlstr = lcSqlstr + " a.dpid,  ";
                        lcSqlstr = lcSqlstr + " a.dpname, ";
                        lcSqlstr = lcSqlstr + " a.cltype, ";
                        lcSqlstr = lcSqlstr + " nvl(a.category1,'') category1, ";
                        lcSqlstr = lcSqlstr + " nvl(a.category2,'') category2, ";
                        lcSqlstr = lcSqlstr + " nvl(a.category3,'') category3, ";
                        lcSqlstr = lcSqlstr + " nvl(a.category4,'') category4, ";
                        lcSqlstr = lcSqlstr + " nvl(a.category5,'') category5, ";
                        lcSqlstr = lcSqlstr + " ' ' as deptype, ";
                        lcSqlstr = lcSqlstr + " ' ' as depname, ";
                        lcSqlstr = lcSqlstr + " a.banknameandacno, ";
                        lcSqlstr = lcSqlstr + " a.pan ";
                        lcSqlstr = lcSqlstr + " from ";
                        // This half reads TableNameAuditAccountDetails, while the first half read
                        // the log table. All filters and binds are repeated, and binding by name
                        // lets both halves share the same parameters.
                        lcSqlstr = lcSqlstr + " " + BLL.BllReportCommon.TableNameAuditAccountDetails + " a inner join gentable gr5 on ";
                        lcSqlstr = lcSqlstr + " a.con_a = gr5.enttypcd and ";
                        lcSqlstr = lcSqlstr + " a.con_b = gr5.entcd and ";
                        lcSqlstr = lcSqlstr + " gr5.enttyp = 'GR5' and ";
                        lcSqlstr = lcSqlstr + " gr5.lad = 1 left outer join gentable gr4 on ";
                        lcSqlstr = lcSqlstr + " a.con_a = gr4.enttypcd and ";
                        lcSqlstr = lcSqlstr + " a.con_b = gr4.entcd and ";
                        lcSqlstr = lcSqlstr + " gr4.enttyp = 'GR4' and ";
                        lcSqlstr = lcSqlstr + " gr4.lad = 1 left outer join gentable gr3 on ";
                        lcSqlstr = lcSqlstr + " a.con_a = gr3.enttypcd and ";
                        lcSqlstr = lcSqlstr + " a.con_b = gr3.entcd and ";
                        lcSqlstr = lcSqlstr + " gr3.enttyp = 'GR3' and ";
                        lcSqlstr = lcSqlstr + " gr3.lad = 1 left outer join gentable gr2 on ";
                        lcSqlstr = lcSqlstr + " a.con_a = gr2.enttypcd and ";
                        lcSqlstr = lcSqlstr + " a.con_b = gr2.entcd and ";
                        lcSqlstr = lcSqlstr + " gr2.enttyp = 'GR2' and ";
                        lcSqlstr = lcSqlstr + " gr2.lad = 1 left outer join ";
                        lcSqlstr = lcSqlstr + " irep_customeraccountdetails i on a.accountnumber = i.accountnumber ";
                        lcSqlstr = lcSqlstr + " where ";
                        lcSqlstr = lcSqlstr + " trim(a.firmnumber)= :firmnumber ";
                        lcSqlstr = lcSqlstr + " " + SubBranch.Replace("a.clb1code", "trim(a.clb1code)");
                        lcSqlstr = lcSqlstr + " " + lcwhr + SubBranch.Replace("a.clb1code", "trim(a.clb2code)");
                        lcSqlstr = lcSqlstr + " and (a.operation='I' or a.operation='U') " + tcExchangefilter + tcBooktypefilter + tcSettlementfilter + strfamily;
                        lcSqlstr = lcSqlstr + " and trunc(a.cdt) >= '" + tdAuditstartdate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "'";
                        lcSqlstr = lcSqlstr + " and trunc(a.cdt) <= '" + tdAuditenddate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "'";
                    }
                    else
                    {
                        // Without the union, Oracle orders the rows by account and then by audit
                        // time.
                        lcSqlstr = lcSqlstr + " order by ";
                        lcSqlstr = lcSqlstr + " a.accountnumber, ";
                        lcSqlstr = lcSqlstr + " a.cdt ";
                    }
                }
                else if (tcOperation == Crystal_Report.AuditReportOld) 
                {
                    // Same account filter as in the AuditReport layout.
                    if (tnIgnoreacctopname == 0)
                    {
                        if (tnAcctorOperator == 1)
                        {
                            lcwhr = " and a.accountnumber in(" + AccountBinds(tcAccountFilter.Replace("*", "%"), loParameters) + ")";
                        }
                        else
                        {
                            lcwhr = " and a.accountnumber not in(" + AccountBinds(tcAccountFilter.Replace("*", "%"), loParameters) + ")";
                        }
                    }
                    // AuditReportOld layout. It has no inactivefrom column, reads the stored
                    // deptypeandname as is, and trims the customer codes. It adds SubBranch once,
                    // unchanged, after the caller's filters. It reads the details table first and
                    // unions the log table, the reverse of the AuditReport order.
                    lcSqlstr = "select  gr5.groupname gdepput, ";
                    lcSqlstr = lcSqlstr + " gr4.groupname                    gdepname, ";
                    lcSqlstr = lcSqlstr + " gr3.groupname                    gtypname, ";
                    lcSqlstr = lcSqlstr + " gr2.groupname                    gsubname, ";
                    lcSqlstr = lcSqlstr + " nvl(a.activefrom, '01-APR-1900')   activefrom, ";
                    lcSqlstr = lcSqlstr + " a.accountnumber, ";
                    lcSqlstr = lcSqlstr + " a.ucctype, ";
                    lcSqlstr = lcSqlstr + " a.name1, ";
                    lcSqlstr = lcSqlstr + " nvl(a.name2, ' ') name2, ";
                    lcSqlstr = lcSqlstr + " nvl(a.name3, ' ') name3, ";
                    lcSqlstr = lcSqlstr + " a.deptypeandname, ";
                    lcSqlstr = lcSqlstr + " a.createdt, ";
                    lcSqlstr = lcSqlstr + " a.clb1code, ";
                    lcSqlstr = lcSqlstr + " a.clb1accountnumber, ";
                    lcSqlstr = lcSqlstr + " a.clb2code, ";
                    lcSqlstr = lcSqlstr + " a.clb2accountnumber, ";
                    lcSqlstr = lcSqlstr + " a.firmcode, ";
                    lcSqlstr = lcSqlstr + " a.firmnumber, ";
                    // These trimmed columns have no alias, so each result column is named after
                    // its expression rather than after the column names used in the AuditReport
                    // layout.
                    lcSqlstr = lcSqlstr + " trim(i.ucc_branchcode), ";
                    lcSqlstr = lcSqlstr + " trim(i.ucc_sbcatcode), ";
                    lcSqlstr = lcSqlstr + " trim(i.ucc_FamilyCode), ";
                    lcSqlstr = lcSqlstr + " trim(i.ucc_subfamilycode), ";
                    lcSqlstr = lcSqlstr + " trim(i.ucc_Dealercode), ";
                    lcSqlstr = lcSqlstr + " trim(i.ucc_teamleadercode), ";
                    lcSqlstr = lcSqlstr + " a.introducercode, ";
                    lcSqlstr = lcSqlstr + " a.fmrelcode, ";
                    lcSqlstr = lcSqlstr + " a.proccode, ";
                    lcSqlstr = lcSqlstr + " a.clcode, ";
                    lcSqlstr = lcSqlstr + " a.clsegment, ";
                    lcSqlstr = lcSqlstr + " a.shortname, ";
                    lcSqlstr = lcSqlstr + " a.contractpersonname, ";
                    lcSqlstr = lcSqlstr + " a.contractdesignation, ";
                    lcSqlstr = lcSqlstr + " a.contracttype, ";
                    lcSqlstr = lcSqlstr + " a.contracttype1, ";
                    lcSqlstr = lcSqlstr + " a.contracttype2, ";
                    lcSqlstr = lcSqlstr + " a.contracttype3, ";
                    lcSqlstr = lcSqlstr + " a.contracttype4, ";
                    lcSqlstr = lcSqlstr + " a.dpid, ";
                    lcSqlstr = lcSqlstr + " a.dpname, ";
                    lcSqlstr = lcSqlstr + " a.cltype, ";
                    lcSqlstr = lcSqlstr + " nvl(a.category1, '') category1, ";
                    lcSqlstr = lcSqlstr + " nvl(a.category2, '') category2, ";
                    lcSqlstr = lcSqlstr + " nvl(a.category3, '') category3, ";
                    lcSqlstr = lcSqlstr + " nvl(a.category4, '') category4, ";
                    lcSqlstr = lcSqlstr + " nvl(a.category5, '') category5, ";
                    lcSqlstr = lcSqlstr + " ' ' as deptype, ";
                    lcSqlstr = lcSqlstr + " ' ' as depname, ";
                    lcSqlstr = lcSqlstr + " a.banknameandacno, ";
                    lcSqlstr = lcSqlstr + " a.pan ";
                    lcSqlstr = lcSqlstr + " from ";
                    // Unlike the AuditReport layout, this first half reads the details table, and
                    // the union below adds the log table.
                    lcSqlstr = lcSqlstr + " " + BLL.BllReportCommon.TableNameAuditAccountDetails + " a inner join gentable gr5 on  ";
                    lcSqlstr = lcSqlstr + " a.con_a = gr5.enttypcd and ";
                    lcSqlstr = lcSqlstr + " a.con_b = gr5.entcd and ";
                    lcSqlstr = lcSqlstr + " gr5.enttyp = " + "'" + "GR5" + "'" + " and ";
                    lcSqlstr = lcSqlstr + " gr5.lad = 1 left outer join gentable gr4 on  ";
                    lcSqlstr = lcSqlstr + " a.con_a =  gr4.enttypcd and ";
                    lcSqlstr = lcSqlstr + " a.con_b =  gr4.entcd and  ";
                    lcSqlstr = lcSqlstr + " gr4.enttyp = " + "'" + "GR4" + "'" + " and ";
                    lcSqlstr = lcSqlstr + " gr4.lad = 1 left outer join gentable gr3 on ";
                    lcSqlstr = lcSqlstr + " a.con_a =  gr3.enttypcd and ";
                    lcSqlstr = lcSqlstr + " a.con_b =  gr3.entcd and ";
                    lcSqlstr = lcSqlstr + " gr3.enttyp = " + "'" + "GR3" + "'" + " and ";
                    lcSqlstr = lcSqlstr + " gr3.lad = 1 left outer join gentable gr2 on ";
                    lcSqlstr = lcSqlstr + " a.con_a =  gr2.enttypcd and  ";
                    lcSqlstr = lcSqlstr + " a.con_b =  gr2.entcd and ";
                    lcSqlstr = lcSqlstr + " gr2.enttyp = " + "'" + "GR2" + "'" + " and ";
                    lcSqlstr = lcSqlstr + " gr2.lad = 1 left outer join irep_customeraccountdetails i on a.accountnumber = i.accountnumber ";
                    lcSqlstr = lcSqlstr + " where ";
                    lcSqlstr = lcSqlstr + " trim(a.firmnumber) = :firmnumber ";
                    lcSqlstr = lcSqlstr + " " + lcwhr;
                    // SubBranch is applied here as built, against clb1code only; this layout has
                    // no clb2code check.
                    lcSqlstr = lcSqlstr + " and (a.operation = 'I' or a.operation = 'U') " + tcExchangefilter + tcBooktypefilter + tcSettlementfilter + SubBranch + strfamily;
                    lcSqlstr = lcSqlstr + " and trunc(a.cdt) >= '" + tdAuditstartdate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "'";
                    lcSqlstr = lcSqlstr + " and trunc(a.cdt) <= '" + tdAuditenddate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "'";
                    // Same restriction test as in the AuditReport layout; when it holds, the rows
                    // are sorted after the fill rather than by an order by.
                    if (loLdcommon.glRestrictAuditlogofLDBO && IsLdboDatabase)
                    {
                        lcSqlstr = lcSqlstr + " union  ";
                        lcSqlstr = lcSqlstr + " select gr5.groupname gdepput, ";
                        lcSqlstr = lcSqlstr + " gr4.groupname                    gdepname, ";
                        lcSqlstr = lcSqlstr + " gr3.groupname                    gtypname, ";
                        lcSqlstr = lcSqlstr + " gr2.groupname                    gsubname, ";
                        lcSqlstr = lcSqlstr + " nvl(a.activefrom, '01-APR-1900')   activefrom, ";
                        lcSqlstr = lcSqlstr + " a.accountnumber, ";
                        lcSqlstr = lcSqlstr + " a.ucctype, ";
                        lcSqlstr = lcSqlstr + " a.name1, ";
                        lcSqlstr = lcSqlstr + " nvl(a.name2, ' ') name2, ";
                        lcSqlstr = lcSqlstr + " nvl(a.name3, ' ') name3, ";
                        lcSqlstr = lcSqlstr + " a.deptypeandname, ";
                        lcSqlstr = lcSqlstr + " a.createdt, ";
                        lcSqlstr = lcSqlstr + " a.clb1code, ";
                        lcSqlstr = lcSqlstr + " a.clb1accountnumber, ";
                        lcSqlstr = lcSqlstr + " a.clb2code, ";
                        lcSqlstr = lcSqlstr + " a.clb2accountnumber, ";
                        lcSqlstr = lcSqlstr + " a.firmcode, ";
                        lcSqlstr = lcSqlstr + " a.firmnumber, ";
                        lcSqlstr = lcSqlstr + " trim(i.ucc_branchcode), ";
                        lcSqlstr = lcSqlstr + " trim(i.ucc_sbcatcode), ";
                        lcSqlstr = lcSqlstr + " trim(i.ucc_FamilyCode), ";
                        lcSqlstr = lcSqlstr + " trim(i.ucc_subfamilycode), ";
                        lcSqlstr = lcSqlstr + " trim(i.ucc_Dealercode), ";
                        lcSqlstr = lcSqlstr + " trim(i.ucc_teamleadercode), ";
                        lcSqlstr = lcSqlstr + " a.introducercode, ";
                        lcSqlstr = lcSqlstr + " a.fmrelcode, ";
                        lcSqlstr = lcSqlstr + " a.proccode, ";
                        lcSqlstr = lcSqlstr + " a.clcode, ";
                        lcSqlstr = lcSqlstr + " a.clsegment, ";
                        lcSqlstr = lcSqlstr + " a.shortname, ";
                        lcSqlstr = lcSqlstr + " a.contractpersonname, ";
                        lcSqlstr = lcSqlstr + " a.contractdesignation, ";
                        lcSqlstr = lcSqlstr + " a.contracttype, ";
                        lcSqlstr = lcSqlstr + " a.contracttype1, ";
                        lcSqlstr = lcSqlstr + " a.contracttype2, ";
                        lcSqlstr = lcSqlstr + " a.contracttype3, ";
                        lcSqlstr = lcSqlstr + " a.contracttype4, ";
                        lcSqlstr = lcSqlstr + " a.dpid, ";
                        lcSqlstr = lcSqlstr + " a.dpname, ";
                        lcSqlstr = lcSqlstr + " a.cltype, ";
                        lcSqlstr = lcSqlstr + " nvl(a.category1, '') category1, ";
                        lcSqlstr = lcSqlstr + " nvl(a.category2, '') category2, ";
                        lcSqlstr = lcSqlstr + " nvl(a.category3, '') category3, ";
                        lcSqlstr = lcSqlstr + " nvl(a.category4, '') category4, ";
                        lcSqlstr = lcSqlstr + " nvl(a.category5, '') category5, ";
                        lcSqlstr = lcSqlstr + " ' ' as deptype, ";
                        lcSqlstr = lcSqlstr + " ' ' as depname, ";
                        lcSqlstr = lcSqlstr + " a.banknameandacno, ";
                        lcSqlstr = lcSqlstr + " a.pan ";
                        // The union half reads the log table with the same filters and binds.
                        lcSqlstr = lcSqlstr + " from " + BLL.BllReportCommon.TableNameAuditAccountDetailslog + " a inner join gentable gr5 on  ";
                        lcSqlstr = lcSqlstr + " a.con_a = gr5.enttypcd and ";
                        lcSqlstr = lcSqlstr + " a.con_b = gr5.entcd and ";
                        lcSqlstr = lcSqlstr + " gr5.enttyp = " + "'" + "GR5" + "'" + " and ";
                        lcSqlstr = lcSqlstr + " gr5.lad = 1 left outer join gentable gr4 on  ";
                        lcSqlstr = lcSqlstr + " a.con_a =  gr4.enttypcd and ";
                        lcSqlstr = lcSqlstr + " a.con_b =  gr4.entcd and  ";
                        lcSqlstr = lcSqlstr + " gr4.enttyp = " + "'" + "GR4" + "'" + " and ";
                        lcSqlstr = lcSqlstr + " gr4.lad = 1 left outer join gentable gr3 on ";
                        lcSqlstr = lcSqlstr + " a.con_a =  gr3.enttypcd and ";
                        lcSqlstr = lcSqlstr + " a.con_b =  gr3.entcd and ";
                        lcSqlstr = lcSqlstr + " gr3.enttyp = " + "'" + "GR3" + "'" + " and ";
                        lcSqlstr = lcSqlstr + " gr3.lad = 1 left outer join gentable gr2 on ";
                        lcSqlstr = lcSqlstr + " a.con_a =  gr2.enttypcd and  ";
                        lcSqlstr = lcSqlstr + " a.con_b =  gr2.entcd and ";
                        lcSqlstr = lcSqlstr + " gr2.enttyp = " + "'" + "GR2" + "'" + " and ";
                        lcSqlstr = lcSqlstr + " gr2.lad = 1 left outer join irep_customeraccountdetails i on a.accountnumber = i.accountnumber ";
                        lcSqlstr = lcSqlstr + " where ";
                        lcSqlstr = lcSqlstr + " trim(a.firmnumber) = :firmnumber ";
                        lcSqlstr = lcSqlstr + " " + lcwhr;
                        lcSqlstr = lcSqlstr + " and (a.operation = 'I' or a.operation = 'U') " + tcExchangefilter + tcBooktypefilter + tcSettlementfilter + SubBranch + strfamily;
                        lcSqlstr = lcSqlstr + " and trunc(a.cdt) >= '" + tdAuditstartdate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "'";
                        lcSqlstr = lcSqlstr + " and trunc(a.cdt) <= '" + tdAuditenddate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "'";
                    }
                    else
                    {
                        // Without the union, the rows come back ordered by account and then by
                        // audit time.
                        lcSqlstr = lcSqlstr + " order by ";
                        lcSqlstr = lcSqlstr + " a.accountnumber, ";
                        lcSqlstr = lcSqlstr + " a.cdt ";
                    }
                }

                using OracleCommand loCommand = new OracleCommand(lcSqlstr, loLdcommon.gcConn);
                // Binding by name is needed because the same bind names can appear more than once:
                // twice for SubBranch in the AuditReport layout, and again in each union half.
                // Positional binding would expect one parameter for each placeholder.
                loCommand.BindByName = true;
                // When tcOperation matches neither layout, lcSqlstr is still empty, so no
                // parameter is attached. Otherwise the firm number goes first, followed by the
                // filter binds collected above.
                if (lcSqlstr.Contains(":firmnumber"))
                {
                    loCommand.Parameters.Add(new OracleParameter("firmnumber", loLdcommon.gcFirmnumber));
                    loCommand.Parameters.AddRange(loParameters.ToArray());
                }
                // The adapter is kept on loLdcommon; the finally block disposes it and clears the
                // field.
                loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
                loLdcommon.moDataadapter.Fill(loDt);
                // The union query has no order by, so the rows are sorted here by account number
                // only. The plain query orders by account and then by audit time.
                if (loLdcommon.glRestrictAuditlogofLDBO && IsLdboDatabase)
                {
                    loDt.DefaultView.Sort = "ACCOUNTNUMBER";
                    // ToTable returns a new table holding the rows in view order, and that table
                    // replaces the unsorted one.
                    loDt = loDt.DefaultView.ToTable();  //used to sort the oracle query.
                }

                // Both layouts name the result table after the log table, so consumers find it
                // under this one name whichever layout ran.
                loDt.TableName = BLL.BllReportCommon.TableNameAuditAccountDetailslog;

                loDs.Tables.Add(loDt);

                // On success, gcErrormessage carries the record count message, not an error.
                loLdcommon.gcErrormessage = CommonLoaders.Messages.recCount + loDt.Rows.Count.ToString();

                // The connection is closed here and disposed again in the finally block.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                lcSqlstr = null;

                return loDs;

            }
            catch (Exception err)
            {
                string lcLinenumber = string.Empty;
                // Pulls a line number out of the stack trace when it contains at line, matched
                // without regard to case, at a position after the start. The text from six
                // characters past where "at line" is found is kept. With no match, lcLinenumber
                // stays empty.
                if (Regex.IsMatch(err.StackTrace, "(?i)\\bat line*?\\b"))
                {
                    if (Regex.Match(err.StackTrace, "(?i)\\bat line*?\\b").Index > 0)
                    {
                        lcLinenumber = err.StackTrace.Substring((err.StackTrace.IndexOf("at line", 0)) + 6);
                    }
                }
                // The message combines the exception text, the method name and the extracted line
                // number.
                loLdcommon.gcErrormessage = CommonLoaders.Messages.msgMethodException
                                              + err.Message + Environment.NewLine
                                              + CommonLoaders.Messages.msgMethodName + System.Reflection.MethodBase.GetCurrentMethod().Name
                                              + CommonLoaders.Messages.msgLineNoColon + lcLinenumber;

                // The SQL built so far goes to the error log together with the stack trace, the
                // firm number and BSEModuleUserId, so the failed query can be seen next to its
                // error.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name,
                                                     err.StackTrace, loLdcommon.gcErrormessage,
                                                     loLdcommon.gcFirmnumber, Constants.BSEModuleUserId,
                                                     lcSqlstr);

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // Failures return null, as the early checks do; callers tell these cases apart
                // only by gcErrormessage.
                return null;
            }
            finally
            {
                // Runs on every path, early returns included. The adapter is disposed if one was
                // made, and the connection is disposed and gcConn is set to null, so loLdcommon
                // needs a new open connection before the next call.
                if (loLdcommon.moDataadapter != null)
                {
                    loLdcommon.moDataadapter.Dispose();
                }
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        } //- getAuditDemat

        // The codes of the caller's quoted account list as binds :acctcode0, :acctcode1, ..., each value added to taParameters.
        private static string AccountBinds(string tcAccountlist, List<OracleParameter> taParameters)
        {
            // Each code that SplitAccountcodes returns gets its own bind.
            List<string> laAccountcodes = SplitAccountcodes(tcAccountlist);
            for (int lnCount = 0; lnCount < laAccountcodes.Count; lnCount++)
            {
                // The index in the name matches the placeholder built below, so code N is bound as
                // acctcodeN.
                taParameters.Add(new OracleParameter("acctcode" + lnCount, laAccountcodes[lnCount]));
            }
            // Example: three codes give ":acctcode0,:acctcode1,:acctcode2"; an empty list gives an
            // empty string.
            return string.Join(",", laAccountcodes.Select((lcCode, lnIndex) => ":acctcode" + lnIndex));
        }

    }
}
