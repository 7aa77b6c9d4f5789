/*
 * Builds one Oracle query for an audit journal report and returns its rows as one table named
 * DATATABLEG inside a new DataSet. The query's shape depends on the operation name: WEBSERVICE,
 * BranchAmendment and CLAIM each build their own query. Branch, operator, voucher, date and sort
 * filters are built as SQL text fragments and spliced into that query. Operator codes, voucher
 * bounds, firm and branch codes are bound as named parameters, while the dates and the financial
 * year are written into the SQL text. After the fill, some paths re-sort rows in memory, and CLAIM
 * rows have eight text columns decoded from Base64. The shared loLdcommon object supplies the open
 * connection, branch lists and flags, and receives status or error text in gcErrormessage; on
 * every exit its adapter and connection are disposed and set to null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Security.AccessControl;

using Oracle.ManagedDataAccess.Client;
using Ldcommon;
using BLL;
namespace Auditreports
{
    public partial class Audit : BllDisposable
    {
        /// <summary>
        /// Returns the filled DataSet, or null on any failure, with the reason left in
        /// loLdcommon.gcErrormessage. A value of 0 in tnOperator filters by the '|'-separated codes
        /// in tcOperatorCode, and 0 in tnVoucher applies the tcVoucherFrom..tcVoucherTo range.
        /// tnVoucherDate and tnSortingFilter are read only on the BranchAmendment path. The caller
        /// must pass an already open connection in loLdcommon.gcConn, because this method never
        /// opens one and always disposes it.
        /// </summary>
        public DataSet getAuditJournal(ldclasslibrary loLdcommon, DateTime tdAuditstartdate, DateTime tdAuditenddate, int tnOperator, string tcOperatorCode, int tnVoucher, string tcVoucherFrom, string tcVoucherTo, int tnVoucherDate, int tnSortingFilter, string tcOperation)
        {
            // Declared outside the try block so the catch can write the partly or fully built SQL
            // text to the error log.
            string lcSqlQuery = string.Empty;
            DataSet loDsAudit = new DataSet();
            string lcBranchWhere = string.Empty;
            string lcOperatorWhere = string.Empty;
            bool llResult;
            try
            {
                // The connection must already be open. Returning here still runs the finally
                // block, which disposes gcConn and sets it to null.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "ERR1001: Connection Failed";
                    return null;
                }
                // The nested tests fail only for a 32-bit process on a 64-bit OS. A 32-bit OS
                // passes through unchanged.
                if (System.Environment.Is64BitOperatingSystem)
                    if (!System.Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "ERR1000: Please run the application in 64x.";
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        return null;
                    }

                /////Branch Filter - START 
                lcBranchWhere = string.Empty;
                lcOperatorWhere = string.Empty;
                // A branch filter is built only when gcBranchid is non-null, starts with "(" and
                // is not exactly "()". Otherwise lcBranchWhere stays empty and the query covers
                // every branch of the firm.
                if (loLdcommon.gcBranchid != null)
                    if (loLdcommon.gcBranchid.Substring(0, 1) == "(")
                        if (loLdcommon.gcBranchid != "()")
                        {
                            // gnSubho == 1 builds an OR group with one numbered placeholder per
                            // gaSubbranchho entry. These are bound later by index as BRANCHCODE0,
                            // BRANCHCODE1 and so on.
                            if (loLdcommon.gnSubho == 1)
                            {
                                // List of sub branches filter
                                lcBranchWhere = " AND (";
                                // Worked example: for entries {"A","B",""}, index 0 adds "
                                // M.BRANCHCODE=:BRANCHCODE0" and, since entry 1 is not blank, "
                                // OR". Index 1 adds " M.BRANCHCODE=:BRANCHCODE1", sees the blank
                                // entry 2, closes with ") " and breaks.
                                for (int lnSubbranchhocnt = 0; lnSubbranchhocnt <= loLdcommon.gaSubbranchho.Length - 1; lnSubbranchhocnt++)
                                {
                                    // All three operation cases append the same text, so the
                                    // operation name does not change the sub-branch group.
                                    if (tcOperation == "CLAIM")
                                    {
                                        lcBranchWhere = lcBranchWhere + " M.BRANCHCODE=:BRANCHCODE" + lnSubbranchhocnt;
                                    }
                                    else if (tcOperation == "WEBSERVICE")
                                    {
                                        lcBranchWhere = lcBranchWhere + " M.BRANCHCODE=:BRANCHCODE" + lnSubbranchhocnt;
                                    }
                                    else
                                    {
                                        lcBranchWhere = lcBranchWhere + " M.BRANCHCODE=:BRANCHCODE" + lnSubbranchhocnt;
                                    }
                                    // The look-ahead runs only when another entry exists. On the
                                    // last entry the group is left unclosed, and the check after
                                    // the loop adds the closing parenthesis.
                                    if (lnSubbranchhocnt + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[lnSubbranchhocnt + 1].Trim() != string.Empty)
                                            lcBranchWhere += " OR";
                                        else { lcBranchWhere += ") "; break; }
                                    }
                                }
                                // Closes the group when the loop ran to the end without meeting a
                                // blank entry. For example, {"A","B"} ends with ":BRANCHCODE1", so
                                // ") " is added here.
                                if (!lcBranchWhere.EndsWith(") ")) lcBranchWhere += ") ";


                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1)
                                {
                                    lcOperatorWhere += " AND (";
                                    for (int lnSubbranchfilter = 0; lnSubbranchfilter <= loLdcommon.gaSubbranchcode.Length - 1; lnSubbranchfilter++)
                                    {
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcOperatorWhere = lcOperatorWhere + " FAMILYNUMBER=" + loLdcommon.gaSubbranchcode[lnSubbranchfilter] + "|";
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcOperatorWhere = lcOperatorWhere + " SUBFAMILYNUMBER=" + loLdcommon.gaSubbranchcode[lnSubbranchfilter] + "|";
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            lcOperatorWhere = lcOperatorWhere + " DEALERNUMBER=" + loLdcommon.gaSubbranchcode[lnSubbranchfilter] + "|";
                                        }

                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            lcOperatorWhere = lcOperatorWhere + " TEAMLEADERNUMBER=" + loLdcommon.gaSubbranchcode[lnSubbranchfilter] + "|";
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            lcOperatorWhere = lcOperatorWhere + " INTRODUCERNUMBER=" + loLdcommon.gaSubbranchcode[lnSubbranchfilter] + "|";
                                        }
                                        else
                                        {
                                            lcOperatorWhere = lcOperatorWhere + " RELATIONSHIPNUMBER=" + loLdcommon.gaSubbranchcode[lnSubbranchfilter] + "|";
                                        }
                                        if (lnSubbranchfilter + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[lnSubbranchfilter + 1].Trim() != string.Empty)
                                                lcOperatorWhere += " OR";
                                            else
                                            { lcOperatorWhere += ")"; break; }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Single-branch case: each form uses the placeholder :BRANCHCODE,
                                // bound from gcBranchcode. The CLAIM form uses it twice, which
                                // still needs only one parameter because binding is by name.
                                if (tcOperation == "CLAIM")
                                {
                                    lcBranchWhere = " AND (M.BRANCHCODE=:BRANCHCODE";
                                    lcBranchWhere = lcBranchWhere + " OR M.BRANCHCODE IN (SELECT :BRANCHCODE FROM DUAL))";
                                }
                                else if (tcOperation == "WEBSERVICE")
                                {
                                    lcBranchWhere = " AND M.BRANCHCODE=:BRANCHCODE";
                                }
                                else
                                {
                                    lcBranchWhere = " AND M.BRANCHCODE=:BRANCHCODE";
                                }
                            }
                        }

                /////Branch Filter - END

                //// Operator Filter - START
                if (string.IsNullOrWhiteSpace(tcOperatorCode))
                {
                    // For entire operatros
                    llResult = true;
                }
                else
                {
                    // llResult is true for a blank operator list, or when the character "1"
                    // appears anywhere in the code string. For example, "21|30" gives true and
                    // "20|30" gives false. Together with glRestrictAuditlogofLDBO, it selects the
                    // split-by-origin UNION query and the in-memory re-sort after the fill.
                    if (tcOperatorCode.IndexOf("1") >= 0)
                        llResult = true;
                    else
                        llResult = false;
                }
                // One list gathers every bind parameter from all fragments. Their order does not
                // matter because the command binds by name.
                DataTable laDatatable = new DataTable();
                List<OracleParameter> laParameters = new List<OracleParameter>();
                string lcOperatorcode = string.Empty;
                string lcVouchercode = string.Empty;
                string lcVoucherdatecode = string.Empty;
                string lcSortingcode = string.Empty;
                // WEBSERVICE path: the SQL text is left open inside the inner subquery, and one of
                // the two branches below closes it.
                if (tcOperation == "WEBSERVICE")
                {
                    // Any tnOperator other than 0 leaves the operator filter empty, so all
                    // operators are included.
                    if (tnOperator == 0)
                    {
                        lcOperatorcode = " AND OPERATORCODE IN (" + BindOperatorCodes(tcOperatorCode, laParameters) + ")";
                    }
                    // AUDITNATUREMASTER is joined through the WHERE clause, which drops audit rows
                    // whose activity code has no match. Dates are formatted with the invariant
                    // culture as dd-MM-yyyy so the literal always matches the 'DD-MM-YYYY' mask.
                    // The output AUDITDATE uses HH, a 12-hour clock.
                    lcSqlQuery = @"SELECT TO_CHAR(AUDITDATE,'DD-MM-YYYY HH:MI:SS') AUDITDATE,RECORDNUMBER VOUCHERNO,USAGE, to_char(RECORDDATE,'DD-MM-YYYY') VOUCHERDATE,OPERATOR,ACTIVITY,MENU,Shortdescription,devicename host,operatorip systemip,osname,SCREENNAME,
                                    SERVERIP,productname,productversion,productvendor,proxiedip from (
                                                    SELECT M.AUDITDATE, NVL(M.BRANCH_RECORDNUMBER,M.RECORDNUMBER) RECORDNUMBER, AM.USAGE, NVL(M.BRANCH_RECORDDATE,M.RECORDDATE) RECORDDATE, A.OPERATORNAME OPERATOR,
                                                    M.ACTIVITY,AM.Shortdescription, M.SCREENNAME, M.SERVERIP, M.PRODUCTNAME, M.PRODUCTVERSION, M.PRODUCTVENDOR, M.PROXIEDIP, M.OPERATORID, M.ACTIVITYCODE, S.METADATA MENU,'' Host,M.DEVICENAME devicename,m. operatoripwan operatorip,AM.OSNAME osname
                                                    FROM AUDITNATUREMASTER AM,( OPERATORMASTER A RIGHT OUTER  JOIN AUDITMASTER M ON M.OPERATORCODE=A.CODE) LEFT OUTER JOIN  
                                                    SCREENMASTER S ON M.SCREENCODE=S.CODE LEFT OUTER JOIN USERMASTER U ON M.OPERATORID=U.GLOBALIDTAG WHERE M.ACTIVITYCODE=AM.CODE AND M.FIRMNUMBER=:FIRMNUMBER" + lcOperatorcode + @"
                                                    AND M.AUDITDATE>=TO_DATE('" + tdAuditstartdate.ToString("dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + @"','DD-MM-YYYY') AND M.AUDITDATE<=TO_DATE('" + tdAuditenddate.ToString("dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "','DD-MM-YYYY')" + lcBranchWhere;
                    // Split form: the first half keeps data origin 0, and a NULL origin counts as
                    // 0 through NVL. The second half keeps origin 2.
                    if (loLdcommon.glRestrictAuditlogofLDBO && llResult)
                    {
                        lcSqlQuery += @"
                                                    AND NVL(M.DATAORIGIN,0)=0)";
                        lcSqlQuery += " UNION ALL ";
                        // Same columns and filters as the first half, but AUDITNATUREMASTER is
                        // LEFT OUTER joined. Origin-2 rows without a matching activity code are
                        // therefore kept, with null USAGE, Shortdescription and osname.
                        lcSqlQuery += @"SELECT TO_CHAR(AUDITDATE,'DD-MM-YYYY HH:MI:SS') AUDITDATE,RECORDNUMBER VOUCHERNO,USAGE, to_char(RECORDDATE,'DD-MM-YYYY') VOUCHERDATE,OPERATOR,ACTIVITY,MENU,Shortdescription,devicename host,operatorip systemip,osname,SCREENNAME,
                                    SERVERIP,productname,productversion,productvendor,proxiedip from (
                                                    SELECT M.AUDITDATE, NVL(M.BRANCH_RECORDNUMBER,M.RECORDNUMBER) RECORDNUMBER, AM.USAGE, NVL(M.BRANCH_RECORDDATE,M.RECORDDATE) RECORDDATE, A.OPERATORNAME OPERATOR,
                                                    M.ACTIVITY,AM.Shortdescription, M.SCREENNAME, M.SERVERIP, M.PRODUCTNAME, M.PRODUCTVERSION, M.PRODUCTVENDOR, M.PROXIEDIP, M.OPERATORID, M.ACTIVITYCODE, S.METADATA MENU,'' Host,M.DEVICENAME devicename,m. operatoripwan operatorip,AM.OSNAME osname
                                                    FROM ( OPERATORMASTER A RIGHT OUTER  JOIN AUDITMASTER M ON M.OPERATORCODE=A.CODE) LEFT OUTER JOIN  
                                                    SCREENMASTER S ON M.SCREENCODE=S.CODE LEFT OUTER JOIN USERMASTER U ON M.OPERATORID=U.GLOBALIDTAG LEFT OUTER JOIN AUDITNATUREMASTER AM ON M.ACTIVITYCODE=AM.CODE WHERE M.FIRMNUMBER=:FIRMNUMBER" + lcOperatorcode + @"
                                                    AND M.AUDITDATE>=TO_DATE('" + tdAuditstartdate.ToString("dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + @"','DD-MM-YYYY') AND M.AUDITDATE<=TO_DATE('" + tdAuditenddate.ToString("dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "','DD-MM-YYYY')" + lcBranchWhere;
                        // This ORDER BY sorts the whole UNION on the formatted AUDITDATE text. The
                        // in-memory sort after the fill replaces this order with ACTIVITY,
                        // AUDITDATE.
                        lcSqlQuery += @"
                                                    AND NVL(M.DATAORIGIN,0)=2)
                                                    ORDER BY AUDITDATE DESC";
                    }
                    else
                    {
                        // Single form: origins 0 and 2 come in one query with the inner join, and
                        // the outer WHERE drops rows whose activity code is 974.
                        lcSqlQuery += @"
                                                    AND NVL(M.DATAORIGIN,0) IN (0,2)) WHERE activitycode != 974
                                                    ORDER BY AUDITDATE DESC";
                    }
                }
                else if (tcOperation == "BranchAmendment")
                {
                    // BranchAmendment path: the filters sit inside an inline view, and the branch,
                    // origin and financial-year tests are applied outside it.
                    if (tnOperator == 0)
                    {
                        lcOperatorcode = " AND OPERATORCODE IN (" + BindOperatorCodes(tcOperatorCode, laParameters) + ")";
                    }
                    if (tnVoucher == 0)
                    {
                        // The voucher bounds are bound as strings from tcVoucherFrom and
                        // tcVoucherTo. The range is inclusive at both ends.
                        lcVouchercode = " AND RECORDNUMBER>=:VOUCHERFROM AND RECORDNUMBER<=:VOUCHERTO";
                        laParameters.Add(new OracleParameter("VOUCHERFROM", tcVoucherFrom));
                        laParameters.Add(new OracleParameter("VOUCHERTO", tcVoucherTo));
                    }
                    // tnVoucherDate == 1 applies the date range to the record date. Any other
                    // value applies it to the audit date.
                    if (tnVoucherDate == 1)
                    {
                        lcVoucherdatecode = " AND RECORDDATE>=TO_DATE('" + tdAuditstartdate.ToString("dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + @"','DD-MM-YYYY')  AND RECORDDATE<=TO_DATE('" + tdAuditenddate.ToString("dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "','DD-MM-YYYY')";
                    }
                    else
                    {
                        lcVoucherdatecode = "  AND M.AUDITDATE>=TO_DATE('" + tdAuditstartdate.ToString("dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + @"','DD-MM-YYYY') 
                                             AND M.AUDITDATE<=TO_DATE('" + tdAuditenddate.ToString("dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "','DD-MM-YYYY')";
                    }
                    // The ordinals refer to the inner select list: 1 is AUDITDATE, 5 is OPERATOR
                    // and 7 is Shortdescription. Negative values act like their positive
                    // counterparts, and any other value adds no ORDER BY.
                    switch (Math.Abs(tnSortingFilter))
                    {
                        case 1: // ACTIVITY GROUP
                            {
                                lcSortingcode = " ORDER BY 7 ASC";
                                break;
                            }
                        case 2: // AUDIT DATE GROUP
                            {
                                lcSortingcode = " ORDER BY 1 ASC";
                                break;
                            }
                        case 3: // OPERATOR GROUP
                            {
                                lcSortingcode = " ORDER BY 5 ASC";
                                break;
                            }
                    }

                    // The inner select also exposes M.BRANCHCODE, M.DATAORIGIN and
                    // M.FINANCIALYEAR. The outer WHERE, whose view alias is also M, can then
                    // filter on them, and lcBranchWhere's "M.BRANCHCODE" resolves there.
                    lcSqlQuery = @" SELECT TO_CHAR(AUDITDATE,'DD-MM-YYYY HH:MI:SS') AUDITDATE,RECORDNUMBER VOUCHERNO,USAGE, to_char(RECORDDATE,'DD-MM-YYYY') VOUCHERDATE,OPERATOR,ACTIVITY,MENU,Shortdescription,devicename host,operatorip systemip,osname,SCREENNAME,
                                    SERVERIP,productname,productversion,productvendor,proxiedip from (
                                                    SELECT M.AUDITDATE, NVL(M.BRANCH_RECORDNUMBER,M.RECORDNUMBER) RECORDNUMBER, AM.USAGE, NVL(M.BRANCH_RECORDDATE,M.RECORDDATE) RECORDDATE, A.OPERATORNAME OPERATOR,
                                                    M.ACTIVITY,AM.Shortdescription, M.SCREENNAME, M.SERVERIP, M.PRODUCTNAME, M.PRODUCTVERSION, M.PRODUCTVENDOR, M.PROXIEDIP, M.OPERATORID, M.ACTIVITYCODE, S.METADATA MENU,'' Host,M.DEVICENAME devicename,m. operatoripwan operatorip,AM.OSNAME osname,
                                                    M.BRANCHCODE, M.DATAORIGIN, M.FINANCIALYEAR
                                                    FROM AUDITNATUREMASTER AM,( OPERATORMASTER A RIGHT OUTER  JOIN AUDITMASTER M ON M.OPERATORCODE=A.CODE) LEFT OUTER JOIN  
                                                    SCREENMASTER S ON M.SCREENCODE=S.CODE LEFT OUTER JOIN USERMASTER U ON M.OPERATORID=U.GLOBALIDTAG WHERE M.ACTIVITYCODE=AM.CODE AND M.FIRMNUMBER=:FIRMNUMBER" + lcOperatorcode;
                    // Only rows with a positive record number are kept; a NULL counts as 0 and is
                    // dropped. The sort fragment comes last so it follows every filter inside the
                    // inline view.
                    lcSqlQuery = lcSqlQuery + " AND NVL(M.RECORDNUMBER,0)>0" + lcVouchercode + lcVoucherdatecode + lcSortingcode;
                    // "WHERE 1=1" lets the branch fragment, which starts with AND, be appended
                    // whether or not it is empty.
                    lcSqlQuery = lcSqlQuery + @"
                                    ) M WHERE 1=1" + lcBranchWhere;
                    // Taken together, these two tests keep only rows whose DATAORIGIN is exactly
                    // 0. A NULL passes the NVL test but fails the equality.
                    lcSqlQuery += " AND NVL(M.DATAORIGIN,0) IN (0,2) AND M.DATAORIGIN=0";
                    // The financial year is written into the SQL as an integer literal, not bound.
                    lcSqlQuery = lcSqlQuery + " AND M.FINANCIALYEAR=" + loLdcommon.gnFinancialyear.ToString();
                }
                else if (tcOperation == "CLAIM")
                {
                    // CLAIM path: it uses HH24 for a 24-hour AUDITDATE, adds an ADDITIONALINFO
                    // column cut to its first 50 characters, and puts all filters in the innermost
                    // query.
                    if (tnOperator == 0)
                    {
                        lcOperatorcode = " AND OPERATORCODE IN (" + BindOperatorCodes(tcOperatorCode, laParameters) + ")";

                    }
                    if (tnVoucher == 0)
                    {
                        lcVouchercode = " AND RECORDNUMBER>=:VOUCHERFROM  AND RECORDNUMBER<=:VOUCHERTO";
                        laParameters.Add(new OracleParameter("VOUCHERFROM", tcVoucherFrom));
                        laParameters.Add(new OracleParameter("VOUCHERTO", tcVoucherTo));
                    }

                    lcSqlQuery = @" SELECT TO_CHAR(AUDITDATE,'DD-MM-YYYY HH24:MI:SS') AUDITDATE,RECORDNUMBER VOUCHERNO,USAGE, to_char(RECORDDATE,'DD-MM-YYYY') VOUCHERDATE,OPERATOR,ACTIVITY,MENU,ADDITIONALINFO,Shortdescription,devicename host,operatorip systemip,osname,SCREENNAME,
                                    SERVERIP,productname,productversion,productvendor,proxiedip 
                                    FROM (
                                    SELECT * 
                                    FROM   (
                                           SELECT M.AUDITDATE ,
                                                  NVL(M.BRANCH_RECORDNUMBER,M.RECORDNUMBER) RECORDNUMBER,
                                                  AM.USAGE ,
                                                  NVL(M.BRANCH_RECORDDATE,M.RECORDDATE) RECORDDATE ,
                                                  A.OPERATORNAME OPERATOR,
                                                  M.ACTIVITY,
                                                  AM.Shortdescription ,
                                                  M.SCREENNAME, M.SERVERIP, M.PRODUCTNAME, M.PRODUCTVERSION, M.PRODUCTVENDOR, M.PROXIEDIP,
                                                  M.OPERATORID,
                                                  M.ACTIVITYCODE,
                                                  S.METADATA MENU,
                                                  '' Host,
                                                  M.DEVICENAME devicename,
                                                  m. operatoripwan operatorip,
                                                  AM.OSNAME osname,
                                                  (Select substr(SYSTEM.MT_DG_VOUCHERNO_WITH_UNIT( M.FIRMNUMBER, M.RECORDNUMBER, M.RECORDDATE, M.BRANCH_RECORDNUMBER, M.DEPARTMENTUNITCODE ),1,50 ) from dual) ADDITIONALINFO
                                           FROM   AUDITNATUREMASTER AM ,
                                                  (OPERATORMASTER A RIGHT OUTER JOIN
                                                  AUDITMASTER M ON M.OPERATORCODE = A.CODE)
                                                  LEFT OUTER JOIN SCREENMASTER S ON M.SCREENCODE = S.CODE
                                           LEFT OUTER JOIN USERMASTER U ON M.OPERATORID = U.GLOBALIDTAG
                                           WHERE  M.ACTIVITYCODE  = AM.CODE
                                              AND  M.FIRMNUMBER = :FIRMNUMBER
                                           AND  NVL(M.DATAORIGIN,0)        IN (0,2)
                                              " + lcBranchWhere + lcOperatorcode + lcVouchercode + @"
                                           AND  M.AUDITDATE                 >= TO_DATE('" + tdAuditstartdate.ToString("dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + @"','DD-MM-YYYY')
                                           and m.AUDITDATE                  <= TO_DATE('" + tdAuditenddate.ToString("dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "','DD-MM-YYYY')";
                    // In the split form, this first half is limited to data origin 0.
                    if (loLdcommon.glRestrictAuditlogofLDBO && llResult)
                    {
                        lcSqlQuery += " AND NVL(M.DATAORIGIN,0)=0";
                    }
                    // Closes both nested subqueries and names the result CL, which the
                    // single-query ORDER BY refers to.
                    lcSqlQuery += @"
                                           )
                                    ) CL ";
                    if (loLdcommon.glRestrictAuditlogofLDBO && llResult)
                    {
                        lcSqlQuery += " UNION ALL ";
                        // The second half uses a LEFT OUTER JOIN to AUDITNATUREMASTER and is
                        // limited to origin 2. It has no ORDER BY; these rows are sorted in memory
                        // after the fill.
                        lcSqlQuery += @" SELECT TO_CHAR(AUDITDATE,'DD-MM-YYYY HH24:MI:SS') AUDITDATE,RECORDNUMBER VOUCHERNO,USAGE, to_char(RECORDDATE,'DD-MM-YYYY') VOUCHERDATE,OPERATOR,ACTIVITY,MENU,ADDITIONALINFO,Shortdescription,devicename host,operatorip systemip,osname,SCREENNAME,
                                    SERVERIP,productname,productversion,productvendor,proxiedip 
                                    FROM (
                                    SELECT * 
                                    FROM   (
                                           SELECT M.AUDITDATE ,
                                                  NVL(M.BRANCH_RECORDNUMBER,M.RECORDNUMBER) RECORDNUMBER,
                                                  AM.USAGE ,
                                                  NVL(M.BRANCH_RECORDDATE,M.RECORDDATE) RECORDDATE ,
                                                  A.OPERATORNAME OPERATOR,
                                                  M.ACTIVITY,
                                                  AM.Shortdescription ,
                                                  M.SCREENNAME, M.SERVERIP, M.PRODUCTNAME, M.PRODUCTVERSION, M.PRODUCTVENDOR, M.PROXIEDIP,
                                                  M.OPERATORID,
                                                  M.ACTIVITYCODE,
                                                  S.METADATA MENU,
                                                  '' Host,
                                                  M.DEVICENAME devicename,
                                                  m. operatoripwan operatorip,
                                                  AM.OSNAME osname,
                                                  (Select substr(SYSTEM.MT_DG_VOUCHERNO_WITH_UNIT( M.FIRMNUMBER, M.RECORDNUMBER, M.RECORDDATE, M.BRANCH_RECORDNUMBER, M.DEPARTMENTUNITCODE ),1,50 ) from dual) ADDITIONALINFO
                                           FROM   (OPERATORMASTER A RIGHT OUTER JOIN
                                                  AUDITMASTER M ON M.OPERATORCODE = A.CODE)
                                                  LEFT OUTER JOIN SCREENMASTER S ON M.SCREENCODE = S.CODE
                                           LEFT OUTER JOIN USERMASTER U ON M.OPERATORID = U.GLOBALIDTAG
                                           LEFT OUTER JOIN AUDITNATUREMASTER AM ON M.ACTIVITYCODE = AM.CODE
                                           WHERE  M.FIRMNUMBER = :FIRMNUMBER
                                           AND  NVL(M.DATAORIGIN,0)        IN (0,2)
                                              " + lcBranchWhere + lcOperatorcode + lcVouchercode + @"
                                           AND  M.AUDITDATE                 >= TO_DATE('" + tdAuditstartdate.ToString("dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + @"','DD-MM-YYYY')
                                           and m.AUDITDATE                  <= TO_DATE('" + tdAuditenddate.ToString("dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "','DD-MM-YYYY')";
                        lcSqlQuery += " AND NVL(M.DATAORIGIN,0)=2";
                        lcSqlQuery += @"
                                           )
                                    ) ";
                    }
                    else
                    {
                        // CL.AUDITDATE is the raw date column of the inline view, so this sort is
                        // by date and time rather than by the formatted text.
                        lcSqlQuery += " ORDER BY CL.AUDITDATE DESC";
                    }
                }
                // One FIRMNUMBER parameter, taken from gcFirmnumber, serves every occurrence,
                // including both halves of a UNION.
                if (lcSqlQuery.Contains(":FIRMNUMBER"))
                    laParameters.Add(new OracleParameter("FIRMNUMBER", loLdcommon.gcFirmnumber));
                // The \b keeps numbered placeholders such as :BRANCHCODE0 from counting as the
                // single :BRANCHCODE, because a digit after the name is a word character.
                if (Regex.IsMatch(lcSqlQuery, ":BRANCHCODE\\b"))
                    laParameters.Add(new OracleParameter("BRANCHCODE", loLdcommon.gcBranchcode));
                // Adds a parameter for each numbered placeholder that is present, taking its value
                // from the same index of gaSubbranchho.
                for (int lnSubbranchhocnt = 0; lnSubbranchhocnt <= loLdcommon.gaSubbranchho.Length - 1; lnSubbranchhocnt++)
                    if (lcSqlQuery.Contains(":BRANCHCODE" + lnSubbranchhocnt))
                        laParameters.Add(new OracleParameter("BRANCHCODE" + lnSubbranchhocnt, loLdcommon.gaSubbranchho[lnSubbranchhocnt]));
                // The adapter is kept on loLdcommon and is disposed and cleared in the finally
                // block.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlQuery, loLdcommon.gcConn);
                // Binding by name lets one parameter feed a placeholder that repeats, and makes
                // the order in which parameters were added irrelevant.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                loLdcommon.moDataadapter.SelectCommand.Parameters.AddRange(laParameters.ToArray());
                loLdcommon.moDataadapter.Fill(laDatatable);
                // This re-sort runs only on the split-origin paths, and BranchAmendment is
                // excluded.
                if (loLdcommon.glRestrictAuditlogofLDBO && llResult)
                {
                    if (tcOperation != "BranchAmendment")
                    {
                        if (tcOperation == "CLAIM")
                        {
                            // AUDITDATE is DD-MM-YYYY HH24:MI:SS text: sort on it as YYYYMMDD HH24:MI:SS
                            laDatatable.Columns.Add("AUDITDATESORT", typeof(string), "SUBSTRING(AUDITDATE,7,4)+SUBSTRING(AUDITDATE,4,2)+SUBSTRING(AUDITDATE,1,2)+SUBSTRING(AUDITDATE,11,9)");
                            // DataColumn SUBSTRING is 1-based: year at 7–10, month at 4–5, day at
                            // 1–2, then the space and time from 11. Descending order on that key
                            // puts the newest rows first.
                            laDatatable.DefaultView.Sort = "AUDITDATESORT DESC";
                        }
                        else
                        {
                            // The non-CLAIM split path is sorted ascending by ACTIVITY, then by
                            // the AUDITDATE text. Within one activity, the DD-MM-YYYY text orders
                            // by day of month before month and year.
                            laDatatable.DefaultView.Sort = "ACTIVITY,AUDITDATE";
                        }
                        // Setting the view's sort does not reorder Rows. ToTable copies the rows
                        // in sorted order into a new table, which the decode loop and the caller
                        // then read.
                        laDatatable = laDatatable.DefaultView.ToTable();
                        // Removes the helper key so the caller gets only the query's columns.
                        if (laDatatable.Columns.Contains("AUDITDATESORT"))
                            laDatatable.Columns.Remove("AUDITDATESORT");
                    }
                }
                string lcMenu = string.Empty;
                string lcActivity = string.Empty;
                string lcOperator = string.Empty;
                string lcSystemip = string.Empty;
                string lcHost = string.Empty;
                string lcOsname = string.Empty;
                string lcProxiedip = string.Empty;
                string lcProductvendor = string.Empty;
                // Decoding runs only for CLAIM rows. Each of the eight columns is decoded
                // independently.
                if (tcOperation == "CLAIM")
                {
                    for (int lnRow = 0; lnRow <= laDatatable.Rows.Count - 1; lnRow++)
                    {
                        // A decoded value replaces the stored one only when it is non-empty.
                        // Values that are not valid Base64 come back empty and so keep their
                        // original text.
                        lcMenu = DecryptText(Convert.ToString(laDatatable.Rows[lnRow]["MENU"]), 1, loLdcommon);
                        lcActivity = DecryptText(Convert.ToString(laDatatable.Rows[lnRow]["ACTIVITY"]), 1, loLdcommon);
                        lcOperator = DecryptText(Convert.ToString(laDatatable.Rows[lnRow]["OPERATOR"]), 1, loLdcommon);
                        lcSystemip = DecryptText(Convert.ToString(laDatatable.Rows[lnRow]["systemip"]), 1, loLdcommon);
                        lcHost = DecryptText(Convert.ToString(laDatatable.Rows[lnRow]["host"]), 1, loLdcommon);
                        lcOsname = DecryptText(Convert.ToString(laDatatable.Rows[lnRow]["osname"]), 1, loLdcommon);
                        lcProxiedip = DecryptText(Convert.ToString(laDatatable.Rows[lnRow]["proxiedip"]), 1, loLdcommon);
                        lcProductvendor = DecryptText(Convert.ToString(laDatatable.Rows[lnRow]["productvendor"]), 1, loLdcommon);
                        if (!string.IsNullOrEmpty(lcMenu))
                            laDatatable.Rows[lnRow]["MENU"] = lcMenu;
                        if (!string.IsNullOrEmpty(lcActivity))
                            laDatatable.Rows[lnRow]["ACTIVITY"] = lcActivity;
                        if (!string.IsNullOrEmpty(lcOperator))
                            laDatatable.Rows[lnRow]["OPERATOR"] = lcOperator;
                        if (!string.IsNullOrEmpty(lcSystemip))
                            laDatatable.Rows[lnRow]["systemip"] = lcSystemip;
                        if (!string.IsNullOrEmpty(lcHost))
                            laDatatable.Rows[lnRow]["host"] = lcHost;
                        if (!string.IsNullOrEmpty(lcOsname))
                            laDatatable.Rows[lnRow]["osname"] = lcOsname;
                        if (!string.IsNullOrEmpty(lcProxiedip))
                            laDatatable.Rows[lnRow]["proxiedip"] = lcProxiedip;
                        if (!string.IsNullOrEmpty(lcProductvendor))
                            laDatatable.Rows[lnRow]["productvendor"] = lcProductvendor;
                        lcMenu = string.Empty;
                        lcActivity = string.Empty;
                        lcOperator = string.Empty;
                        lcSystemip = string.Empty;
                        lcHost = string.Empty;
                        lcOsname = string.Empty;
                        lcProxiedip = string.Empty;
                        lcProductvendor = string.Empty;
                    }
                }
                // The caller finds the result under this table name in the returned DataSet.
                laDatatable.TableName = "DATATABLEG";
                loDsAudit.Tables.Add(laDatatable);
                // gcErrormessage carries success status as well as errors; here it holds the row
                // count.
                loLdcommon.gcErrormessage = "MSG1057: No of records fetched: " + laDatatable.Rows.Count;
                lcSqlQuery = null;
                // The connection is closed here, and the finally block then disposes it.
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                return loDsAudit;
            }
            catch (System.Exception ex)
            {
                // lcStack stays empty unless "line" occurs in the stack trace after its first
                // character. When it does, lcStack is taken from six characters past the first
                // occurrence.
                string lcStack = string.Empty;
                if (Regex.IsMatch(ex.StackTrace, "line"))
                    if (Regex.Match(ex.StackTrace, "line").Index > 0)
                        lcStack = ex.StackTrace.Substring(ex.StackTrace.IndexOf("line", 0) + 6);
                // The method name comes from reflection on the running method, so it stays correct
                // if the method is renamed.
                loLdcommon.gcErrormessage = "SP0001: Error in : " + ex.Message + Environment.NewLine + "Method name : " + System.Reflection.MethodBase.GetCurrentMethod().Name + " Line : " + lcStack;
                // lcSqlQuery still holds whatever SQL had been built when the exception occurred,
                // so the log records the failing text.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "1", lcSqlQuery);
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                // Null is the only failure signal; callers read gcErrormessage for the reason.
                return null;
            }
            finally
            {
                // The finally block runs on every exit, including both early returns. Afterwards
                // loLdcommon.gcConn and moDataadapter are null, so the next call needs a new open
                // connection.
                if (loLdcommon.moDataadapter != null)
                    loLdcommon.moDataadapter.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }

        /// <summary>
        /// Splits the codes on '|' and adds one parameter per element, in place, to the caller's
        /// list. It returns the matching placeholder list. For example, "A|B" returns
        /// ":OPERATORCODE0,:OPERATORCODE1" and adds parameters with values "A" and "B".
        /// </summary>
        private static string BindOperatorCodes(string tcOperatorCode, List<OracleParameter> taParameters)
        {
            string[] laCodes = tcOperatorCode.Split('|');
            string lcBindNames = string.Empty;
            for (int lnCode = 0; lnCode <= laCodes.Length - 1; lnCode++)
            {
                if (lnCode > 0)
                    lcBindNames += ",";
                lcBindNames += ":OPERATORCODE" + lnCode;
                taParameters.Add(new OracleParameter("OPERATORCODE" + lnCode, laCodes[lnCode]));
            }
            return lcBindNames;
        }

        // DecryptText: the audit text is stored as Base64 of its UTF-8 bytes (mode 1); text that is not Base64 gives "", so the caller keeps the original.
        private string DecryptText(string tcText, int tnMode, ldclasslibrary loLdcommon)
        {
            try
            {
                // Bytes that are not valid UTF-8 are decoded as replacement characters, not
                // rejected.
                return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(tcText));
            }
            catch (FormatException)
            {
                // Only a FormatException is caught here. Any other exception reaches
                // getAuditJournal's catch and fails the whole report.
                return string.Empty;
            }
        }
    }
}
