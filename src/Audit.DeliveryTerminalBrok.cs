/*
 * Builds and runs two Oracle reports over matched sales for a date range, limited to projects the
 * firm can access and optionally to one terminal broker. getAuditDelivery returns one detail row
 * per qualifying packet, and getAuditTerminalBrok returns per-broker sums plus a grand-total row.
 * Both take an already opened connection, the firm number and an adapter slot from the
 * ldclasslibrary object. They report status or errors through its gcErrormessage and return null
 * on any failure. Every exit path disposes the adapter and the connection and sets gcConn to null,
 * so the caller must give loLdcommon a freshly opened connection before each call.
 */
using System;
using System.Data;
using System.Reflection;
using Oracle.ManagedDataAccess.Client;
using BLL;
using System.Text.RegularExpressions;
using Ldcommon;

namespace Auditreports
{
    public partial class Audit : BllDisposable
    {
        /// <summary>
        /// Returns the detail rows ordered by project and workdesk price, or null when the
        /// connection is closed, the process is 32-bit on a 64-bit OS, or the query throws.
        /// </summary>
        public DataTable getAuditDelivery(DateTime tdStartdate, DateTime tdEnddate, int tnSelectioncriteria, String tcOperator, ldclasslibrary loLdcommon)
        {
            // Declared outside the try so the catch block can log whatever SQL text had been built
            // when the failure happened.
            string lcSqlStatement = string.Empty;
            try
            {
                DataTable loDataTable = new DataTable();

                // This early return still passes through the finally block, so the connection is
                // disposed here too.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Connection to server not open";
                    return null;
                }

                // Refuses to run when a 64-bit OS hosts this as a 32-bit process, closing the
                // connection before returning null.
                if (Environment.Is64BitOperatingSystem == true && Environment.Is64BitProcess == false)
                {

                    loLdcommon.gcErrormessage = "The listener used with this application is a 32 bit listener";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }

                string conditionCriteria = string.Empty;
                // A non-blank operator matches either the broker's current or old code, with
                // single quotes doubled so the value stays inside its SQL literal. A null
                // tcOperator throws on Trim and ends in the catch path.
                if (tcOperator.Trim() != string.Empty)
                {
                    conditionCriteria = conditionCriteria + "(d.dbrok_code = '" + tcOperator.Replace("'", "''") + "'";
                    conditionCriteria = conditionCriteria + " OR d.old_dbrok_code = '" + tcOperator.Replace("'", "''") + "') AND ";
                }
                else
                {
                    // Keeps the WHERE chain valid, since the next appended clause starts without
                    // its own AND.
                    conditionCriteria = "1=1 AND ";
                }


                // Inline view of the firm's accessible projects with their name and credit stamp.
                // It is joined to packets through m.seller_code = bp.prato_name to supply the
                // bill-to columns.
                string lcBilltosql = "(select ap.prato_name, ap.creditstamp FROM \"ACCESS\" a LEFT JOIN access_table b ON a.access_code=b.access_code LEFT JOIN project ap ON b.proj_code=ap.proj_code where a.unique_id=:firmnumber) bp";

                // Each DECODE returns NULL when the column equals the literal given and passes the
                // column through otherwise. INITCAP on the later codes capitalises each word.
                lcSqlStatement = lcSqlStatement + "SELECT p.prato_name, p.opti_option, p.prop_name, p.prdep_name, p.prcos_name, p.prreg_name, d.dbrok_name, DECODE(m.shape_code,'XXXXXXXX',NULL,m.shape_code) AS shape_code, DECODE(m.shape_color,999,NULL,m.shape_color) AS shape_color, ";
                lcSqlStatement = lcSqlStatement + "INITCAP(DECODE(m.po_code,'XXXXXXXX',NULL,m.po_code)) AS po_code, INITCAP(DECODE(m.usda_code,'XXXXXXXX',NULL,m.usda_code)) AS usda_code, INITCAP(DECODE(m.wt_code,'XXXXXXXX',NULL,m.wt_code)) AS wt_code, ";
                lcSqlStatement = lcSqlStatement + "INITCAP(DECODE(m.fan_code,'XXXXXXXX',NULL,m.fan_code)) AS fan_code, INITCAP(DECODE(m.noble_code,'XXXXXXXX',NULL,m.noble_code)) AS noble_code, DECODE(m.pr_char_wt,'XXX',NULL,m.pr_char_wt) AS pr_char_wt, m.pr_wt, m.final_et, m.final_wt, m.final_value, m.workdesk_price, ";
                // Scalar subquery that must yield at most one row per sight and sale; more than
                // one makes Oracle fail the whole query and the catch path runs.
                lcSqlStatement = lcSqlStatement + "(select workdesk_id from st_t_log_match_bill b where b.sight_code=a.sight_code and b.sale_nbr=a.sale_nbr) as workdesk, ";
                lcSqlStatement = lcSqlStatement + "TO_CHAR(TO_DATE(m.av_date, 'YYYYMMDD'),'YYYY-MM-DD') AS av_date, ";
                // process_code holds a yyyymmdd date in its first 8 characters and the sight code
                // in characters 9 and 10.
                lcSqlStatement = lcSqlStatement + "to_date(substr(a.process_code,1,8),'yyyymmdd') sight_date, substr(a.process_code,9,2) sight_code, ";
                lcSqlStatement = lcSqlStatement + "m.sale_nbr, m.cert_nbr, m.s_line, m.tot_line, m.packet_nbr, m.STATUS, a.quote_nbr, a.tit_nbr, a.sys_date, ";
                // Oracle treats SUBSTR start 0 as 1, so dbrok_ctra is the first three characters.
                // cert_nbr2 uses gia_cert_nbr when present and falls back to cert_nbr.
                lcSqlStatement = lcSqlStatement + "bp.prato_name billto_name, bp.creditstamp billto_credit, d.bb_nlc, COALESCE(SUBSTR(d.dbrok_acct_ctra, 0, 3), '') AS dbrok_ctra, COALESCE(m.gia_cert_nbr, m.cert_nbr) as cert_nbr2, m.receipt_nbr ";
                lcSqlStatement = lcSqlStatement + "FROM " + lcBilltosql + ", t_packet_detail m, t_log_match_bill a, terminal_broker d, project p, opit_item o, exchange e ";
                // AND binds tighter than OR, so a broker row matches on its current code, or on
                // its old code when the current code differs.
                lcSqlStatement = lcSqlStatement + "WHERE (a.seller_code=d.dbrok_code OR a.seller_code <> d.dbrok_code And d.old_dbrok_code = a.seller_code) And ";
                lcSqlStatement = lcSqlStatement + "m.sight_code = a.sight_code AND m.sale_nbr = a.sale_nbr AND m.returned = ' ' AND m.cert_nbr NOT LIKE '%PARCEL%' AND ";
                // The opit_item and exchange joins drop projects without a matching item and
                // exchange. A project with several matching items repeats each packet once per
                // match.
                lcSqlStatement = lcSqlStatement + "a.buyer_code = p.proj_code AND p.proj_code = o.proj_code AND o.enco_code = e.enco_code AND ";
                lcSqlStatement = lcSqlStatement + "p.prdep_name <> 'LOOSE' AND p.prdep_name <> 'UNDEFINED' AND m.seller_code=bp.prato_name AND "; 
                lcSqlStatement = lcSqlStatement + conditionCriteria;
                // The same :firmnumber placeholder appears here and in the bp view, restricting
                // buyers to the firm's accessible projects.
                lcSqlStatement = lcSqlStatement + "a.buyer_code IN (SELECT y.proj_code FROM \"ACCESS\" x LEFT JOIN access_table y ON x.access_code = y.access_code WHERE x.unique_id = :firmnumber) AND ";
                // A row qualifies when either the process date or av_date falls within the
                // inclusive range. Only the yyyyMMdd part of each bound is used, so any time of
                // day on the end date is ignored.
                lcSqlStatement = lcSqlStatement + "((TO_DATE(SUBSTR(a.process_code, 1, 8), 'YYYYMMDD') >= TO_DATE('" + tdStartdate.ToString("yyyyMMdd") + "', 'YYYYMMDD') ";
                lcSqlStatement = lcSqlStatement + "AND TO_DATE(SUBSTR(a.process_code, 1, 8), 'YYYYMMDD') <= TO_DATE('" + tdEnddate.ToString("yyyyMMdd") + "', 'YYYYMMDD')) OR ";
                lcSqlStatement = lcSqlStatement + "(TO_DATE(m.av_date, 'YYYYMMDD') >= TO_DATE('" + tdStartdate.ToString("yyyyMMdd") + "', 'YYYYMMDD') ";
                lcSqlStatement = lcSqlStatement + "AND TO_DATE(m.av_date, 'YYYYMMDD') <= TO_DATE('" + tdEnddate.ToString("yyyyMMdd") + "', 'YYYYMMDD'))) ";
                lcSqlStatement = lcSqlStatement + "ORDER BY prato_name, m.WORKDESK_PRICE";

                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                // Named binding lets the single "firmnumber" parameter fill both :firmnumber
                // occurrences in the statement.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add("firmnumber", loLdcommon.gcFirmnumber);

                loLdcommon.moDataadapter.Fill(loDataTable);

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                // On success gcErrormessage carries the row count as a status text rather than an
                // error.
                loLdcommon.gcErrormessage = "Total No. of Rows retrieved : " + loDataTable.Rows.Count.ToString();
                lcSqlStatement = null;
                return loDataTable;
            }
            catch (Exception ex)
            {
                string strTempErrorDesc = string.Empty;
                // Keeps the stack trace from just after the first "at" plus whitespace. For
                // example, "   at X.Y()" matches at index 3, so the text from index 6, "X.Y()", is
                // kept. A match at index 0 leaves the description empty.
                if (Regex.IsMatch(ex.StackTrace, @"at\s"))
                {
                    if (Regex.Match(ex.StackTrace, @"at\s").Index > 0)
                        strTempErrorDesc = ex.StackTrace.Substring(Regex.Match(ex.StackTrace, @"at\s").Index + 3);
                }

                loLdcommon.gcErrormessage = "Error : " + ex.Message + Environment.NewLine + " Function : " + System.Reflection.MethodBase.GetCurrentMethod().Name + " Error Desc : " + strTempErrorDesc;
                // Passes the SQL built so far, so the logged entry shows the statement that
                // failed.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "1=1 AND ", lcSqlStatement);

                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                return null;
            }
            finally
            {
                // Runs on every exit, including both early returns, leaving loLdcommon without an
                // adapter or connection.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }

        /// <summary>
        /// Returns one row per broker name with summed weight, value and workdesk price and a sale
        /// count, plus a 'Totals' row. Null is returned on the same failures as the detail report.
        /// </summary>
        public DataTable getAuditTerminalBrok(DateTime tdStartdate, DateTime tdEnddate, int tnSelectioncriteria, String tcOperator, ldclasslibrary loLdcommon)
        {
            string lcSqlStatement = string.Empty;
            try
            {
                DataTable loDataTable = new DataTable();

                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Connection to server not open";
                    return null;
                }

                if (Environment.Is64BitOperatingSystem == true && Environment.Is64BitProcess == false)
                {

                    loLdcommon.gcErrormessage = "The listener used with this application is a 32 bit listener";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }

                string conditionCriteria = string.Empty;
                if (tcOperator.Trim() != string.Empty)
                {
                    conditionCriteria = conditionCriteria + "(d.dbrok_code = '" + tcOperator.Replace("'", "''") + "'";
                    conditionCriteria = conditionCriteria + " OR d.old_dbrok_code = '" + tcOperator.Replace("'", "''") + "') AND ";
                }
                else
                {
                    conditionCriteria = "1=1 AND ";
                }

                // The amounts are converted with TO_NUMBER before summing, so any non-numeric
                // value fails the query.
                lcSqlStatement = lcSqlStatement + "SELECT SUM(TO_NUMBER(m.final_wt)) AS final_wt, SUM(TO_NUMBER(m.final_value)) AS final_value, ";
                // GROUPING is 1 only on the ROLLUP total row, which is labelled 'Totals' instead
                // of a NULL broker name.
                lcSqlStatement = lcSqlStatement + "SUM(TO_NUMBER(m.workdesk_price)) AS workdesk_price, DECODE(GROUPING(d.dbrok_name), 1, 'Totals', d.dbrok_name) AS dbrok_name, ";
                // Counts non-null sale numbers, which is every joined row because the join
                // requires m.sale_nbr to equal a.sale_nbr.
                lcSqlStatement = lcSqlStatement + "COUNT(m.sale_nbr) Count_of_Sales FROM t_packet_detail m, t_log_match_bill a, terminal_broker d, project p ";
                lcSqlStatement = lcSqlStatement + "WHERE (a.seller_code = d.dbrok_code OR a.seller_code <> d.dbrok_code And d.old_dbrok_code = a.seller_code) And ";
                lcSqlStatement = lcSqlStatement + "m.sight_code = a.sight_code AND m.sale_nbr = a.sale_nbr AND m.returned = ' ' AND m.cert_nbr NOT LIKE '%PARCEL%' AND ";
                // Unlike the detail report, there is no bill-to view or opit_item/exchange join,
                // so a packet is counted once even where the detail report repeats it.
                lcSqlStatement = lcSqlStatement + "a.buyer_code = p.proj_code AND p.prdep_name <> 'LOOSE' AND p.prdep_name <> 'UNDEFINED' AND ";
                lcSqlStatement = lcSqlStatement + conditionCriteria;
                lcSqlStatement = lcSqlStatement + "a.buyer_code IN (SELECT y.proj_code FROM \"ACCESS\" x LEFT JOIN access_table y ON x.access_code = y.access_code WHERE x.unique_id = :firmnumber) AND ";
                lcSqlStatement = lcSqlStatement + "((TO_DATE(SUBSTR(a.process_code, 1, 8), 'YYYYMMDD') >= TO_DATE('" + tdStartdate.ToString("yyyyMMdd") + "', 'YYYYMMDD') ";
                lcSqlStatement = lcSqlStatement + "AND TO_DATE(SUBSTR(a.process_code, 1, 8), 'YYYYMMDD') <= TO_DATE('" + tdEnddate.ToString("yyyyMMdd") + "', 'YYYYMMDD')) OR ";
                lcSqlStatement = lcSqlStatement + "(TO_DATE(m.av_date, 'YYYYMMDD') >= TO_DATE('" + tdStartdate.ToString("yyyyMMdd") + "', 'YYYYMMDD') ";
                lcSqlStatement = lcSqlStatement + "AND TO_DATE(m.av_date, 'YYYYMMDD') <= TO_DATE('" + tdEnddate.ToString("yyyyMMdd") + "', 'YYYYMMDD'))) ";
                // ROLLUP adds a grand total row; for brokers with 3 and 5 sales the result is
                // those two rows plus Totals with 8.
                lcSqlStatement = lcSqlStatement + "GROUP BY ROLLUP(d.dbrok_name) ";
                // Sorting by the label places 'Totals' alphabetically among the broker names, not
                // necessarily last.
                lcSqlStatement = lcSqlStatement + "ORDER BY DECODE(GROUPING(d.dbrok_name), 1, 'Totals', d.dbrok_name)";

                loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn);
                // Only one :firmnumber placeholder exists here, so the single parameter lines up
                // with it under positional binding.
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add("firmnumber", loLdcommon.gcFirmnumber);

                loLdcommon.moDataadapter.Fill(loDataTable);

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();
                loLdcommon.gcErrormessage = "Total No. of Rows retrieved : " + loDataTable.Rows.Count.ToString();
                lcSqlStatement = null;
                return loDataTable;
            }
            catch (Exception ex)
            {
                string strTempErrorDesc = string.Empty;
                // Same stack-trace trimming as in the detail report: the text after the first "at"
                // and whitespace is kept when that match is not at index 0.
                if (Regex.IsMatch(ex.StackTrace, @"at\s"))
                {
                    if (Regex.Match(ex.StackTrace, @"at\s").Index > 0)
                        strTempErrorDesc = ex.StackTrace.Substring(Regex.Match(ex.StackTrace, @"at\s").Index + 3);
                }

                loLdcommon.gcErrormessage = "Error : " + ex.Message + Environment.NewLine + " Function : " + System.Reflection.MethodBase.GetCurrentMethod().Name + " Error Desc : " + strTempErrorDesc;
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "1=1 AND ", lcSqlStatement);

                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                return null;

            }
            finally
            {
                // Disposes the adapter and connection on every exit, exactly as the detail report
                // does.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
