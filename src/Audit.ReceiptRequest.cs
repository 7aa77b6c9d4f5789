/*
 * Builds one Oracle query over posted receipts and the audit master's 'PA' settings, resolves
 * debit and credit chart-of-account codes, and returns the rows as a DataTable of journal lines.
 * It uses the shared loLdcommon object for the connection, the data adapter, the firm number and
 * the status message. The method checks the connection and process bitness, assembles the SQL,
 * binds parameters, fills the table and reports the row count through gcErrormessage. On any
 * exception it logs the error and returns null. Whatever the outcome, the finally block disposes
 * the adapter and the connection and clears both fields.
 */
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;
using System.Text.RegularExpressions;
using System.Reflection;

namespace Auditreports
{
    public partial class Audit : BLL.BllDisposable
    {
        /// <summary>
        /// Returns the journal rows, or null on failure with the reason left in
        /// loLdcommon.gcErrormessage. tnEntireOperator equal to 1 limits the rows to tcOperator;
        /// any other value leaves them unfiltered.
        /// </summary>
        public DataTable AuditReceiptRequest(Ldcommon.ldclasslibrary loLdcommon, DateTime tdAuditstartdate, DateTime tdAuditenddate, string tcOperator, int tnEntireOperator)
        {
            DataTable ldt_Table = new DataTable();
            string lcSelectsql = string.Empty;
            try
            {
                // Returning here still runs the finally block, so even this early exit disposes
                // and clears gcConn.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Database connection is closed,please connect database.";
                    return null;
                }

                // This rejects a 32-bit process on a 64-bit OS before any SQL is built, closing
                // the connection first.
                if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = "This programe can not run as a 32 bit process on 64 bit operatingsystem, please change your target platform to x64 from 'Build' of 'Properties'.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                    {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }
                string lcOperatorsql = string.Empty;
                // The placeholder is appended only in this case, and the matching parameter is
                // added only under the same condition below; the two must change together or the
                // bind fails.
                if (tnEntireOperator == 1)
                {
                    lcOperatorsql = " AND b.operator_id=:lcOperator ";
                }
                lcSelectsql = string.Empty;
                lcSelectsql += " SELECT trn_date as Trans_date ";
                lcSelectsql += " ,c1.COA_level4_code as Dr_Code";
                lcSelectsql += " ,c2.COA_source_code as Dr_cost_centre ";
                lcSelectsql += " ,c1.COA_dtl_code as Dr_analysis ";
                lcSelectsql += " ,prt_tick_code as Dr_additional_analysis1 ";
                lcSelectsql += " ,c3.COA_level4_code as Cr_Code ";
                lcSelectsql += " ,c4.COA_source_code as cr_cost_centre ";
                lcSelectsql += " ,c3.COA_dtl_code as Cr_analysis ";
                lcSelectsql += " ,prt_narration as Narration ";
                lcSelectsql += " ,prt_bookno as Book_No ";
                lcSelectsql += " ,'GLJournal' as Source ";
                lcSelectsql += " ,'DR' as DC ";
                lcSelectsql += " ,prt_amt as Local_value ";
                lcSelectsql += " ,'LKR' as Local_code ";
                lcSelectsql += " ,'1' as Local_exchange_rate ";
                lcSelectsql += " ,'LKR' as foreign_code ";
                lcSelectsql += " ,'1' as foreign_exchange_rate ";
                lcSelectsql += " ,PRT_USERID as Initator ";
                lcSelectsql += " ,'' Authorisor ";
                lcSelectsql += " ,am_var_value AS Location_Number ";
                lcSelectsql += " from ";
                lcSelectsql += " (";
                // Running total of numValue in Rec_Level order. For numValue 0,1,0,1 the SrcRow
                // values are 0,1,1,2, and the later filter keeps only SrcRow 1, here rows two and
                // three.
                lcSelectsql += "select f.*,sum(numValue) over (order by rec_level rows between unbounded preceding and current row) SrcRow ";
                lcSelectsql += "from ( ";
                // rownum is taken over the ordered inner set, so Rec_Level follows PRT_LOCNUM,
                // PRT_BOOKNO, trn_date.
                lcSelectsql += "select rownum AS Rec_Level,a.* from ";
                // LPAD zero-pads the detail code to the level-5 width; for example 7 with width 3
                // becomes '007'. SUBSTR then keeps the first level-4-width characters of the
                // joined level ids.
                lcSelectsql += "(Select SUBSTR(A.am_COA_level1_id || A.am_COA_level2_id || A.am_COA_level3_id || A.am_COA_level4_id || LPAD(c.coa_dtl_code, A.am_COA_level5_digitlength, '0'),1,A.am_COA_level4_digitlength) ";
                lcSelectsql += " || LPAD(a.coa_dtl_source_code,A.am_COA_level5_DigitLength,'0') Forcode, ";
                lcSelectsql += " TO_CHAR(A.prt_transdate, 'dd/mm/yyyy') trn_Date, ";
                lcSelectsql += "A.prt_tick_code, ";
                lcSelectsql += "A.prt_narration, ";
                lcSelectsql += "C.Coa_dtl_code, ";
                lcSelectsql += "C.Coa_level1_id, ";
                lcSelectsql += "C.Coa_level2_id, ";
                lcSelectsql += "C.Coa_level3_id, ";
                lcSelectsql += "C.Coa_level4_id, ";
                lcSelectsql += "A.am_COA_level1_id, ";
                lcSelectsql += "A.am_COA_level2_id, ";
                lcSelectsql += "A.am_COA_level3_id, ";
                lcSelectsql += "A.am_COA_level4_id, ";
                lcSelectsql += "A.am_COA_level5_digitlength, ";
                lcSelectsql += "A.am_COA_level4_digitlength, ";
                lcSelectsql += "A.am_var_value, ";
                // If the header account (detail code 0) has costcenter_yn 1, the source code is
                // that header's detail code zero-padded. Otherwise it is '', which Oracle treats
                // as NULL, so TO_NUMBER yields NULL and the c2 and c4 joins find no row.
                lcSelectsql += "(Decode((SELECT costcenter_yn FROM COA WHERE coa_level1_id = A.am_COA_level1_id AND coa_level2_id = A.am_COA_level2_id AND coa_level3_id = A.am_COA_level3_id AND coa_level4_id = A.am_COA_level4_id AND coa_dtl_code = 0) ";
                lcSelectsql += ",1,(SELECT LPAD(coa_dtl_code,A.am_COA_level5_digitlength,'0') ";
                lcSelectsql += " FROM COA ";
                lcSelectsql += " WHERE coa_level1_id = A.am_COA_level1_id ";
                lcSelectsql += " AND coa_level2_id = A.am_COA_level2_id ";
                lcSelectsql += " AND coa_level3_id = A.am_COA_level3_id ";
                lcSelectsql += " AND coa_level4_id = A.am_COA_level4_id ";
                lcSelectsql += " AND coa_dtl_code = 0),'')) coa_dtl_source_code, ";
                lcSelectsql += " A.prt_amt,A.prt_locnum,A.prt_bookno,A.PRT_USERID,A.numValue,A.operator_id ";
                lcSelectsql += "from ( ";
                lcSelectsql += "Select * from( ";
                lcSelectsql += "SELECT N.am_COA_level1_id, ";
                lcSelectsql += "N.am_COA_level2_id, ";
                lcSelectsql += "N.am_COA_level3_id, ";
                lcSelectsql += " N.am_COA_level4_id, ";
                lcSelectsql += "N.am_COA_level5_digitlength, ";
                lcSelectsql += "N.am_COA_level4_digitlength, ";
                lcSelectsql += "N.am_var_value,r.* ";
                lcSelectsql += "FROM receipt r, ";
                lcSelectsql += "audit_master N ";
                // Only posted receipts of types 'OR' and 'OA' for the bound firm, joined to the
                // audit master rows of the same firm whose trimmed, upper-cased function is 'PA'.
                lcSelectsql += "WHERE r.rt_trntype IN ('OR','OA') AND r.rt_firmnumber = :lcFirmnumber ";
                // Both bounds are rendered as invariant dd/MM/yyyy text, so only their day, month
                // and year reach the query. BETWEEN includes both ends.
                lcSelectsql += $"AND r.rt_transdate BETWEEN TO_DATE('{ tdAuditstartdate.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture) }','DD/MM/YYYY')   AND TO_DATE('{ tdAuditenddate.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture) }','DD/MM/YYYY') ";
                lcSelectsql += "AND r.rt_posted = 1 ";
                lcSelectsql += "AND r.rt_firmnumber = N.firmnumber and r.rt_trntype in ('OR','OA') ";
                lcSelectsql += "AND UPPER(TRIM(N.am_funtion)) = 'PA') M,";
                lcSelectsql += " coa c ";
                lcSelectsql += "WHERE m.am_COA_level1_id = c.coa_level1_id(+) ";
                lcSelectsql += "AND m.am_COA_level2_id = c.coa_level2_id(+) ";
                lcSelectsql += "AND m.am_COA_level3_id = c.coa_level3_id(+) ";
                lcSelectsql += "AND m.am_COA_level4_id = c.coa_level4_id(+) ";
                // The upper-cased payment_analysis chooses which detail column is matched to the
                // COA detail code. An unlisted value gives NULL, so the outer join leaves the C
                // columns empty.
                lcSelectsql += "AND DECODE(UPPER(m.payment_analysis),'CASH',m.cash_dtl,'CHEQUE',m.chq_dtl,'EFT',m.eft_dtl,'LOCAL',m.local_dtl,'FOREIGN',m.frn_dtl,'DEPOSIT',m.dep_dtl,'ADVANCE',m.adv_dtl) = c.coa_dtl_code(+) ";
                lcSelectsql += ") a , ";
                lcSelectsql += "coa c ";
                lcSelectsql += "WHERE a.am_coa_level1_id = c.coa_level1_id(+) ";
                lcSelectsql += "AND a.am_coa_level2_id = c.coa_level2_id(+) ";
                lcSelectsql += "AND a.am_coa_level3_id = c.coa_level3_id(+) ";
                lcSelectsql += "AND a.am_coa_level4_id = c.coa_level4_id(+) ";
                // Filtering on the outer-joined c keeps only rows that have a header account with
                // detail code 0.
                lcSelectsql += "AND c.coa_dtl_code = 0 ";
                lcSelectsql += "ORDER BY PRT_LOCNUM, PRT_BOOKNO , trn_date) a) f) b, coa c1, coa c2, coa c3, coa c4 ";
                lcSelectsql += "WHERE SrcRow between 1 and 1 ";
                // c1 and c2 resolve the debit side from the audit master's account: c1 by the
                // payment detail code, c2 by the source code.
                lcSelectsql += "AND b.am_COA_level1_id = c1.coa_level1_id(+) AND b.am_COA_level2_id = c1.coa_level2_id(+) AND b.am_COA_level3_id = c1.coa_level3_id(+) AND b.am_COA_level4_id = c1.coa_level4_id(+) AND b.Coa_dtl_code = c1.coa_dtl_code(+) ";
                lcSelectsql += "AND b.am_COA_level1_id = c2.coa_level1_id(+) AND b.am_COA_level2_id = c2.coa_level2_id(+) AND b.am_COA_level3_id = c2.coa_level3_id(+) AND b.am_COA_level4_id = c2.coa_level4_id(+) AND TO_NUMBER(b.coa_dtl_source_code) = c2.coa_dtl_code(+) ";
                // c3 and c4 resolve the credit side from the joined COA row's own level ids, using
                // the same detail code and source code.
                lcSelectsql += "AND b.Coa_level1_id = c3.coa_level1_id(+) AND b.Coa_level2_id = c3.coa_level2_id(+) AND b.Coa_level3_id = c3.coa_level3_id(+) AND b.Coa_level4_id = c3.coa_level4_id(+) AND b.Coa_dtl_code = c3.coa_dtl_code(+) ";
                lcSelectsql += "AND b.Coa_level1_id = c4.coa_level1_id(+) AND b.Coa_level2_id = c4.coa_level2_id(+) AND b.Coa_level3_id = c4.coa_level3_id(+) AND b.Coa_level4_id = c4.coa_level4_id(+) AND TO_NUMBER(b.coa_dtl_source_code) = c4.coa_dtl_code(+) ";
                lcSelectsql += $"{lcOperatorsql}";
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSelectsql, loLdcommon.gcConn);
                // Binding by name matches :lcFirmnumber and :lcOperator to their parameters by
                // name rather than by position.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                // A null firm number or operator is sent as DBNull.Value.
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add("lcFirmnumber", (object)loLdcommon.gcFirmnumber ?? DBNull.Value);
                if (tnEntireOperator == 1)
                {
                    loLdcommon.moDataadapter.SelectCommand.Parameters.Add("lcOperator", (object)tcOperator ?? DBNull.Value);
                }

                loLdcommon.moDataadapter.Fill(ldt_Table);
                // On success gcErrormessage carries the fetched row count rather than an error.
                loLdcommon.gcErrormessage = "Number of records fetched " + ldt_Table.Rows.Count.ToString();

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                lcSelectsql = null;
                return ldt_Table;
            }
            catch (Exception Ex)
            {
                // lnLineNumber stays 0 unless the stack trace contains the colon-and-digits
                // pattern after its first character. In that case the text starting six characters
                // past the first colon is converted to an integer.
                int lnLineNumber = 0;
                if (Regex.IsMatch(Ex.StackTrace, "[-+]?:[0-9]*,?[0-9]+(?:[.][0-9]*)?(?:[eE][-+]?[0-9]+)?"))
                {
                    if (Regex.Match(Ex.StackTrace, "[-+]?:[0-9]*,?[0-9]+(?:[.][0-9]*)?(?:[eE][-+]?[0-9]+)?").Index > 0)
                    {
                        lnLineNumber = Convert.ToInt32(Ex.StackTrace.Substring(Ex.StackTrace.IndexOf(":", 0) + 6));
                    }
                }
                loLdcommon.gcErrormessage = "Error occured: AuditReceiptRequest - " + Ex.Message + Environment.NewLine + "Line No: " + MethodBase.GetCurrentMethod().Name + " - " + lnLineNumber.ToString();

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The log entry joins the user id and the login IP address into one argument and
                // includes the SQL text built so far. That SQL is empty if the failure happened
                // before the query was built.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, Ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, loLdcommon.gcUserid + loLdcommon.gcLoginipaddress, lcSelectsql);
                return null;
            }
            finally
            {
                // The adapter and the connection are owned only for this call. Both are disposed
                // and set to null on every path, so loLdcommon holds no connection afterwards.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
