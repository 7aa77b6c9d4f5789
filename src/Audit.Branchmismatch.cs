/*
 * Builds and runs one Oracle query that lists receipt rows whose customer's amounts net to exactly
 * zero, once against the rmdox schema and once against rmhub, joined with UNION ALL. The only
 * method works on a shared ldclasslibrary object: it reads the open connection gcConn, reports
 * status or errors through gcErrormessage, and keeps its data adapter in moDataadapter. Each
 * return path, success or failure, ends in the finally block, which disposes both the adapter and
 * the connection and sets gcConn to null. A caller therefore needs a fresh open connection for
 * every call and must check gcErrormessage when null comes back.
 */
using System;

namespace Auditreports
{
    public partial class Audit : BLL.BllDisposable
    {
        /// <summary>
        /// Returns the filled table on success, or null when the connection is not open, when a
        /// 32-bit process runs on a 64-bit OS, or when any exception occurs; in every case
        /// gcErrormessage holds the outcome text.
        /// </summary>
        public System.Data.DataTable AuditBranchmismatch(Ldcommon.ldclasslibrary loLdcommon)
        {
            System.Data.DataTable loDataTable = new System.Data.DataTable();
            // Declared outside the try so the catch block can pass the query text built so far to
            // the error log.
            string StrSQL = string.Empty;
            try
            {
                // A closed or broken connection stops the method before any SQL is built; the
                // finally block still disposes the connection on this early return.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "102" + loLdcommon.gcString19;
                    return null;
                }
                // Both flags are bools, so the non-short-circuit & gives the same result as &&;
                // the check is true only for a 32-bit process on a 64-bit OS.
                if ((System.Environment.Is64BitOperatingSystem & !System.Environment.Is64BitProcess))
                {
                    loLdcommon.gcErrormessage = "205" + loLdcommon.gcString26;
                    if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }

                    return null;
                }
                // Both halves of the union use the same column list, so their columns line up for
                // UNION ALL; the brcd column comes from a value concatenated straight into the SQL
                // text rather than from a table.
                StrSQL = StrSQL + " SELECT a.grrcpt_no, " + CommonModule.gstrOBRAC + " AS brcd, a.grrcpt_date," + Environment.NewLine;
                StrSQL = StrSQL + " y.grcustcode AS Booking_Branch, x.Booking_amt, a.grrcpt_no, a.grrcpt_date," + Environment.NewLine;
                StrSQL = StrSQL + " D.CUSTNAME AS Booking_Branchname,nvl(a.grremacode, 0)  As mtcr," + Environment.NewLine;
                StrSQL = StrSQL + "  (select FORMNAME  from RMDOX.MTFORM WHERE FORMCODE=A.GRFORMCODE ) AS Document_Term" + Environment.NewLine;
                StrSQL = StrSQL + " from rmdox.mtgr a" + Environment.NewLine;
                // This CASE takes a prefix from grrcpt_no: it drops the last six characters, then
                // keeps everything before the first '-' if there is one. Example: 'AB-CD123456'
                // (11 chars) gives 'AB-CD', then 'AB'; 'UDVC123456' gives 'UDVC'. Subquery y keeps
                // each grcustcode with at least one current row whose prefix is a B or M mode_code
                // not starting with 'Z'.
                StrSQL = StrSQL + "  inner join (SELECT grcustcode FROM rmdox.mtgr WHERE CASE WHEN instr(substr(grrcpt_no,1,length(grrcpt_no)-6),'-') = 0 THEN substr(grrcpt_no,1,length(grrcpt_no)-6) ELSE substr(grrcpt_no, 1, instr(substr(grrcpt_no,1,length(grrcpt_no)-6) ,'-')-1) END" + Environment.NewLine;
                StrSQL = StrSQL + "   IN (SELECT mode_code FROM rmdox.tbmode WHERE category IN ('B', 'M') and mode_code not like 'Z%') and current_flag = 'Y' " + Environment.NewLine;
                StrSQL = StrSQL + "   GROUP BY grcustcode) y on y.grcustcode=a.grcustcode" + Environment.NewLine;
                // Subquery x sums positive veamt per (grcustcode, grcustcode_adj) over current
                // rows whose prefix is not one of those mode codes; it is joined to y on
                // grcustcode alone, so a customer can yield one row per adjustment code.
                StrSQL = StrSQL + " INNER join (SELECT grcustcode, grcustcode_adj, SUM(veamt) Booking_amt FROM rmdox.mtgr WHERE CASE WHEN instr(substr(grrcpt_no,1,length(grrcpt_no)-6),'-') = 0 THEN substr(grrcpt_no,1,length(grrcpt_no)-6) ELSE substr(grrcpt_no, 1, instr(substr(grrcpt_no,1,length(grrcpt_no)-6) ,'-')-1) END" + Environment.NewLine;
                StrSQL = StrSQL + " NOT IN (SELECT mode_code FROM rmdox.tbmode WHERE category IN ('B', 'M') and mode_code not like 'Z%') and current_flag = 'Y' and nvl(veamt,0)>0" + Environment.NewLine;
                StrSQL = StrSQL + "   GROUP BY grcustcode,grcustcode_adj) x on y.grcustcode=x.grcustcode" + Environment.NewLine;
                // Subquery x1 is a left join, so a customer with no matching rows keeps its row
                // and contributes 0 through nvl in the balance test.
                StrSQL = StrSQL + " LEFT join (SELECT grcustcode, grcustcode_adj, SUM(veamt) Booking_amt_BM FROM rmdox.mtgr WHERE nvl(CASE WHEN instr(substr(grrcpt_no,1,length(grrcpt_no)-6),'-') = 0 THEN substr(grrcpt_no,1,length(grrcpt_no)-6) ELSE substr(grrcpt_no, 1, instr(substr(grrcpt_no,1,length(grrcpt_no)-6) ,'-')-1) END" + Environment.NewLine;
                StrSQL = StrSQL + " ,'-') NOT IN (SELECT mode_code FROM rmdox.tbmode WHERE category IN ('B', 'M') and mode_code not like 'Z%') and current_flag = 'Y' and nvl(veamt,0)>0" + Environment.NewLine;
                StrSQL = StrSQL + "   and CASE WHEN instr(substr(grrcpt_no,1,length(grrcpt_no)-6),'-') = 0 THEN substr(grrcpt_no,1,length(grrcpt_no)-6) ELSE substr(grrcpt_no, 1, instr(substr(grrcpt_no,1,length(grrcpt_no)-6) ,'-')-1) END is null" + Environment.NewLine;
                StrSQL = StrSQL + "   GROUP BY grcustcode, grcustcode_adj ) x1 on x.grcustcode=x1.grcustcode and x.grcustcode_adj=x1.grcustcode_adj" + Environment.NewLine;

                StrSQL = StrSQL + " left join (SELECT grcustcode, grcustcode_adj, SUM(veamt) Booking_amt_Exclude FROM rmdox.mtgr WHERE nvl(CASE WHEN instr(substr(grrcpt_no,1,length(grrcpt_no)-6),'-') = 0 THEN substr(grrcpt_no,1,length(grrcpt_no)-6) ELSE substr(grrcpt_no, 1, instr(substr(grrcpt_no,1,length(grrcpt_no)-6) ,'-')-1) END" + Environment.NewLine;
                StrSQL = StrSQL + " ,'-') NOT IN (SELECT mode_code FROM rmdox.tbmode WHERE category IN ('B', 'M') and mode_code not like 'Z%') and current_flag = 'Y' and nvl(veamt,0)>0" + Environment.NewLine;
                // Subquery x3 applies the same filter as x1 but only for branch codes listed in
                // LAUNCH_EXCL_MST with MIGRATION='Y'; for other customers it adds nothing to the
                // balance.
                StrSQL = StrSQL + "   and grcustcode in (select branch_code from mintdox.LAUNCH_EXCL_MST where  MIGRATION='Y') and CASE WHEN instr(substr(grrcpt_no,1,length(grrcpt_no)-6),'-') = 0 THEN substr(grrcpt_no,1,length(grrcpt_no)-6) ELSE substr(grrcpt_no, 1, instr(substr(grrcpt_no,1,length(grrcpt_no)-6) ,'-')-1) END is null" + Environment.NewLine;
                StrSQL = StrSQL + "   GROUP BY grcustcode, grcustcode_adj ) x3 on x.grcustcode=x3.grcustcode and x.grcustcode_adj=x3.grcustcode_adj" + Environment.NewLine;

                // Subquery x4 sums positive current veamt for rows whose prefix is exactly 'UDVC';
                // as an inner join it drops any customer with no such rows.
                StrSQL = StrSQL + " INNER join (SELECT grcustcode, grcustcode_adj, SUM(veamt) Wallet_adjustaed FROM rmdox.mtgr WHERE CASE WHEN instr(substr(grrcpt_no,1,length(grrcpt_no)-6),'-') = 0 THEN substr(grrcpt_no,1,length(grrcpt_no)-6) ELSE substr(grrcpt_no, 1, instr(substr(grrcpt_no,1,length(grrcpt_no)-6) ,'-')-1) END" + Environment.NewLine;
                StrSQL = StrSQL + "  = 'UDVC' and current_flag = 'Y' and nvl(veamt,0)>0" + Environment.NewLine;
                StrSQL = StrSQL + "   GROUP BY grcustcode,grcustcode_adj) x4 on y.grcustcode=x4.grcustcode" + Environment.NewLine;


                // Subquery x6 sums rows whose prefix is one of 'IFAM', 'ICAM' or 'IFAD'; it is
                // also an inner join, so a customer needs rows of this kind to appear at all.
                StrSQL = StrSQL + " INNER join (SELECT grcustcode, grcustcode_adj, SUM(veamt) Adjustaed FROM rmdox.mtgr WHERE CASE WHEN instr(substr(grrcpt_no,1,length(grrcpt_no)-6),'-') = 0 THEN substr(grrcpt_no,1,length(grrcpt_no)-6) ELSE substr(grrcpt_no, 1, instr(substr(grrcpt_no,1,length(grrcpt_no)-6) ,'-')-1) END in ('IFAM', 'ICAM', 'IFAD') and current_flag = 'Y' and nvl(veamt,0)>0" + Environment.NewLine;
                StrSQL = StrSQL + "   GROUP BY grcustcode,grcustcode_adj) x6 on y.grcustcode=x6.grcustcode" + Environment.NewLine;
                // Subquery x5 sums 'UDVC' rows per grcustcode_adj across all customers and is
                // matched through x4's grcustcode_adj, not through the customer.
                StrSQL = StrSQL + " INNER join (SELECT grcustcode_adj, SUM(veamt) amt FROM rmdox.mtgr WHERE CASE WHEN instr(substr(grrcpt_no,1,length(grrcpt_no)-6),'-') = 0 THEN substr(grrcpt_no,1,length(grrcpt_no)-6) ELSE substr(grrcpt_no, 1, instr(substr(grrcpt_no,1,length(grrcpt_no)-6) ,'-')-1) END=" + Environment.NewLine;
                StrSQL = StrSQL + "  'UDVC' and current_flag = 'Y' and nvl(veamt,0)>0 GROUP BY grcustcode_adj) x5 on  x4.grcustcode_adj=x5.grcustcode_adj" + Environment.NewLine;
                // Customer names come from Mtcust by an inner join, so a booking branch with no
                // Mtcust row is left out.
                StrSQL = StrSQL + " INNER join (select custcode, custname from rmdox.Mtcust)d on d.custcode=y.grcustcode where 1=1" + Environment.NewLine;
                // A row is kept only when the terms net to exactly zero. Example: Booking_amt 500,
                // Booking_amt_BM missing (0), Wallet_adjustaed 200, Adjustaed 900, amt 200,
                // Booking_amt_Exclude 0 gives 500+0+200-900+200+0 = 0, so the row is kept.
                // Adjustaed is the only term that is subtracted.
                StrSQL = StrSQL + " and (x.Booking_amt+nvl(X1.Booking_amt_BM,0)) +nvl(x4.Wallet_adjustaed,0)-nvl(x6.Adjustaed,0)+nvl(x5.amt,0) +nvl(x3.Booking_amt_Exclude,0)= 0" + Environment.NewLine;
                // trunc(sysdate-45) is midnight at the start of the day 45 days ago, so the window
                // covers that whole day; rows with a zero Booking_amt are dropped.
                StrSQL = StrSQL + " and a.grrcpt_date>=trunc(sysdate-45) and x.Booking_amt<>0" + Environment.NewLine;

                // Both scalar subqueries expect at most one MTFORM row per FORMCODE; if there are
                // more, Oracle raises an error, which the catch block handles. Only forms with
                // XDOCKFLAG 'N' are kept.
                StrSQL = StrSQL + " and (SELECT XDOCKFLAG FROM RMDOX.MTFORM WHERE FORMCODE=A.GRFORMCODE) ='N' and (select FORMNAME from RMDOX.MTFORM WHERE FORMCODE=A.GRFORMCODE)" + Environment.NewLine;
                // The names are compared with case-sensitive equality, so 'Re-Invoice posting' and
                // 'Re-Invoice Posting' are listed as separate values.
                StrSQL = StrSQL + " in ('Debit Note Part Amount', 'Debit Note to Customer', 'Inward Receipt', 'Inward Receipt - Receiving Branch', 'Re-Invoice posting', 'Re-Invoice Posting'" + Environment.NewLine;
                StrSQL = StrSQL + " ,'Unaccounted Excess/Shortage Charges', 'Unaccounted Electronic Data Charges', 'Unaccounted Delivery Charges', 'TSP Payment', 'SPECIAL_HVC', 'To TSP'" + Environment.NewLine;
                StrSQL = StrSQL + " ,'Special Package Transfer017T', 'Change of Booking No', 'Unaccounted_PDMaterial_Charges', 'Inward Receipt - From SA', 'CRPNDG', 'Redelivery'" + Environment.NewLine;
                StrSQL = StrSQL + " ,'Customer Warehouse Payment', 'CRPNDG - To Cust WH', 'Reverse Inward Debit/Credit Note', 'Customer Warehouse Transfer', 'CN to CUST' , 'Special transfer')" + Environment.NewLine;
                // The joins on grcustcode alone can repeat each receipt row once per combination
                // of adjustment codes; grouping on the selected columns collapses those copies.
                StrSQL = StrSQL + "  group by a.grrcpt_no, " + Environment.NewLine;
                StrSQL = StrSQL + " y.grcustcode, x.Booking_amt, a.grrcpt_no, a.grrcpt_date, a.grrcpt_no," + Environment.NewLine;
                StrSQL = StrSQL + " D.CUSTNAME,a.grremacode,x.Booking_amt, a.grrcpt_no, a.grrcpt_date,a.grformcode " + Environment.NewLine;
                // UNION ALL keeps rows from both schemas even when they are identical, because it
                // does no duplicate removal.
                StrSQL = StrSQL + "  UNION ALL" + Environment.NewLine;
                StrSQL = StrSQL + " SELECT a.grrcpt_no, " + Common.gstrHBRAC + " AS brcd, a.grrcpt_date," + Environment.NewLine;
                StrSQL = StrSQL + " y.grcustcode AS Booking_Branch, x.Booking_amt, a.grrcpt_no, a.grrcpt_date," + Environment.NewLine;
                StrSQL = StrSQL + " D.CUSTNAME AS Booking_Branchname,nvl(a.grremacode, 0) As mtcr," + Environment.NewLine;
                StrSQL = StrSQL + " (select FORMNAME from RMHUB.MTFORM WHERE FORMCODE=A.GRFORMCODE ) AS Document_Term" + Environment.NewLine;
                // From here the query repeats the first half against the rmhub tables; both halves
                // must be changed together to keep the report consistent.
                StrSQL = StrSQL + " from rmhub.mtgr a" + Environment.NewLine;
                StrSQL = StrSQL + " inner join (SELECT grcustcode FROM rmhub.mtgr WHERE CASE WHEN instr(substr(grrcpt_no,1,length(grrcpt_no)-6),'-') = 0 THEN substr(grrcpt_no,1,length(grrcpt_no)-6) ELSE substr(grrcpt_no, 1, instr(substr(grrcpt_no,1,length(grrcpt_no)-6) ,'-')-1) END" + Environment.NewLine;
                StrSQL = StrSQL + " IN (SELECT mode_code FROM rmhub.tbmode WHERE category IN ('B', 'M') and mode_code not like 'Z%') and current_flag = 'Y'" + Environment.NewLine;
                StrSQL = StrSQL + " GROUP BY grcustcode) y on y.grcustcode=a.grcustcode" + Environment.NewLine;
                StrSQL = StrSQL + " INNER join (SELECT grcustcode, grcustcode_adj, SUM(veamt) Booking_amt FROM rmhub.mtgr WHERE CASE WHEN instr(substr(grrcpt_no,1,length(grrcpt_no)-6),'-') = 0 THEN substr(grrcpt_no,1,length(grrcpt_no)-6) ELSE substr(grrcpt_no, 1, instr(substr(grrcpt_no,1,length(grrcpt_no)-6) ,'-')-1) END" + Environment.NewLine;
                StrSQL = StrSQL + " NOT IN (SELECT mode_code FROM rmhub.tbmode WHERE category IN ('B', 'M') and mode_code not like 'Z%') and current_flag = 'Y' and nvl(veamt,0)>0" + Environment.NewLine;
                StrSQL = StrSQL + " GROUP BY grcustcode,grcustcode_adj) x on y.grcustcode=x.grcustcode" + Environment.NewLine;
                StrSQL = StrSQL + " left join (SELECT grcustcode, grcustcode_adj, SUM(veamt) Booking_amt_Exclude FROM rmhub.mtgr WHERE nvl(CASE WHEN instr(substr(grrcpt_no,1,length(grrcpt_no)-6),'-') = 0 THEN substr(grrcpt_no,1,length(grrcpt_no)-6) ELSE substr(grrcpt_no, 1, instr(substr(grrcpt_no,1,length(grrcpt_no)-6) ,'-')-1) END" + Environment.NewLine;
                StrSQL = StrSQL + " ,'-') NOT IN (SELECT mode_code FROM rmhub.tbmode WHERE category IN ('B', 'M') and mode_code not like 'Z%') and current_flag = 'Y' and nvl(veamt,0)>0" + Environment.NewLine;
                StrSQL = StrSQL + " and grcustcode in (select branch_code from mintdox.LAUNCH_EXCL_MST where  MIGRATION='Y') and CASE WHEN instr(substr(grrcpt_no,1,length(grrcpt_no)-6),'-') = 0 THEN substr(grrcpt_no,1,length(grrcpt_no)-6) ELSE substr(grrcpt_no, 1, instr(substr(grrcpt_no,1,length(grrcpt_no)-6) ,'-')-1) END is null" + Environment.NewLine;
                StrSQL = StrSQL + " GROUP BY grcustcode, grcustcode_adj ) x3 on x.grcustcode=x3.grcustcode and x.grcustcode_adj=x3.grcustcode_adj" + Environment.NewLine;
                // The C# + joins these two string pieces into one SQL line; the query text is the
                // same as in the rmdox half.
                StrSQL = StrSQL + " LEFT join (SELECT grcustcode, grcustcode_adj, SUM(veamt) Booking_amt_BM FROM rmhub.mtgr WHERE nvl(CASE WHEN instr(substr(grrcpt_no,1,length(grrcpt_no)-6),'-') = 0 "
                 + "  THEN substr(grrcpt_no,1,length(grrcpt_no)-6) ELSE substr(grrcpt_no, 1, instr(substr(grrcpt_no,1,length(grrcpt_no)-6) ,'-')-1) END" + Environment.NewLine;
                StrSQL = StrSQL + " ,'-') NOT IN (SELECT mode_code FROM rmhub.tbmode WHERE category IN ('B', 'M') and mode_code not like 'Z%') and current_flag = 'Y' and nvl(veamt,0)>0" + Environment.NewLine;
                StrSQL = StrSQL + " and CASE WHEN instr(substr(grrcpt_no,1,length(grrcpt_no)-6),'-') = 0 THEN substr(grrcpt_no,1,length(grrcpt_no)-6) ELSE substr(grrcpt_no, 1, instr(substr(grrcpt_no,1,length(grrcpt_no)-6) ,'-')-1) END is null" + Environment.NewLine;
                StrSQL = StrSQL + " GROUP BY grcustcode, grcustcode_adj ) x1 on x.grcustcode=x1.grcustcode and x.grcustcode_adj=x1.grcustcode_adj" + Environment.NewLine;
                StrSQL = StrSQL + " INNER join(SELECT grcustcode, grcustcode_adj, SUM(veamt) Wallet_adjustaed FROM rmhub.mtgr WHERE CASE WHEN instr(substr(grrcpt_no,1,length(grrcpt_no)-6),'-') = 0 THEN"
                 + " substr(grrcpt_no,1,length(grrcpt_no)-6) ELSE substr(grrcpt_no, 1, instr(substr(grrcpt_no,1,length(grrcpt_no)-6) ,'-')-1) END = 'UDVC' and current_flag = 'Y' and nvl(veamt,0)>0" + Environment.NewLine;
                StrSQL = StrSQL + " GROUP BY grcustcode,grcustcode_adj) x4 on y.grcustcode=x4.grcustcode" + Environment.NewLine;
                StrSQL = StrSQL + " INNER join (SELECT grcustcode,grcustcode_adj, SUM(veamt) Adjustaed FROM rmhub.mtgr WHERE CASE WHEN instr(substr(grrcpt_no,1,length(grrcpt_no)-6),'-') = 0 THEN "
                 + " substr(grrcpt_no,1,length(grrcpt_no)-6) ELSE substr(grrcpt_no, 1, instr(substr(grrcpt_no,1,length(grrcpt_no)-6) ,'-')-1) END" + Environment.NewLine;
                StrSQL = StrSQL + " in ('IFAM', 'ICAM', 'IFAD') and current_flag = 'Y' and nvl(veamt,0)>0" + Environment.NewLine;
                StrSQL = StrSQL + " GROUP BY grcustcode,grcustcode_adj) x6 on  y.grcustcode=x6.grcustcode" + Environment.NewLine;
                StrSQL = StrSQL + " INNER join (SELECT grcustcode_adj, SUM(veamt) amt FROM rmhub.mtgr WHERE CASE WHEN instr(substr(grrcpt_no,1,length(grrcpt_no)-6),'-') = 0 THEN "
                 + " substr(grrcpt_no,1,length(grrcpt_no)-6) ELSE substr(grrcpt_no, 1, instr(substr(grrcpt_no,1,length(grrcpt_no)-6) ,'-')-1) END" + Environment.NewLine;
                StrSQL = StrSQL + " = 'UDVC' and current_flag = 'Y' and nvl(veamt,0) > 0" + Environment.NewLine;
                StrSQL = StrSQL + " GROUP BY grcustcode_adj) x5 on x4.grcustcode_adj=x5.grcustcode_adj" + Environment.NewLine;
                StrSQL = StrSQL + " INNER join (select custcode, custname from rmhub.Mtcust)d on d.custcode=y.grcustcode where 1=1" + Environment.NewLine;
                // The same zero-balance test as in the first half, applied to the rmhub sums.
                StrSQL = StrSQL + " and (x.Booking_amt+nvl(X1.Booking_amt_BM,0))+nvl(x4.Wallet_adjustaed,0)-nvl(x6.Adjustaed,0)+nvl(x5.amt,0)+nvl(x3.Booking_amt_Exclude,0)= 0" + Environment.NewLine;
                StrSQL = StrSQL + " and a.grrcpt_date >= trunc(sysdate-45) and x.Booking_amt <>0" + Environment.NewLine;
                StrSQL = StrSQL + " and (select XDOCKFLAG from RMHUB.MTFORM WHERE FORMCODE=A.GRFORMCODE) ='N' and (select FORMNAME from RMHUB.MTFORM WHERE FORMCODE=A.GRFORMCODE)" + Environment.NewLine;
                StrSQL = StrSQL + " in ('Debit Note Part Amount', 'Debit Note to Customer', 'Inward Receipt', 'Inward Receipt - Receiving Branch', 'Re-Invoice posting', 'Re-Invoice Posting'" + Environment.NewLine;
                StrSQL = StrSQL + " ,'Unaccounted Excess/Shortage Charges', 'Unaccounted Electronic Data Charges', 'Unaccounted Delivery Charges', 'TSP Payment', 'SPECIAL_HVC', 'To TSP'" + Environment.NewLine;
                StrSQL = StrSQL + " ,'Special Package Transfer017T', 'Change of Booking No', 'Unaccounted_PDMaterial_Charges', 'Inward Receipt - From SA', 'CRPNDG', 'Redelivery'" + Environment.NewLine;
                StrSQL = StrSQL + " ,'Customer Warehouse Payment', 'CRPNDG - To Cust WH', 'Reverse Inward Debit/Credit Note', 'Customer Warehouse Transfer', 'CN to CUST' , 'Special transfer')" + Environment.NewLine;
                StrSQL = StrSQL + " group by a.grrcpt_no, " + Environment.NewLine;
                StrSQL = StrSQL + " y.grcustcode, x.Booking_amt, a.grrcpt_no, a.grrcpt_date, a.grrcpt_no," + Environment.NewLine;
                // ORDER BY 2 sorts the whole union by its second column, brcd, so rows from both
                // schemas are ordered together.
                StrSQL = StrSQL + " D.CUSTNAME,a.grremacode,x.Booking_amt, a.grrcpt_no, a.grrcpt_date,a.grformcode order by 2 asc" + Environment.NewLine;


                // The adapter is stored on the shared object rather than in a local variable, and
                // the finally block disposes it and sets it to null.
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(StrSQL, loLdcommon.gcConn);
                // Any SQL or connection error raised here goes to the catch block, which returns
                // null in place of a partial table.
                loLdcommon.moDataadapter.Fill(loDataTable);
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                StrSQL = string.Empty;
                // On success gcErrormessage carries a row count, not an error, so callers tell
                // success from failure by the return value, not by whether this field is empty.
                loLdcommon.gcErrormessage = "Total Record(s) : " + loDataTable.Rows.Count.ToString();
                return loDataTable;
            }
            catch (Exception ex)
            {
                string lcLineNo = string.Empty;
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, "line"))
                {
                    // Index > 0 skips a trace that begins with "line"; in that case the line text
                    // stays empty.
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, "line").Index > 0)
                    {
                        lcLineNo = ex.StackTrace.Substring(ex.StackTrace.IndexOf("line", 0) + 5);
                    }
                }
                loLdcommon.gcErrormessage = "Error while Executing " + ex.Message + Environment.NewLine + "Trace Met-->" + System.Reflection.MethodBase.GetCurrentMethod().Name + " line No-->" + lcLineNo;
                // Writes the method name, stack trace, message and the SQL text built so far to
                // the error log, so a failure while building the query logs only part of the
                // statement.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, "", "VED1450001", StrSQL);
                // The connection is closed here as well as disposed in finally, so it is shut
                // before the method returns null.
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // The null-conditional call avoids an exception when an early return happened
                // before the adapter was created.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // Runs on every path, including the early returns, so gcConn is always null after
                // this method and the caller must set up a new connection before the next query.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
