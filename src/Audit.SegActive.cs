/*
 * Builds and runs an Oracle query that lists ledger segment keys (branch@company@user) with
 * account names for ledger activity between two audit dates. It returns them as a DataSet holding
 * one table named CorpSegment. getAuditSegActive reads the connection, branch, filter and firm
 * settings from the passed loLdcommon object and turns them into IN-lists and an optional
 * account-code filter spliced into the SQL text; only the firm number is bound as a parameter.
 * Depending on glRestrictAuditlogofLDBO and the shape of the account code, it unions a second
 * query that joins a different user table, or unions a single placeholder row. Status and errors
 * go back through loLdcommon.gcErrormessage, and the finally block disposes and clears the adapter
 * and the connection held by loLdcommon, so each call needs a freshly opened connection.
 */
using System;
using BLL;
using System.Data;
using System.Data.OleDb;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using System.Linq;
using Oracle.ManagedDataAccess.Client;
using DbConnection = System.Data.Common.DbConnection;

namespace Auditreports
{
    public partial class Audit : BllDisposable
    {
        /// <summary>
        /// Set on each call from tcAccountcode, and true when the code is blank or has '@' after
        /// its first character. Together with glRestrictAuditlogofLDBO it selects the second UNION
        /// query and the descending re-sort. Being an instance field, it keeps the value from the
        /// last call on this object.
        /// </summary>
        private Boolean IsbottomlevelBranchGlobal;

        /// <summary>
        /// Doubles single quotes so the value can sit inside a single-quoted SQL literal, e.g.
        /// O'Neil becomes O''Neil. Null is returned as null, and string concatenation then inserts
        /// nothing, so a null value ends up as an empty literal ''.
        /// </summary>
        private static string EscapeSqlText(string tcValue)
        {
            if (tcValue == null)
            {
                return null;
            }
            return tcValue.Replace("'", "''");
        }
		
        /// <summary>
        /// tnAcctorOperator 1 matches account codes against ACC.acctcode and any other value
        /// matches against U.username. tcAccountcode may hold several '|'-separated codes, and a
        /// non-zero tnIgnoreacctopname drops that filter. Returns null on any failure, with the
        /// reason in gcErrormessage.
        /// </summary>
        public DataSet getAuditSegActive(Ldcommon.ldclasslibrary loLdcommon, DateTime tdAuditstartdate, DateTime tdAuditenddate, int tnAcctorOperator, string tcAccountcode, int tnIgnoreacctopname)
        {
            string lsSQL   = string.Empty;
            DataSet Outputdataset = new DataSet();

            try
            {
                // Returning here still runs the finally block, which disposes the connection.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Connection state to the database is not open";
                    return null;
                }

                // On a 64-bit OS a 32-bit process is refused with a message and a null result.
                if (Environment.Is64BitOperatingSystem)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "Application cannot be run in 32 bit mode. Please check that the Application Pool is set to 64 bit mode";
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }

                // Both filters start empty, which means no branch restriction. When filled, both
                // are ANDed against co.branchid, so a row must satisfy both lists.
                string lcStringfilter = "";
                string lcStringfilterattb = "";
                // Only branch ids starting with "H", other than "HH", get a filter; null or other
                // ids leave both strings empty. An empty gcBranchid makes Substring throw, which
                // lands in the catch block and returns null.
                if (loLdcommon.gcBranchid!= null)
                    if (loLdcommon.gcBranchid.Substring(0, 1) == "H")
                    {
                        if (loLdcommon.gcBranchid != "HH")
                        {
                            // With gnSubho equal to 1 the list comes from gaSubbranchho; otherwise
                            // a single equality on gcBranchcode is used.
                            if (loLdcommon.gnSubho ==1)
                            {
                                int lni;
                                lcStringfilter = " AND co.branchid IN (";
                                // Each entry is appended quoted with a trailing comma, followed by
                                // a space when the next entry is non-blank. A blank next entry
                                // closes the list with '' and stops the loop. Trace for
                                // {"A","B",""}: " AND co.branchid IN ('A', 'B','') ". The padding
                                // '' absorbs the last comma, and in Oracle an empty literal is
                                // NULL, so it matches no row.
                                for (lni = 0; (lni <= (loLdcommon.gaSubbranchho.Length - 1)); lni++)
                                {
                                    
                                    lcStringfilter = lcStringfilter + "'" + EscapeSqlText(loLdcommon.gaSubbranchho[lni]) + "',";
                                        if ((lni + 1) <= (loLdcommon.gaSubbranchho.Length - 1))
                                        {
                                            // Throws if the next array entry is null, which the
                                            // catch block turns into a null result.
                                            if (loLdcommon.gaSubbranchho[lni + 1].Trim() != string.Empty)
                                            {
                                                lcStringfilter = lcStringfilter + " ";
                                            }
                                            else
                                            {
                                                lcStringfilter = lcStringfilter + "'') ";
                                                break;

                                            }
                                        }
                                    
                                    
                                }
                                // Closes lists that ran to the end without a blank entry. For
                                // {"A","B"} this gives "IN ('A', 'B','') ", and an empty array
                                // gives "IN ('') ", which matches nothing.
                                if (!lcStringfilter.EndsWith(") ")) lcStringfilter = lcStringfilter + "'') ";

                                // Built only when at least one of the seven flags is 1. The prefix
                                // comes from the first set flag in the else-if order below
                                // (Family, SubFamily, Dealer, CurDealer, Teamleader, Introducer,
                                // then Relationship), and that one prefix is used for every code.
                                if (loLdcommon.gnFamilyfilter==1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter==1 
                                    || loLdcommon.gnTeamleaderfilter==1 || loLdcommon.gnIntroducerfilter==1 || loLdcommon.gnRelationshipfilter==1
                                    || loLdcommon.gnCurDealerfilter == 1)
                                {
                                    
                                    lcStringfilterattb =  lcStringfilterattb + " AND co.branchid IN (";
                                    // Same termination rules as the branch list. With
                                    // gnDealerfilter 1 and codes {"D1",""} the result is " AND
                                    // co.branchid IN ('DEALERCODE:D1','') ".
                                    for (lni = 0; (lni <= (loLdcommon.gaSubbranchcode.Length - 1)); lni++)
                                    {
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            lcStringfilterattb = lcStringfilterattb + "'FAMILYCODE:" + EscapeSqlText(loLdcommon.gaSubbranchcode[lni]) + "',";
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            lcStringfilterattb = lcStringfilterattb + "'CHECK:" + EscapeSqlText(loLdcommon.gaSubbranchcode[lni]) + "',";
                                        }
                                        else if (loLdcommon.gnDealerfilter==1)
                                        {
                                            lcStringfilterattb = lcStringfilterattb + "'DEALERCODE:" + EscapeSqlText(loLdcommon.gaSubbranchcode[lni]) + "',";
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            lcStringfilterattb = lcStringfilterattb + "'CURDEALERCODE:" + EscapeSqlText(loLdcommon.gaSubbranchcode[lni]) + "',";
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter==1)
                                        {
                                            lcStringfilterattb = lcStringfilterattb + "'TEAMLEADERCODE:" + EscapeSqlText(loLdcommon.gaSubbranchcode[lni]) + "',";
                                        }
                                        else if (loLdcommon.gnIntroducerfilter==1)
                                        {
                                            lcStringfilterattb = lcStringfilterattb + "'INTRODUCERCODE:" + EscapeSqlText(loLdcommon.gaSubbranchcode[lni]) + "',";
                                        }
                                        else
                                        {
                                            lcStringfilterattb = lcStringfilterattb + "'RELATIONSHIPCODE:" + EscapeSqlText(loLdcommon.gaSubbranchcode[lni]) + "',";
                                        }

                                        if ((lni + 1) <= (loLdcommon.gaSubbranchcode.Length - 1))
                                        {
                                            if (loLdcommon.gaSubbranchcode[lni + 1].Trim() != string.Empty)
                                            {
                                                lcStringfilterattb = lcStringfilterattb + " ";
                                            }
                                            else
                                            {
                                                lcStringfilterattb = lcStringfilterattb + "'') ";
                                                break;
                                            }
                                        }


                                    }
                                    if (!lcStringfilterattb.EndsWith(") ")) lcStringfilterattb = lcStringfilterattb + "'') ";
                                }
                            }
                            else 
                            {
                                // A null gcBranchcode yields co.branchid = '', which in Oracle
                                // matches no row.
                                lcStringfilter = " AND co.branchid = '" + EscapeSqlText(loLdcommon.gcBranchcode) + "'";
                            }
                        }

                    }

                // Examples: "" or "BR@CO@123" give true; "12345" gives false; "@X" also gives
                // false, because IndexOf returns 0 and the test is > 0.
                if (string.IsNullOrWhiteSpace(tcAccountcode))
                {
                    IsbottomlevelBranchGlobal = true;
                }
                else if (tcAccountcode.IndexOf("@") > 0)
                {
                    IsbottomlevelBranchGlobal = true;
                }
                else
                {
                    IsbottomlevelBranchGlobal = false;
                }

                DataTable dt = new DataTable();
                string lsAccountcodeFilter = string.Empty;

                // Quotes are doubled before '|' is turned into "','", so "A|B" becomes IN
                // ('A','B'). A null code gives IN (''). The CASE has no ELSE, so LD-sourced rows
                // yield NULL and never pass this filter.
                if (tnIgnoreacctopname == 0)
                {
                    if (tnAcctorOperator == 1)
                    {
                        lsAccountcodeFilter = " AND CASE WHEN SUBSTR(trd.user_je_source_name, 1, 2) IN ('FX', 'BO') THEN co.branchcode || '@' || co.companycode || '@' || ACC.acctcode END IN ('" + EscapeSqlText(tcAccountcode)?.Replace("|", @"','") + @"') ";
                    }
                    else
                    {
                        lsAccountcodeFilter = " AND CASE WHEN SUBSTR(trd.user_je_source_name, 1, 2) IN ('FX', 'BO') THEN co.branchcode || '@' || co.companycode || '@' || U.username  END IN  ('" + EscapeSqlText(tcAccountcode)?.Replace("|", @"','") + "') ";
                    }
                }

                // The segment key is branch@company@username, and accountname is "username[NAME]"
                // for FX and BO sources only. The joins run code combinations → segment master →
                // distinct account codes (ACC) → branch row → company → daily balances (trd) →
                // transaction rows (lg) → user.
                lsSQL = @"SELECT b.Branchcode || '@' || co.companycode || '@' || TO_CHAR(U.username) as segment," ;
                lsSQL += "	CASE WHEN SUBSTR(trd.user_je_source_name, 1, 2) IN ('FX', 'BO') THEN  TO_CHAR(TO_CHAR(u.username) || '[' ||u.NAME) || ']'END AS accountname," ;
                lsSQL += "	 gcu.segment1  " ;
                lsSQL += " FROM apps.gl_code_combinations gcu " ;
                lsSQL += " INNER JOIN apps.zenvivex_glsegment_mst rg ON gcu.segment1 = rg.firm_ledgerno " ;
                lsSQL += " LEFT JOIN  " ;
                lsSQL += " ( " ;
                lsSQL += " 	SELECT " ;
                lsSQL += " 		  seg " ;
                lsSQL += " 		, CASE WHEN segment_type = 'BO' THEN acctcode WHEN segment_type = 'FX' THEN acctcode END AS acctcode  " ;
                lsSQL += " 		, gact.account_type " ;
                lsSQL += " 	FROM " ;
                lsSQL += " 	( " ;
                // Collects each distinct non-blank value of segment2, segment3 and segment4,
                // tagged with its source column. The join below maps segment2 to BO, segment3 to
                // FX and segment4 to LD account types.
                lsSQL += " 		SELECT 'segment2' seg, segment2 acctcode FROM apps.gl_code_combinations WHERE segment2 IS NOT NULL AND segment2 <> ' ' GROUP BY segment2 " ;
                lsSQL += " 		UNION ALL " ;
                lsSQL += " 		SELECT 'segment3' seg, segment3 acctcode FROM apps.gl_code_combinations WHERE segment3 IS NOT NULL AND segment3 <> ' ' GROUP BY segment3 " ;
                lsSQL += " 		UNION ALL " ;
                lsSQL += " 		SELECT 'segment4' seg, segment4 acctcode FROM apps.gl_code_combinations WHERE segment4 IS NOT NULL AND segment4 <> ' ' GROUP BY segment4 " ;
                lsSQL += " 	) SEQ " ;
                lsSQL += " 		left join apps.gl_account_type gact on SEQ.acctcode=gact.segment_value and gact.segment_type=case when seg='segment2' THEN 'BO'WHEN seg='segment3' THEN 'FX' WHEN seg='segment4' THEN 'LD' end " ;
                lsSQL += " 		left JOIN fxbo.fxuser fc ON SEQ.seg = 'segment2' AND SEQ.acctcode = TO_CHAR(fc.username) where acctcode= " +"'" + " '" +" or acctcode is not null" ;
                // Rows whose account type is fundingaccount are kept only when akacodes is BROKER
                // or null; all other account types are kept.
                lsSQL += "        and case when lower(account_type)='fundingaccount' and (akacodes='BROKER' or akacodes is null) then (1) when lower(account_type)<>'fundingaccount'  then (1) else 0 end =1" ;
                lsSQL += " 	GROUP BY " ;
                lsSQL += " 		 seg " ;
                lsSQL += " 		, CASE WHEN segment_type = 'BO' THEN acctcode WHEN segment_type = 'FX' THEN acctcode	END " ;
                lsSQL += " 		, gact.account_type " ;
                lsSQL += " ) ACC " ;
                lsSQL += " 	ON gcu.segment2 = ACC.acctcode " ;
                // The branch row is picked by the ledger's company: 'NZ' maps to the NZ
                // head-office branch name and any other value to the general one.
                lsSQL += "   left join apps.xxrclc_branch_excel_upload b on b.branchcode =   case when rg.lgcomp='NZ' THEN 'HEAD OFFICE FX NZ' else 'HEAD OFFICE FX' end  " ;
                lsSQL += " left join  apps.zenvivex_company co on b.branchcode = co.BRANCHCODE" ;
                lsSQL += " LEFT JOIN  " ;
                lsSQL += " ( " ;
                lsSQL += "     SELECT " ;
                lsSQL += "           cur.code_combination_id " ;
                lsSQL += "         , cur.user_je_source_name  " ;
                // Converts the balance date with a two-digit RR year so it can be compared with
                // the audit range and with transaction dates.
                lsSQL += "         , TO_DATE(cur.effective_date,'DD/MM/RR') as effective_date  " ;
                lsSQL += "         ,	cur.entered_dr,	cur.ENTERED_CR,	 cur.ATTRIBUTE3 " ;
                lsSQL += "     FROM gl_all_daily_balances cur  " ;
                lsSQL += " ) trd " ;
                lsSQL += " 	ON gcu.code_combination_id = trd.code_combination_id  " ;
                lsSQL += "   left join (select * from apps.valbeno_transreport_mst_prev where licenceno not like '%AA25PS%') lg " ;
                lsSQL += "   on lg.grvno=trd.attribute3 " ;
                // Transcodes starting with 1 match on tradedate and those starting with 6 on
                // commencementdate. With the LIKE '14%' condition that follows, only the tradedate
                // branch can apply.
                lsSQL += "    and (case when lg.transcode like '1%' then  lg.tradedate  when lg.transcode like '6%' then lg.commencementdate end)=trd.effective_date " ;
                lsSQL += "   and lg.transcode LIKE '14%' AND lg.comments='FOREIGN CURRENCY ENTRY' " ;
                // An agent code made only of digits is joined to the username; any other agent
                // code becomes 0.
                lsSQL += " LEFT JOIN fxbo.fxuser u ON case when regexp_like(TO_CHAR(lg.AGENTCODE),'^[[:digit:]]+$') then lg.AGENTCODE else 0 end = U.username " ;

                // The firm number is the only bound value. Both halves of a UNION use the same
                // name, and BindByName lets one parameter fill both.
                lsSQL = lsSQL + " WHERE b.FIRM_NUMBER=:firmnumber ";
                lsSQL += @" AND trd.user_je_source_name IN ('LD', 'FX', 'BO') ";
                // Dates are written as text with day, English three-letter month and four-digit
                // year, so the comparison relies on Oracle converting this text under the
                // session's date format.
                lsSQL += " AND trd.effective_date BETWEEN " + "'" + tdAuditstartdate.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "' " ;
                lsSQL += " AND " + "'" + tdAuditenddate.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "' " ;
                // The GROUP BY over every selected source column makes each output row distinct.
                lsSQL = lsSQL + lsAccountcodeFilter + lcStringfilter + lcStringfilterattb + @" GROUP BY b.Branchcode, co.companycode, U.username, trd.user_je_source_name, u.NAME, gcu.segment1";


                // Second half, added only when audit logs are restricted and the account code is
                // blank or '@'-shaped. It repeats the first query but takes the user from another
                // table, matched on the agent code as text. UNION removes rows that both halves
                // return.
                if (loLdcommon.glRestrictAuditlogofLDBO && IsbottomlevelBranchGlobal)
                {
                    lsSQL += " UNION  " ;
                    lsSQL += " " ;
                    lsSQL += @"SELECT b.Branchcode || '@' || co.companycode || '@' || TO_CHAR(U.username) as segment," ;
                    lsSQL += "	CASE WHEN SUBSTR(trd.user_je_source_name, 1, 2) IN ('FX', 'BO') THEN  TO_CHAR(TO_CHAR(u.username) || '[' ||u.NAME) || ']'END AS accountname," ;
                    lsSQL += "	 gcu.segment1  " ;
                    lsSQL += " FROM apps.gl_code_combinations gcu " ;
                    lsSQL += " INNER JOIN apps.zenvivex_glsegment_mst rg ON gcu.segment1 = rg.firm_ledgerno " ;
                    lsSQL += " LEFT JOIN  " ;
                    lsSQL += " ( " ;
                    lsSQL += " 	SELECT " ;
                    lsSQL += " 		  seg " ;
                    lsSQL += " 		, CASE WHEN segment_type = 'BO' THEN acctcode WHEN segment_type = 'FX' THEN acctcode END AS acctcode  " ;
                    lsSQL += " 		, gact.account_type " ;
                    lsSQL += " 	FROM " ;
                    lsSQL += " 	( " ;
                    lsSQL += " 		SELECT 'segment2' seg, segment2 acctcode FROM apps.gl_code_combinations WHERE segment2 IS NOT NULL AND segment2 <> ' ' GROUP BY segment2 " ;
                    lsSQL += " 		UNION ALL " ;
                    lsSQL += " 		SELECT 'segment3' seg, segment3 acctcode FROM apps.gl_code_combinations WHERE segment3 IS NOT NULL AND segment3 <> ' ' GROUP BY segment3 " ;
                    lsSQL += " 		UNION ALL " ;
                    lsSQL += " 		SELECT 'segment4' seg, segment4 acctcode FROM apps.gl_code_combinations WHERE segment4 IS NOT NULL AND segment4 <> ' ' GROUP BY segment4 " ;
                    lsSQL += " 	) SEQ " ;
                    lsSQL += " 		left join apps.gl_account_type gact on SEQ.acctcode=gact.segment_value and gact.segment_type=case when seg='segment2' THEN 'BO'WHEN seg='segment3' THEN 'FX' WHEN seg='segment4' THEN 'LD' end " ;
                    lsSQL += " 		left JOIN fxbo.fxuser fc ON SEQ.seg = 'segment2' AND SEQ.acctcode = TO_CHAR(fc.username) where acctcode= " +"'" + " '" +" or acctcode is not null" ;
                    lsSQL += "        and case when lower(account_type)='fundingaccount' and (akacodes='BROKER' or akacodes is null) then (1) when lower(account_type)<>'fundingaccount'  then (1) else 0 end =1" ;
                    lsSQL += " 	GROUP BY " ;
                    lsSQL += " 		 seg " ;
                    lsSQL += " 		, CASE WHEN segment_type = 'BO' THEN acctcode WHEN segment_type = 'FX' THEN acctcode	END " ;
                    lsSQL += " 		, gact.account_type " ;
                    lsSQL += " ) ACC " ;
                    lsSQL += " 	ON gcu.segment2 = ACC.acctcode " ;
                    lsSQL += "   left join apps.xxrclc_branch_excel_upload b on b.branchcode =   case when rg.lgcomp='NZ' THEN 'HEAD OFFICE FX NZ' else 'HEAD OFFICE FX' end  " ;
                    lsSQL += " left join  apps.zenvivex_company co on b.branchcode = co.BRANCHCODE" ;
                    lsSQL += " LEFT JOIN  " ;
                    lsSQL += " ( " ;
                    lsSQL += "     SELECT " ;
                    lsSQL += "           cur.code_combination_id " ;
                    lsSQL += "         , cur.user_je_source_name  " ;
                    lsSQL += "         , TO_DATE(cur.effective_date,'DD/MM/RR') as effective_date  " ;
                    lsSQL += "         ,	cur.entered_dr,	cur.ENTERED_CR,	 cur.ATTRIBUTE3 " ;
                    lsSQL += "     FROM gl_all_daily_balances cur  " ;
                    lsSQL += " ) trd " ;
                    lsSQL += " 	ON gcu.code_combination_id = trd.code_combination_id  " ;
                    lsSQL += "   left join (select * from apps.valbeno_transreport_mst_prev where licenceno not like '%AA25PS%') lg " ;
                    lsSQL += "   on lg.grvno=trd.attribute3 " ;
                    lsSQL += "    and (case when lg.transcode like '1%' then  lg.tradedate  when lg.transcode like '6%' then lg.commencementdate end)=trd.effective_date " ;
                    lsSQL += "   and lg.transcode LIKE '14%' AND lg.comments='FOREIGN CURRENCY ENTRY' " ;
                    lsSQL += " LEFT JOIN apps.valbeno_userdtl u ON TO_CHAR(lg.AGENTCODE) = TO_CHAR(u.agentcode) " ;

                    lsSQL = lsSQL + " WHERE b.FIRM_NUMBER=:firmnumber ";
                    lsSQL += @" AND trd.user_je_source_name IN ('LD', 'FX', 'BO') ";
                    lsSQL += " AND trd.effective_date BETWEEN " + "'" + tdAuditstartdate.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "' " ;
                    lsSQL += " AND " + "'" + tdAuditenddate.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "' " ;
                    lsSQL = lsSQL + lsAccountcodeFilter + lcStringfilter + lcStringfilterattb + @" GROUP BY b.Branchcode, co.companycode, U.username, trd.user_je_source_name, u.NAME, gcu.segment1";
                    // Applies to the whole UNION and orders by the segment column.
                    lsSQL += " ORDER BY 1";


                }
                else
                {
                    // Otherwise a single placeholder row from DUAL is added: segment "@@ " with a
                    // blank name and segment1. It is counted in the row total reported below.
                    lsSQL += " UNION ";
                    lsSQL += @" (SELECT '@' || '@ ' as segment, ' ' as accountname,";
                    lsSQL += " ' ' as segment1 FROM DUAL)";
                }

                // The adapter is stored on loLdcommon so the finally block can dispose it.
                OracleDataAdapter loAdapter = new OracleDataAdapter(lsSQL, loLdcommon.gcConn);
                loAdapter.SelectCommand.BindByName = true;
                loAdapter.SelectCommand.Parameters.Add(new OracleParameter("firmnumber", (object)loLdcommon.gcFirmnumber ?? DBNull.Value));
                loLdcommon.moDataadapter = loAdapter;
                loLdcommon.moDataadapter.Fill(dt);
                // Re-sorts the second-query result by segment in descending order, overriding the
                // ascending ORDER BY; ToTable copies the rows into a new table in that order.
                if (loLdcommon.glRestrictAuditlogofLDBO && IsbottomlevelBranchGlobal)
                {
                    dt.DefaultView.Sort = "Segment Desc";
                    dt = dt.DefaultView.ToTable();
                }
                dt.TableName = "CorpSegment";
                Outputdataset.Tables.Add(dt);
                lsSQL = null;
                // On success gcErrormessage carries a status text with the row count, not an
                // error.
                loLdcommon.gcErrormessage = "Number of Corp Segments found " + dt.Rows.Count.ToString();

                // Closes here; the finally block then disposes the connection anyway.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                return Outputdataset;

            }
            catch (Exception Ex)
            {
                // Takes the stack-trace text after the first "line" plus one character, which is
                // the rest of the trace rather than only the number. It stays empty when the trace
                // has no line information.
                String lcLinenumber = string.Empty;

                if (Regex.IsMatch(Ex.StackTrace, "line"))
                {
                    if (Regex.Match(Ex.StackTrace, "line").Index > 0)
                    {
                        lcLinenumber = Ex.StackTrace.Substring(Ex.StackTrace.IndexOf("line", 0) + 5);
                    }
                }

                loLdcommon.gcErrormessage = "Error in fetching records : " + Ex.Message + Environment.NewLine + "Method Name : " + MethodInfo.GetCurrentMethod().Name + "Line Number -" + lcLinenumber;
                // Logs the method name, stack trace, message, firm number, a report label and the
                // SQL text. lsSQL is already null if the failure happens after the fill.
                loLdcommon.WriteToErrorLog(MethodInfo.GetCurrentMethod().Name, Ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "Corporate Segment",lsSQL);

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;

            }

            finally
            {
                // Runs after every return, early ones included. The adapter and connection are
                // disposed and their references on loLdcommon set to null, so the caller must
                // supply a new connection before the next call.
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
