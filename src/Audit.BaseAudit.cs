/*
 * Writes upload audit rows to Oracle tables. Each call opens its own connection and transaction,
 * using the server, user and password held on the ldclasslibrary object. BaseAuditsave takes a
 * DataTable of uploads and runs one array-bound MERGE block once per row. BaseAuditInsert runs one
 * fixed set-based MERGE or INSERT chosen by an indicator. Both commit on success; on an exception
 * inside their try block they roll back, log through WriteToErrorLog and report through
 * gcErrormessage instead of throwing.
 */
using Ldcommon;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Auditreports {
    public partial class Audit : BLL.BllDisposable {
        /// <summary>
        /// Expects tblBaseAudit to have pcode, urloaduniq and eareaname columns. tcTablename and
        /// tcFieldname are concatenated into the SQL text, so they must pass IsOracleName.
        /// Exceptions from Open or BeginTransaction occur before the try and reach the caller;
        /// later failures only set gcErrormessage.
        /// </summary>
        public void BaseAuditsave(ldclasslibrary loLdcommon, DataTable tblBaseAudit, string tcTablename, String tcFieldname) {
            using (OracleConnection oconsql = new OracleConnection($"Data Source={loLdcommon.gcSqlsource};User Id={loLdcommon.gcUserid}; Password={loLdcommon.gcPassword};"))
            {
                oconsql.Open();
                using (OracleCommand ocmd = oconsql.CreateCommand())
                {
                    OracleTransaction transaction = null;
                    transaction = oconsql.BeginTransaction();
                    ocmd.Transaction = transaction;
                    String sqlQuery = String.Empty;

                    try
                    {
                        // The three lists stay index-aligned, so element n of each bound array
                        // describes row n of the table.
                        List<string> lcpcode = new List<string>();
                        List<string> lcurloaduniq = new List<string>();
                        List<string> lceareaname = new List<string>();

                        for (int lnX = 0; lnX <= tblBaseAudit.Rows.Count - 1; lnX++)
                        {
                            // Convert.ToString turns a DBNull cell into an empty string rather
                            // than failing.
                            lcpcode.Add(Convert.ToString(tblBaseAudit.Rows[lnX]["pcode"]));
                            lcurloaduniq.Add(Convert.ToString(tblBaseAudit.Rows[lnX]["urloaduniq"]));
                            lceareaname.Add(Convert.ToString(tblBaseAudit.Rows[lnX]["eareaname"]));
                        }
                        
                        OracleParameter oriurloaduniq = new OracleParameter("input_urloaduniq", OracleDbType.Char, 10, ParameterDirection.Input);
                        OracleParameter oripcode = new OracleParameter("input_pcode", OracleDbType.Char, 4, ParameterDirection.Input);
                        OracleParameter oriareaname = new OracleParameter("input_areaname", OracleDbType.Char, 4, ParameterDirection.Input);
                        // Under array binding every parameter must supply one value per execution,
                        // so the firm number is repeated per row; for example, 3 rows give an
                        // array of three identical firm numbers.
                        OracleParameter oriclientid = new OracleParameter("input_clientid", Enumerable.Repeat(loLdcommon.gcFirmnumber, lcurloaduniq.Count).ToArray());

                        // Both names are checked before being spliced into the statement, because
                        // identifiers cannot be passed as bind parameters.
                        if (!IsOracleName(tcTablename))
                            throw new ArgumentException("Invalid table name.", nameof(tcTablename));
                        if (!IsOracleName(tcFieldname))
                            throw new ArgumentException("Invalid field name.", nameof(tcFieldname));

                        // The anonymous PL/SQL block matches a target row on urloaduniq and client
                        // id, and requires the caller-named field to be 0 in that row.
                        sqlQuery = $"begin merge into " + tcTablename + " t using";
                        sqlQuery = sqlQuery + " (select :input_urloaduniq urloaduniq, :input_clientid client_id from dual) source ";
                        sqlQuery = sqlQuery + $" on (t.urloaduniq = source.urloaduniq and source.client_id = :input_clientid and " + tcFieldname + " =0" + ")  ";

                        // Only these two table names get WHEN clauses. The comparison is made
                        // after Trim and is case-sensitive.
                        if (tcTablename.Trim() == "gendashes" || tcTablename.Trim() == "genaudit")
                        {
                            sqlQuery += $" when matched then update set gareaname =:input_areaname ";
                            sqlQuery += $" when not matched then insert (pcode,urloaduniq,gareaname)";
                            sqlQuery += $" values (:input_pcode,:input_urloaduniq,:input_areaname)";
                        }
                        sqlQuery += $"; end;";
                        
                        ocmd.CommandText = sqlQuery;
                        ocmd.CommandType = CommandType.Text;
                        // Name binding is needed because :input_clientid is used twice and the
                        // parameters are added in a different order from their use in the text.
                        ocmd.BindByName = true;
                        // With ArrayBindCount set, the single ExecuteNonQuery runs the block once
                        // per array element; for example, 3 rows perform three merges in one round
                        // trip.
                        ocmd.ArrayBindCount = lcurloaduniq.Count();
                        oriareaname.Value = lceareaname.ToArray();
                        oriurloaduniq.Value=lcurloaduniq.ToArray();
                        oripcode.Value = lcpcode.ToArray();

                        ocmd.Parameters.Clear();
                        ocmd.Parameters.Add(oriurloaduniq);
                        ocmd.Parameters.Add(oripcode);
                        ocmd.Parameters.Add(oriareaname);
                        ocmd.Parameters.Add(oriclientid);

                        ocmd.ExecuteNonQuery();

                        // Commit runs only after every element has executed. An error in any
                        // element jumps to the catch, where Rollback undoes the whole batch.
                        transaction.Commit();

                        sqlQuery = null;
                        oriurloaduniq?.Dispose();
                        oripcode?.Dispose();
                        oriareaname?.Dispose();
                        oriclientid?.Dispose();
                         
                        oriurloaduniq = null;
                        oripcode = null;
                        oriareaname = null;
                        oriclientid = null;

                        lcpcode?.Clear();
                        lcurloaduniq?.Clear();
                        lceareaname?.Clear();

                        lcpcode = null;
                        lcurloaduniq = null;
                        lceareaname = null;

                        // gcErrormessage also carries the success text; for example, 4 rows give
                        // "Audit Log Saved for 4".
                        loLdcommon.gcErrormessage = "Audit Log Saved for " + tblBaseAudit.Rows.Count.ToString();

                    }
                    catch (Exception ex)
                    {
                        String loStacktrace = String.Empty;
                        // A shortened trace is kept only when the stack trace holds a dot, one to
                        // four digits and a closing parenthesis after its first character. It then
                        // starts six characters past the first "on".
                        if (Regex.IsMatch(ex.StackTrace, "[.][0-9]{1,4}[)]"))
                        {
                            if (Regex.Match(ex.StackTrace, "[.][0-9]{1,4}[)]").Index > 0)
                            {
                                loStacktrace = ex.StackTrace.Substring(ex.StackTrace.IndexOf("on", 0) + 6);
                            }
                        }

                        loLdcommon.gcErrormessage = "Error Message : " + ex.Message + Environment.NewLine + "Method Name : " + MethodBase.GetCurrentMethod().Name + " Stack Trace : " + loStacktrace;
                        loLdcommon.WriteToErrorLog("" + MethodBase.GetCurrentMethod().Name + "", ex.StackTrace, "" + loLdcommon.gcErrormessage + "", "", "", "");
                        // The Connection check skips Rollback for a transaction that no longer has
                        // a connection, such as one already committed.
                        if (transaction != null)
                            if (transaction.Connection != null)
                                transaction.Rollback();                       

                    }
                }            
            }
        }

        /// <summary>
        /// Accepts an identifier that starts with a letter and continues with letters, digits, _, $
        /// or #, optionally with one dotted qualifier. For example, "genaudit" and "owner.genaudit"
        /// pass, while "gen audit", "1tab" and null fail.
        /// </summary>
        private static bool IsOracleName(string tcName)
        {
            return tcName != null && Regex.IsMatch(tcName.Trim(), @"^[A-Za-z][A-Za-z0-9_$#]*(\.[A-Za-z][A-Za-z0-9_$#]*)?$");
        }

        // The ON and WHEN clauses of BaseAuditInsert's MERGE statements: an upload (urloaduniq) takes the area of its source row.
        private const string MergeGenaudit = " on (t.urloaduniq = s.urloaduniq) when matched then update set t.gareaname = s.eareaname, t.areaid = s.eareaid, t.areaname = s.eareaname"
            + " when not matched then insert (pcode,urloaduniq,gareaname,areaid,areaname) values (s.pcode,s.urloaduniq,s.eareaname,s.eareaid,s.eareaname)";
        /// <summary>
        /// Same key as MergeGenaudit, but only gareaname is set, matching the three columns this
        /// insert supplies to gendashes.
        /// </summary>
        private const string MergeGendashes = " on (t.urloaduniq = s.urloaduniq) when matched then update set t.gareaname = s.eareaname"
            + " when not matched then insert (pcode,urloaduniq,gareaname) values (s.pcode,s.urloaduniq,s.eareaname)";

        /// <summary>
        /// tnIndicator picks a single statement; values 1 to 5 are handled. Because each MERGE keys
        /// on urloaduniq, Oracle rejects the statement if one target row matches more than one
        /// source row.
        /// </summary>
        public void BaseAuditInsert(ldclasslibrary loLdcommon,int tnIndicator)
        {
            using (OracleConnection oconsql = new OracleConnection($"Data Source={loLdcommon.gcSqlsource};User Id={loLdcommon.gcUserid}; Password={loLdcommon.gcPassword};"))
            {
                oconsql.Open();
                using (OracleCommand ocmd = oconsql.CreateCommand())
                {
                    OracleTransaction transaction = null;
                    transaction = oconsql.BeginTransaction();
                    ocmd.Transaction = transaction;
                    String sqlQuery = String.Empty;
                    try
                    {

                        sqlQuery = String.Empty;

                        // Any value other than 1 to 5 leaves sqlQuery empty, so no statement is
                        // built for it.
                        switch (tnIndicator)
                        {
                            // Copies area data into genaudit from gendashes rows whose gareaname
                            // names a geoareas area.
                            case 1:
                                sqlQuery = $" merge into genaudit t";
                                sqlQuery += $" using (select pcode,urloaduniq,gareaname,b.eareaid,b.eareaname,b.customer from gendashes a"
                                    + $" inner join geoareas b on a.gareaname =b.eareaname) s ";
                                sqlQuery += MergeGenaudit;
                                break;
                            // Merges gendashes with itself through geoareas on the area name. Only
                            // rows whose gareaname exists in geoareas take part.
                            case 2:
                                sqlQuery = $" merge into gendashes t";
                                sqlQuery += $" using (select pcode,urloaduniq,gareaname,b.eareaid,b.eareaname,b.customer from gendashes a"
                                    + $" inner join geoareas b on a.gareaname =b.eareaname) s";
                                sqlQuery += MergeGendashes;
                                break;
                            // Reassigns genaudit areas by customer: a row takes the area of the
                            // geoareas entry whose customer equals its pcode.
                            case 3:
                                sqlQuery = $" merge into genaudit t";
                                sqlQuery += $" using (select a.pcode,urloaduniq,gareaname,b.eareaid,b.eareaname,b.customer from genaudit a"
                                    + $" inner join geoareas b on a.pcode=b.customer ) s";
                                sqlQuery += MergeGenaudit;
                                break;
                            // Same customer-based reassignment as case 3, applied to gendashes.
                            case 4:
                                sqlQuery = $" merge into gendashes t";
                                sqlQuery += $" using (select a.pcode,urloaduniq,gareaname,b.eareaid,b.eareaname,b.customer from gendashes a"
                                    + $" inner join geoareas b on a.pcode=b.customer ) s";
                                sqlQuery += MergeGendashes;
                                break;
                            // Inserts gendashes rows that have no genaudit row yet; the left join
                            // plus "b.urloaduniq is null" keeps only missing uploads. No column
                            // list is given, so the select order must match genaudit's column
                            // order. In Oracle, '' is NULL, so milestone, falsegr and reason stay
                            // empty.
                            case 5:
                                sqlQuery = $" insert into genaudit";
                                sqlQuery += $" select urloaduniq, gareaname, areaid, areaname, pcode, gtime, digital,label, actualtime,uploadtime,milestone,falsegr,reason from"
                                    + $" (select distinct a.urloaduniq, a.gareaname, c.eareaid as areaid, c.eareaname as areaname, a.pcode, TO_CHAR(a.gdate,'DD/MM/YYYY') as gtime, a.digital,"
                                    + $" a.label, TO_CHAR(a.gdate,'DD/MM/YYYY HH24:MI:SS') as actualtime, TO_CHAR(a.gdate,'DD/MM/YYYY HH24:MI:SS') as uploadtime, '' as milestone, '' as falsegr"
                                    + $" , '' as reason from gendashes a left join genaudit b on a.urloaduniq=b.urloaduniq"
                                    + $" inner join geoareas c on a.gareaname=c.eareaname"
                                    + $" where b.urloaduniq is null) w";
                                break;
                        }

                        
                        ocmd.CommandText = sqlQuery;
                        ocmd.CommandType = CommandType.Text;
                        // The statement has no parameters and runs once, so name binding and array
                        // binding are turned off.
                        ocmd.BindByName = false;
                        ocmd.ArrayBindCount = 0;

                        ocmd.Parameters.Clear();
                        ocmd.ExecuteNonQuery();
                        transaction.Commit();

                        sqlQuery = null;
                        
                        // Unlike BaseAuditsave, no row count is available here, so the success
                        // text carries none.
                        loLdcommon.gcErrormessage = "Audit Log Saved for ";

                    }
                    catch (Exception ex)
                    {
                        String loStacktrace = String.Empty;
                        if (Regex.IsMatch(ex.StackTrace, "[.][0-9]{1,4}[)]"))
                        {
                            if (Regex.Match(ex.StackTrace, "[.][0-9]{1,4}[)]").Index > 0)
                            {
                                loStacktrace = ex.StackTrace.Substring(ex.StackTrace.IndexOf("on", 0) + 6);
                            }
                        }

                        loLdcommon.gcErrormessage = "Error Message : " + ex.Message + Environment.NewLine + "Method Name : " + MethodBase.GetCurrentMethod().Name + " Stack Trace : " + loStacktrace;
                        loLdcommon.WriteToErrorLog("" + MethodBase.GetCurrentMethod().Name + "", ex.StackTrace, "" + loLdcommon.gcErrormessage + "", "", "", "");
                        if (transaction != null)
                            if (transaction.Connection != null)
                                transaction.Rollback();

                    }
                }
            }
        }
    }
}
