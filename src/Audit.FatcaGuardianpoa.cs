/*
 * Runs one Oracle query that lists address details for one firm's records in a save-date range,
 * optionally narrowed by branch, by a grouping column and by an account-name prefix, and returns
 * the rows as a one-table DataSet. Connection, firm, branch and filter settings come from the
 * shared ldclasslibrary object, which also receives the adapter, a status or error text in
 * gcErrormessage, and a disposed, nulled connection. Filter fragments and their OracleParameter
 * objects are built first, then appended to the SQL text and bound by name before the fill. Every
 * exit passes through the finally block, so each call needs a fresh open connection.
 */
namespace Auditreports
{
    using System;
    using System.Data;
    using System.Reflection;

    using Microsoft.VisualBasic;
    using Oracle.ManagedDataAccess.Client;



    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Text.RegularExpressions;

    using BLL;


    using Ldcommon;

    using oResources;

    public partial class Audit : BllDisposable
    {


        /// <summary>
        /// Returns the filled DataSet, or null when the connection is not open, when a 32-bit
        /// process runs on a 64-bit OS, or when any exception occurs; in each null case
        /// gcErrormessage holds the reason, and on success it holds the row count.
        /// </summary>
        public DataSet getAuditFatcaGuardianpoa(

     Ldcommon.ldclasslibrary loLdcommon,
     DateTime tdAuditstartdate,
     DateTime tdAuditenddate,
     int tnAcctorOperator,
     string tcAccountcode,
     int tnIgnoreacctopname)
        {
            // Declared outside the try block so the catch can pass whatever SQL text was built
            // before the failure to the error log; it is empty if the failure came earlier.
            string lcSqlcmd = string.Empty;
            System.Data.DataSet loDataset = new System.Data.DataSet();

            try
            {
                // Only an already open connection is accepted; any other state returns null with a
                // resource message, and the finally block still disposes the connection.
                switch (loLdcommon.gcConn.State)
                {
                    case ConnectionState.Open:
                        break;
                    default:
                        loLdcommon.gcErrormessage = oResourceManager.GetString(1);
                        return null;
                }


                // On a 32-bit OS this check is skipped, so only a 32-bit process on a 64-bit OS is
                // refused.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (Environment.Is64BitProcess == false)
                    {
                        loLdcommon.gcErrormessage = oResourceManager.GetString("NEEDS64");
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }


                // Both fragments stay empty unless the branch rules below apply, so by default no
                // branch or grouping filter reaches the WHERE clause.
                string lcBranchidstr = "";
                string lcFamilyidstr = "";
                // Parameters are collected here in build order, which differs from their order in
                // the SQL text; binding by name further down makes that harmless.
                List<OracleParameter> loParameters = new List<OracleParameter>();

                // Branch filtering applies only to a non-null gcBranchid that starts with "T" and
                // is not "TWL"; gnSubho then picks a multi-branch OR group or a single
                // gcBranchcode match.
                if (loLdcommon.gcBranchid != null)
                {
                    if (loLdcommon.gcBranchid.Substring(0, 1) == "T")
                    {
                        if (loLdcommon.gcBranchid != "TWL")
                        {
                            if (loLdcommon.gnSubho == 1)
                            {
                                int i = 1;
                                lcBranchidstr = "AND ( ";
                                {
                                    i = 0;
                                    // Each element adds one ":pBranchN" comparison and parameter.
                                    // The first element is always used; blankness is only tested
                                    // on the following element, which ends the group. Example:
                                    // {"B1","B2",""} gives "AND ( ... :pBranch0 OR ... :pBranch1
                                    // )" with two parameters.
                                    for (i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                                    {
                                        lcBranchidstr = lcBranchidstr + " TRIM(LDAG.BRANCHID) = :pBranch" + i + " ";
                                        loParameters.Add(new OracleParameter("pBranch" + i, (object)loLdcommon.gaSubbranchho[i] ?? DBNull.Value));

                                        if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
                                            {
                                                lcBranchidstr = lcBranchidstr + " OR ";
                                            }
                                            else
                                            {
                                                lcBranchidstr = lcBranchidstr + ")";
                                                break;
                                            }
                                        }
                                    }
                                    // Closes the group when the loop ran to the array's end
                                    // without meeting a blank element, since the break path has
                                    // already added ")".
                                    if (!lcBranchidstr.EndsWith(")")) lcBranchidstr = lcBranchidstr + ")";
                                }

                                // The non-short-circuit | still yields true when any one of the
                                // seven flags equals 1; the grouping filter is only built inside
                                // the multi-branch case.
                                if (loLdcommon.gnFamilyfilter == 1  // Family
                                      | loLdcommon.gnSubFamilyfilter == 1
                                      | loLdcommon.gnDealerfilter == 1
                                      | loLdcommon.gnTeamleaderfilter == 1
                                      | loLdcommon.gnIntroducerfilter == 1
                                      | loLdcommon.gnRelationshipfilter == 1
                                      | loLdcommon.gnCurDealerfilter == 1)
                                {
                                    i = 0;
                                    lcFamilyidstr = "AND ( ";
                                    {
                                        i = 0;
                                        // The values come from gaSubbranchcode and end at the
                                        // first blank following element, exactly as in the branch
                                        // loop, giving ":pFamilyN" comparisons joined by OR.
                                        for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                        {
                                            // The column is chosen by the first flag set, in the
                                            // order family, sub-family, dealer, current dealer,
                                            // team leader, introducer; when only
                                            // gnRelationshipfilter is 1, no test matches and
                                            // AGENTCODE is compared.
                                            if (loLdcommon.gnFamilyfilter == 1)  // Family
                                            {
                                                lcFamilyidstr = lcFamilyidstr + " TRIM(LDAG.FAMILYID) = :pFamily" + i + " ";
                                            }
                                            else if (loLdcommon.gnSubFamilyfilter == 1)
                                            {
                                                lcFamilyidstr = lcFamilyidstr + " TRIM(LDAG.SUBFAMILYID) = :pFamily" + i + " ";
                                            }
                                            else if (loLdcommon.gnDealerfilter == 1)
                                            {
                                                lcFamilyidstr = lcFamilyidstr + " TRIM(LDAG.DEALERID) = :pFamily" + i + " ";
                                            }
                                            else if (loLdcommon.gnCurDealerfilter == 1)  // Actual Dealer
                                            {
                                                lcFamilyidstr = lcFamilyidstr + " TRIM(LDAG.CURDEALERCODE) = :pFamily" + i + " ";
                                            }
                                            else if (loLdcommon.gnTeamleaderfilter == 1)
                                            {
                                                lcFamilyidstr = lcFamilyidstr + " TRIM(LDAG.TEAMLEADERID) = :pFamily" + i + " ";
                                            }
                                            else if (loLdcommon.gnIntroducerfilter == 1)
                                            {
                                                lcFamilyidstr = lcFamilyidstr + " TRIM(LDAG.INTRODUCERID) = :pFamily" + i + " ";
                                            }
                                            else
                                            {
                                                lcFamilyidstr = lcFamilyidstr + " TRIM(LDAG.AGENTCODE) = :pFamily" + i + " ";
                                            }
                                            // A null array element binds as DBNull, and an
                                            // equality against DBNull never matches, so that
                                            // comparison selects no rows.
                                            loParameters.Add(new OracleParameter("pFamily" + i, (object)loLdcommon.gaSubbranchcode[i] ?? DBNull.Value));

                                            if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                            {
                                                if (loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                                {
                                                    lcFamilyidstr = lcFamilyidstr + " OR ";
                                                }
                                                else
                                                {
                                                    lcFamilyidstr = lcFamilyidstr + ")";
                                                    break;
                                                }
                                            }
                                        }
                                        if (!lcFamilyidstr.EndsWith(")")) lcFamilyidstr = lcFamilyidstr + ")";
                                    }

                                }
                            }
                            else
                            {
                                // Single-branch case: one comparison against gcBranchcode, not
                                // gcBranchid, which only decided whether branch filtering applies.
                                lcBranchidstr = " AND TRIM(LDAG.BRANCHID) = :pBranchcode ";
                                loParameters.Add(new OracleParameter("pBranchcode", (object)loLdcommon.gcBranchcode ?? DBNull.Value));
                            }
                        }
                    }
                }


                System.Data.DataTable dt = new System.Data.DataTable();
                string accountfilter;

                accountfilter = string.Empty;
                // A nonzero tnIgnoreacctopname skips the name filter and its parameter; otherwise
                // tnAcctorOperator 1 matches BPNAME and any other value matches BPNAMEEXTENDED.
                if (tnIgnoreacctopname == 0)
                {
                    if (tnAcctorOperator == 1)
                    {
                        accountfilter = " AND UPPER(LDAG.BPNAME) LIKE :pAccount ";
                    }
                    else
                    {
                        accountfilter = " AND UPPER(LDAG.BPNAMEEXTENDED) LIKE :pAccount ";
                    }
                    // Single quotes are removed and "%" appended, turning the value into a prefix
                    // match; for example "O'NEIL" binds as "ONEIL%".
                    loParameters.Add(new OracleParameter("pAccount", tcAccountcode.Replace("'", "") + "%"));
                }

                // The inner query is a UNION ALL of four SELECTs aliased LDF. UNION matches
                // columns by position, so all four must keep the same 15 columns in the same
                // order, and the outer names come from the first branch's aliases.
                lcSqlcmd = " SELECT ";
                lcSqlcmd = lcSqlcmd + " LDF.BPAR AS ACCOUNT ";
                lcSqlcmd = lcSqlcmd + " ,LDF.BPNAME AS BPNAME ";
                lcSqlcmd = lcSqlcmd + " ,LDF.ADDRESS AS ADDRESS1 ";
                lcSqlcmd = lcSqlcmd + " ,LDF.ADDRESS2 AS ADDRESS2 ";
                lcSqlcmd = lcSqlcmd + " ,LDF.ADDRESS3 AS ADDRESS3 ";
                lcSqlcmd = lcSqlcmd + " ,LDF.ADDRESS4 AS ADDRESS4 ";
                lcSqlcmd = lcSqlcmd + " ,LDF.ADDRESS5 AS ADDRESS5 ";
                lcSqlcmd = lcSqlcmd + " ,LDF.LANG AS LANG ";
                lcSqlcmd = lcSqlcmd + " ,LDF.AGRONUMBER ";
                lcSqlcmd = lcSqlcmd + " ,LDF.SAVE_DT AS DOC_DATE ";
                lcSqlcmd = lcSqlcmd + " ,LDF.TMPUDATE AS TMPUDATE ";
                lcSqlcmd = lcSqlcmd + " ,LDF.USRSTAMP AS USRSTAMP ";
                lcSqlcmd = lcSqlcmd + " ,LDF.FLAGSTMP AS FLAGSTMP ";
                lcSqlcmd = lcSqlcmd + " ,LDF.BPID AS BPID ";
                lcSqlcmd = lcSqlcmd + " ,LDF.ONASHEAR10PER AS ONASHEAR10PER ";
                lcSqlcmd = lcSqlcmd + " FROM ";
                lcSqlcmd = lcSqlcmd + " ( ";
                lcSqlcmd = lcSqlcmd + " SELECT ";
                lcSqlcmd = lcSqlcmd + " LD.BPID AS BPID ";
                lcSqlcmd = lcSqlcmd + " ,LD.REQCODE AS BPAR ";
                lcSqlcmd = lcSqlcmd + " ,LD.NAME AS BPNAME ";
                lcSqlcmd = lcSqlcmd + " ,LD.POA AS ADDRESS ";
                lcSqlcmd = lcSqlcmd + " ,LD.POA1 AS ADDRESS2 ";
                lcSqlcmd = lcSqlcmd + " ,LD.POA2 AS ADDRESS3 ";
                lcSqlcmd = lcSqlcmd + " ,LD.POA3 AS ADDRESS4 ";
                lcSqlcmd = lcSqlcmd + " ,LD.POACC AS ADDRESS5 ";
                lcSqlcmd = lcSqlcmd + " ,LD.CUSTLANG AS LANG ";
                lcSqlcmd = lcSqlcmd + " ,LD.SOURCE_REFERENCE AS AGRONUMBER ";
                lcSqlcmd = lcSqlcmd + " ,LD.POSTDATE AS SAVE_DT ";
                lcSqlcmd = lcSqlcmd + " ,LD.CREATEDON AS TMPUDATE ";
                lcSqlcmd = lcSqlcmd + " ,LD.CREATEDBY  AS USRSTAMP ";
                lcSqlcmd = lcSqlcmd + " ,'N' AS FLAGSTMP ";
                lcSqlcmd = lcSqlcmd + " ,LD.ONASHEAR10PER AS ONASHEAR10PER ";
                lcSqlcmd = lcSqlcmd + " FROM LPAA.AMENDEDBPS LD ";
                // First amended-record branch: posted-status-0 rows of the redemption payout
                // module whose artifact, process and source reference ids are all equal; FLAGSTMP
                // is the constant 'N'.
                lcSqlcmd = lcSqlcmd + " WHERE LD.SOURCE_MODULE = 'REDEMPTIONPAYOUTINSTR' AND LD.ARTIFACT_ID = LD.SOURCE_REFERENCE ";
                lcSqlcmd = lcSqlcmd + "  AND LD.PROCESS_ID=LD.SOURCE_REFERENCE AND LD.POSTSTATUS = 0 ";

                lcSqlcmd = lcSqlcmd + " UNION ALL ";

                lcSqlcmd = lcSqlcmd + " SELECT ";
                lcSqlcmd = lcSqlcmd + " LD.BPID AS BPID ";
                lcSqlcmd = lcSqlcmd + " ,LD.REQCODE AS BPAR ";
                lcSqlcmd = lcSqlcmd + " ,LD.NAME AS BPNAME ";
                lcSqlcmd = lcSqlcmd + " ,LD.POA AS ADDRESS ";
                lcSqlcmd = lcSqlcmd + " ,LD.POA1 AS ADDRESS2 ";
                lcSqlcmd = lcSqlcmd + " ,LD.POA2 AS ADDRESS3 ";
                lcSqlcmd = lcSqlcmd + " ,LD.POA3 AS ADDRESS4 ";
                lcSqlcmd = lcSqlcmd + " ,LD.POACC AS ADDRESS5 ";
                lcSqlcmd = lcSqlcmd + " ,LD.CUSTLANG AS LANG ";
                lcSqlcmd = lcSqlcmd + " ,LD.SOURCE_REFERENCE AS AGRONUMBER ";
                lcSqlcmd = lcSqlcmd + " ,LD.POSTDATE AS SAVE_DT ";
                lcSqlcmd = lcSqlcmd + " ,LD.CREATEDON AS TMPUDATE ";
                lcSqlcmd = lcSqlcmd + " ,LD.CREATEDBY  AS USRSTAMP ";
                lcSqlcmd = lcSqlcmd + " ,'N' AS FLAGSTMP ";
                lcSqlcmd = lcSqlcmd + " ,LD.ONASHEAR10PER AS ONASHEAR10PER ";
                lcSqlcmd = lcSqlcmd + " FROM LPAA.AMENDEDBPS LD ";
                // Second amended-record branch takes rows where artifact equals process but the
                // source reference differs, so no row can appear in both amended branches.
                lcSqlcmd = lcSqlcmd + " WHERE LD.SOURCE_MODULE ='REDEMPTIONPAYOUTINSTR' AND LD.ARTIFACT_ID = LD.PROCESS_ID";
                lcSqlcmd = lcSqlcmd + " AND LD.SOURCE_REFERENCE<>LD.PROCESS_ID";
                lcSqlcmd = lcSqlcmd + " AND LD.POSTSTATUS = 0   ";


                // Normal BP   
                lcSqlcmd = lcSqlcmd + " UNION ALL ";
                // Profile branches map NAME1 to BPAR, NAME2 to BPNAME and reuse BPID as
                // AGRONUMBER, so these rows share the amended rows' column layout.
                lcSqlcmd = lcSqlcmd + " SELECT ";
                lcSqlcmd = lcSqlcmd + " LDBP.BPID ";
                lcSqlcmd = lcSqlcmd + " ,LDBP.NAME1 AS BPAR ";
                lcSqlcmd = lcSqlcmd + " ,LDBP.NAME2 AS BPNAME ";
                lcSqlcmd = lcSqlcmd + " ,LDA.POA AS ADDRESS ";
                lcSqlcmd = lcSqlcmd + " ,LDA.POA1 AS ADDRESS2 ";
                lcSqlcmd = lcSqlcmd + " ,LDA.POA2 AS ADDRESS3 ";
                lcSqlcmd = lcSqlcmd + " ,LDA.POA3 AS ADDRESS4 ";
                lcSqlcmd = lcSqlcmd + " ,LDA.POA4 AS ADDRESS5 ";
                lcSqlcmd = lcSqlcmd + " ,LDBP.LANGKEY AS LANG ";
                lcSqlcmd = lcSqlcmd + " ,LDBP.BPID AS AGRONUMBER ";
                lcSqlcmd = lcSqlcmd + " ,LDBP.CRTIMESTMP_DT AS SAVE_DT ";
                lcSqlcmd = lcSqlcmd + " , LDBP.UPTIMESTMP_DT AS TMPUDATE ";
                lcSqlcmd = lcSqlcmd + " ,LDBP.USRSTAMP ";
                lcSqlcmd = lcSqlcmd + " ,LDBP.FLAGSTMP ";
                lcSqlcmd = lcSqlcmd + " ,LDBP.ONASHEAR10PER AS ONASHEAR10PER ";
                lcSqlcmd = lcSqlcmd + " FROM ";
                lcSqlcmd = lcSqlcmd + " LPAA.LDACCTHOLDERPROFILES LDBP ";
                lcSqlcmd = lcSqlcmd + " LEFT OUTER JOIN LPAA.LDADDRESS LDA ON LDBP.BPID =LDA.BPID ";
                // The date condition sits in the join, not the WHERE clause, so a profile with no
                // matching address row is still returned with null address columns.
                lcSqlcmd = lcSqlcmd + " AND LDA.VALIDTODATE > TO_DATE('99991230','YYYYMMDD') ";
                lcSqlcmd = lcSqlcmd + " WHERE LDBP.NON_INDIVIDUALIND = 1 ";
                lcSqlcmd = lcSqlcmd + " UNION ALL ";
                lcSqlcmd = lcSqlcmd + " SELECT ";
                lcSqlcmd = lcSqlcmd + " LDBP.BPID ";
                lcSqlcmd = lcSqlcmd + " ,LDBP.NAME1 AS BPAR ";
                lcSqlcmd = lcSqlcmd + " ,LDBP.NAME2 AS BPNAME ";
                lcSqlcmd = lcSqlcmd + " ,LDA.POA AS ADDRESS ";
                lcSqlcmd = lcSqlcmd + " ,LDA.POA1 AS ADDRESS2 ";
                lcSqlcmd = lcSqlcmd + " ,LDA.POA2 AS ADDRESS3 ";
                lcSqlcmd = lcSqlcmd + " ,LDA.POA3 AS ADDRESS4 ";
                lcSqlcmd = lcSqlcmd + " ,LDA.POA4 AS ADDRESS5 ";
                lcSqlcmd = lcSqlcmd + " ,LDBP.LANGKEY AS LANG ";
                lcSqlcmd = lcSqlcmd + " ,LDBP.BPID AS AGRONUMBER ";
                lcSqlcmd = lcSqlcmd + " ,LDBP.CRTIMESTMP_DT AS SAVE_DT ";
                lcSqlcmd = lcSqlcmd + " , LDBP.UPTIMESTMP_DT AS TMPUDATE ";
                lcSqlcmd = lcSqlcmd + " ,LDBP.USRSTAMP ";
                lcSqlcmd = lcSqlcmd + " ,LDBP.FLAGSTMP ";
                lcSqlcmd = lcSqlcmd + " ,LDBP.ONASHEAR10PER AS ONASHEAR10PER ";
                lcSqlcmd = lcSqlcmd + " FROM ";
                lcSqlcmd = lcSqlcmd + " LPAA.LDACCTHOLDERPROFILES LDBP ";
                lcSqlcmd = lcSqlcmd + " LEFT OUTER JOIN LPAA.LDADDRESS LDA ON LDBP.BPID =LDA.BPID ";
                lcSqlcmd = lcSqlcmd + " AND LDA.VALIDTODATE > TO_DATE('99991230','YYYYMMDD') ";
                // A profile with both NON_INDIVIDUALIND and LEGALENTITYIND set to 1 matches both
                // profile branches, and UNION ALL then returns it twice.
                lcSqlcmd = lcSqlcmd + " WHERE LDBP.LEGALENTITYIND = 1 ";
                lcSqlcmd = lcSqlcmd + " ) LDF ";
                // LDAG is outer-joined, yet the branch, grouping and name filters compare LDAG
                // columns, so when any of them is active, rows without an LDAG match fail those
                // comparisons and drop out.
                lcSqlcmd = lcSqlcmd + " LEFT OUTER JOIN lpaa.LDAG LDAG ON LDAG.BPID = LDF.BPID ";
                lcSqlcmd = lcSqlcmd + " WHERE LDF.BPID IS NOT NULL ";
                // NVL puts the firm number itself in place of a missing LDAG firm, so unmatched
                // rows pass this test; a null gcFirmnumber binds DBNull and the equality then
                // matches no row.
                lcSqlcmd = lcSqlcmd + " AND NVL(LDAG.FIRMNUMBER, :pFirmnumber) = :pFirmnumber " + accountfilter + lcBranchidstr + lcFamilyidstr;
                loParameters.Add(new OracleParameter("pFirmnumber", (object)loLdcommon.gcFirmnumber ?? DBNull.Value));
                // Both bounds are the calendar day at midnight with time of day dropped, and
                // BETWEEN includes both ends.
                lcSqlcmd = lcSqlcmd + " AND LDF.SAVE_DT BETWEEN TO_DATE('" + tdAuditstartdate.ToString("yyyyMMdd") + "', 'YYYYMMDD')";
                lcSqlcmd = lcSqlcmd + " AND TO_DATE('" + tdAuditenddate.ToString("yyyyMMdd") + "', 'YYYYMMDD') ";
                lcSqlcmd = lcSqlcmd + " ORDER BY LDF.BPAR,LDF.SAVE_DT ";

                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlcmd, loLdcommon.gcConn);
                // Named binding is required because :pFirmnumber occurs twice but is added once,
                // and the list order differs from the text order; positional binding would pair
                // values with the wrong placeholders.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                foreach (OracleParameter loParameter in loParameters)
                {
                    loLdcommon.moDataadapter.SelectCommand.Parameters.Add(loParameter);
                }
                // ------
                // Oracle Managed Data Access
                // ------
                loLdcommon.moDataadapter.Fill(dt);

                // Callers look the result up by this table name inside the returned DataSet.
                dt.TableName = "ldfatcaguardianleters";

                loDataset.Tables.Add(dt);

                // On success the error-message field carries the row count as "ROWS=n" rather than
                // an error.
                loLdcommon.gcErrormessage = "ROWS=" + dt.Rows.Count;


                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                lcSqlcmd = null;

                return loDataset;
            }
            catch (Exception ex)
            {
                string lcErrStk = string.Empty;

                // Takes the stack-trace text starting six characters after the first "line",
                // provided it is not at position 0; otherwise the location stays empty.
                if (Regex.IsMatch(ex.StackTrace, "line"))
                {
                    if (Regex.Match(ex.StackTrace, "line").Index > 0)
                    {
                        lcErrStk = ex.StackTrace.Substring(ex.StackTrace.IndexOf("line", 0) + 6);
                    }
                }


                loLdcommon.gcErrormessage = "ERROR: -" + ex.Message + Environment.NewLine + " IN: " + MethodBase.GetCurrentMethod().Name + " AT line: " + lcErrStk;


                // The log receives the method name, stack trace, composed message, firm number, a
                // fixed "0000" argument and the SQL built so far.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "0000", lcSqlcmd);




                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                return null;
            }
            finally
            {
                // Runs after every return above, including the early null returns, so loLdcommon
                // always ends with no adapter and a disposed, null connection, and its next query
                // needs a new one.
                if (loLdcommon.moDataadapter != null)
                {
                    loLdcommon.moDataadapter.Dispose();
                }
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }

    }
}
