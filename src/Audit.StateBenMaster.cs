/*
 * Builds the data for an audit report from an Oracle ledger through a shared ldclasslibrary
 * object. That object carries the open connection, the data adapter, the firm number and the last
 * status message. getAuditStateDetails runs two queries and returns a DataSet with two tables: an
 * "Auditdata" table of summed postings matched to the balance chart, and a "BenMaster" table of
 * beneficiaries with their addresses and balance. getAuditBenMaster runs one query and returns a
 * single table of counterpart records with movement counts. Both methods need gcConn already open,
 * report success or failure through gcErrormessage, return null on failure, and dispose and null
 * gcConn and moDataadapter when they finish.
 */
#pragma warning disable 1591
#region Using
using System;
using System.Data;
using System.Text.RegularExpressions;
using Ldcommon;
using BLL;
using Oracle.ManagedDataAccess;
using Oracle.ManagedDataAccess.Client;
#endregion
#pragma warning restore 1591

namespace Auditreports
{
    public partial class Audit : BLL.BllDisposable
    {
        /// <summary>
        /// This function is used to get the Audit dataset
        /// </summary>
        /// <param name="tdAuditstartdate">The Started Date of the Book</param>
        /// <param name="tdAuditenddate">The Ended Date of the Book</param>
        /// <param name="tcOperator">The operator to filter on, blank for all</param>
        /// <param name="loLdcommon">A Ld common class object</param>
        /// <returns>A dataset containing the audit transactions and the beneficiary master</returns>
        public DataSet getAuditStateDetails(DateTime tdAuditstartdate, DateTime tdAuditenddate, String tcOperator, ldclasslibrary loLdcommon)
        {
            // sqlstring is declared outside the try so the catch block can pass the query text
            // that was being built or run to the error log.
            string sqlstring = string.Empty;
            DataSet loAuditDataset = new DataSet();
            try
            {
                DataTable loAuditData = new DataTable();

                // The caller must open gcConn before calling. Returning here still runs the
                // finally block, which disposes the connection and sets gcConn to null, so even
                // this early exit uses up the connection object.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = Properties.Resources.ERRCONNNOTOPEN;
                    return null;
                }

                // Only a 32-bit process on a 64-bit OS is rejected; on a 32-bit OS the check is
                // skipped. In the rejected case the connection is closed before null is returned
                // with the mismatch message.
                if ((Environment.Is64BitOperatingSystem == true))
                {
                    // if 64-bit system 
                    if (Environment.Is64BitProcess == false)
                        // if this is a 32-bit process then set the error
                    {
                        loLdcommon.gcErrormessage = Properties.Resources.ERROR_64_32_BIT_MISMATCH;
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }

                string lcSelOperator = string.Empty;

                // A blank or whitespace-only operator adds no filter, so postings of every
                // operator are returned. A null tcOperator throws here, which the catch turns into
                // a logged error and a null result. Otherwise the value is written into the SQL as
                // a quoted literal. Single quotes are doubled so the value stays inside the
                // literal (O'Neil becomes O''Neil), and ApplicationConstants.SPACE is replaced
                // with an underscore before the comparison with Glarly.Operator.
                if (tcOperator.Trim() != string.Empty)
                {
                    lcSelOperator = $"And Glarly.Operator = '{tcOperator.Replace("'", "''").Replace(ApplicationConstants.SPACE, "_")}' ";
                }
                else
                {
                    lcSelOperator = ApplicationConstants.BLANKSTRING;
                }

                //Audit Transcations Data
                sqlstring += $"Select CurrentTrans.Book, ";
                sqlstring += $"       CurrentTrans.PostingNum, ";
                sqlstring += $"       CurrentTrans.PostingDate, ";
                sqlstring += $"       CurrentTrans.StyleLn, ";
                sqlstring += $"       CurrentTrans.Capgrp, ";
                sqlstring += $"       CurrentTrans.GLCode, ";
                sqlstring += $"       BalChart.CurCode, ";
                sqlstring += $"       CurrentTrans.State, ";
                sqlstring += $"       BalChart.AnalCode, ";
                sqlstring += $"       CurrentTrans.Operator, ";
                sqlstring += $"       CurrentTrans.DrCr, ";
                sqlstring += $"       CurrentTrans.DisOpt, ";
                // The outer query sums the inner sums again, grouped by the inner keys but with
                // BalChart's CurCode and AnalCode. Nvl makes a null sum count as zero.
                sqlstring += $"       SUM(Nvl(CurrentTrans.CurrentTransAmount,0)) CurrentTransAmount, ";
                sqlstring += $"       SUM(Nvl(CurrentTrans.DocAmount,0)) DocAmount ";
                sqlstring += $"  From ";
                // The inner query, CurrentTrans, sums postings in the date range per book, posting
                // number, date, line, account and the other keys. It joins Gllmmd for the book and
                // Gldtld for the currency.
                sqlstring += $"      (Select Gllmmd.Book, ";
                sqlstring += $"              Glarly.PostingNum, ";
                sqlstring += $"              Glarly.PostingDate, ";
                sqlstring += $"              Glarly.StyleLn, ";
                // Capgrp takes the trimmed StyleLnUdf when that value holds only spaces, signs,
                // dots and digits and is a positive number. TRANSLATE strips every such character
                // except spaces, and TRIM then leaves an empty string, which Oracle treats as
                // NULL, so LENGTH is NULL. Example: ' 42 ' passes and gives Capgrp 42. 'A12'
                // leaves 'A' with length 1, and a NULL or '0' fails the > 0 test, so in those
                // cases Glarly.Capgrp is used.
                sqlstring += $"              CASE WHEN LENGTH(TRIM(TRANSLATE(Glarly.StyleLnUdf, ' +-.0123456789', ' '))) IS NULL AND Nvl(TO_NUMBER(Glarly.StyleLnUdf),0) > 0 THEN Trim(Glarly.StyleLnUdf) ";
                sqlstring += $"                           ELSE Glarly.Capgrp ";
                sqlstring += $"              END AS Capgrp, ";
                sqlstring += $"              Glarly.GLCode, ";
                sqlstring += $"              Gldtld.CurCode, ";
                sqlstring += $"              Glarly.State, ";
                sqlstring += $"              Glarly.AnalCode, ";
                sqlstring += $"              Glarly.Operator, ";
                sqlstring += $"              Glarly.DrCr, ";
                sqlstring += $"              Glarly.DisOpt, ";
                // Credits are negated so that debits and credits net out in later sums. Two credit
                // lines of 100 and 50 give a CurrentTransAmount of -150; the same lines as debits
                // give 150. DocAmount applies the same sign rule to Charamt.
                sqlstring += $"        (Case When Glarly.DrCr = 'C' then SUM(Nvl(Datamt,0) * -1) else SUM(Nvl(Datamt,0)) end) as CurrentTransAmount, ";
                sqlstring += $"        (Case When Glarly.DrCr = 'C' then SUM(Nvl(Charamt,0) * -1) else SUM(Nvl(Charamt,0)) end) as DocAmount ";
                sqlstring += $"          From ";
                sqlstring += $"              Glarly , Gllmmd,Gldtld ";
                // Both bounds are inclusive. The dates are written into the SQL as yyyy-MM-dd
                // text, so any time part of the DateTime arguments is dropped. The operator filter
                // is appended right after the end-date condition.
                sqlstring += $"         Where Glarly.postingdate >= '{tdAuditstartdate:yyyy-MM-dd}' ";
                sqlstring += $"           and Glarly.postingdate <= '{tdAuditenddate:yyyy-MM-dd}' " + lcSelOperator;
                sqlstring += $"           AND Glarly.correcttype = 'S' ";
                sqlstring += $"           AND Glarly.GlCode = Gllmmd.Code ";
                sqlstring += $"           AND Glarly.GlCode=Gldtld.Code  ";
                // StyleLnUdf is in the grouping because the Capgrp CASE reads it; Oracle rejects a
                // non-aggregated expression whose columns are not grouped.
                sqlstring += $"     Group By Gllmmd.book, ";
                sqlstring += $"              Glarly.postingnum, ";
                sqlstring += $"              Glarly.postingdate, ";
                sqlstring += $"              Glarly.StyleLn, ";
                sqlstring += $"              Glarly.Capgrp, ";
                sqlstring += $"              Glarly.GLCode, ";
                sqlstring += $"              Gldtld.CurCode, ";
                sqlstring += $"              Glarly.State, ";
                sqlstring += $"              Glarly.AnalCode, ";
                sqlstring += $"              Glarly.Operator, ";
                sqlstring += $"              Glarly.DrCr, ";
                sqlstring += $"              Glarly.DisOpt, ";
                sqlstring += $"              Glarly.StyleLnUdf) CurrentTrans, ";
                // BalChart lists each balance chart entry with the currency of its account from
                // Gldtld. Only transactions that match a BalChart row on every key below reach the
                // result.
                sqlstring += $"     (select Glbalchart.book, ";
                sqlstring += $"             Glbalchart.CapGrp, ";
                sqlstring += $"             Glbalchart.GlCode, ";
                sqlstring += $"             Gldtld.CurCode, ";
                sqlstring += $"             Glbalchart.State, ";
                sqlstring += $"             Glbalchart.AnalCode ";
                sqlstring += $"        from Glbalchart,Gldtld ";
                sqlstring += $"       Where Glbalchart.Glcode = Gldtld.Code) BalChart ";
                sqlstring += $" Where BalChart.book = CurrentTrans.book ";
                sqlstring += $"   And BalChart.CapGrp = CurrentTrans.CapGrp ";
                sqlstring += $"   And BalChart.glcode = CurrentTrans.glCode ";
                sqlstring += $"   And BalChart.CurCode = CurrentTrans.CurCode ";
                // NVL to 0 on both sides lets a null State or AnalCode match a null on the other
                // side, and also a stored 0.
                sqlstring += $"   And NVL(BalChart.State,0) = NVL(CurrentTrans.State,0) ";
                sqlstring += $"   And NVL(BalChart.AnalCode,0) = NVL(CurrentTrans.AnalCode,0) ";
                sqlstring += $"Group By CurrentTrans.book, ";
                sqlstring += $"       CurrentTrans.PostingNum, ";
                sqlstring += $"       CurrentTrans.postingdate, ";
                sqlstring += $"       CurrentTrans.StyleLn, ";
                sqlstring += $"       CurrentTrans.Capgrp, ";
                sqlstring += $"       CurrentTrans.GLCode, ";
                sqlstring += $"       BalChart.CurCode, ";
                sqlstring += $"       CurrentTrans.State, ";
                sqlstring += $"       BalChart.AnalCode, ";
                sqlstring += $"       CurrentTrans.Operator, ";
                sqlstring += $"       CurrentTrans.DrCr, ";
                sqlstring += $"       CurrentTrans.DisOpt";

                // Fill runs the query on the already open connection. The adapter is disposed
                // right away, and a new one is created for the second query below.
                loLdcommon.moDataadapter = new OracleDataAdapter(sqlstring, loLdcommon.gcConn);
                loLdcommon.moDataadapter.Fill(loAuditData);
                loLdcommon.moDataadapter.Dispose();
                // Callers find each table in the returned DataSet by these table names, so
                // renaming them changes what callers must look up.
                loAuditData.TableName = "Auditdata";
                loAuditDataset.Tables.Add(loAuditData);

                //Audit Beneficiary Data
                loAuditData = new DataTable();

                // The beneficiary query filters on Glben.Operator and follows the same quoting and
                // blank rule as the first query.
                lcSelOperator = string.Empty;

                if (tcOperator.Trim() != string.Empty)
                {
                    lcSelOperator = $"And Glben.Operator = '{tcOperator.Replace("'", "''").Replace(ApplicationConstants.SPACE, "_")}' ";
                }
                else
                {
                    lcSelOperator = ApplicationConstants.BLANKSTRING;
                }

                // sqlstring is reset so that, if this part fails, the error log receives only the
                // beneficiary query.
                sqlstring = string.Empty;

                sqlstring += $"Select Glben.Capgrp, ";
                sqlstring += $"       Gltradecode.Description As Transaction, ";
                sqlstring += $"       Benname, ";
                sqlstring += $"       Corrflag As Vat, ";
                sqlstring += $"       Nvl(Nv_Nacecode.Description,'Risque Divers') As Nacecoll, ";
                sqlstring += $"       Iden As Siret, ";
                sqlstring += $"       Phone As Phone1, ";
                sqlstring += $"       Phone2, ";
                sqlstring += $"       '' As phone3,";
                sqlstring += $"       Fax, ";
                sqlstring += $"       '' As Fax2, ";
                sqlstring += $"       '' As Fax3, ";
                sqlstring += $"       Email, ";
                // Each of the six subqueries joins, with LISTAGG, the Address1 values of one
                // orderopt ('A' to 'F') into one text. Only address lines with Addrselect = 'Y'
                // are included. Each value gets a trailing space, and values are separated by a
                // space. With no matching line the column is NULL. The ordering is by a constant,
                // so the order of several lines is left to the database.
                sqlstring += $"         ( Select ";
                sqlstring += $"                Listagg(Address1 || ' ', ' ') Within Group (Order By '') ";
                sqlstring += $"                   From ";
                sqlstring += $"                Glbenaddress  ";
                sqlstring += $"               Where Glbenaddress.Book = Glben.Book ";
                sqlstring += $"                     And Glbenaddress.DisOpt = Glben.DisOpt ";
                sqlstring += $"                     And Glbenaddress.Capgrp = Glben.Capgrp ";
                sqlstring += $"                     And Glbenaddress.GlCode = Glben.GlCode ";
                sqlstring += $"                     And Glbenaddress.State  = Glben.State ";
                sqlstring += $"                     And Glbenaddress.AnalCode = Glben.AnalCode ";
                sqlstring += $"                     And Glbenaddress.orderopt = 'A' ";
                sqlstring += $"                     And Glbenaddress.Addrselect = 'Y'	) AS Address1,	";
                sqlstring += $"         ( Select ";
                sqlstring += $"                Listagg(Address1 || ' ', ' ') Within Group (Order By '') ";
                sqlstring += $"                    From ";
                sqlstring += $"                 Glbenaddress ";
                sqlstring += $"               Where Glbenaddress.Book = Glben.Book ";
                sqlstring += $"                     And Glbenaddress.DisOpt = Glben.DisOpt ";
                sqlstring += $"                     And Glbenaddress.Capgrp = Glben.Capgrp ";
                sqlstring += $"                     And Glbenaddress.GlCode = Glben.GlCode ";
                sqlstring += $"                     And Glbenaddress.State  = Glben.State ";
                sqlstring += $"                     And Glbenaddress.AnalCode = Glben.AnalCode ";
                sqlstring += $"                     And Glbenaddress.orderopt = 'B' ";
                sqlstring += $"                     And Glbenaddress.Addrselect = 'Y'	) AS Address2,	";
                sqlstring += $"         ( Select ";
                sqlstring += $"                Listagg(Address1 || ' ', ' ') Within Group (Order By '') ";
                sqlstring += $"                 From ";
                sqlstring += $"                Glbenaddress ";
                sqlstring += $"              Where Glbenaddress.Book = Glben.Book ";
                sqlstring += $"                     And Glbenaddress.DisOpt = Glben.DisOpt ";
                sqlstring += $"                     And Glbenaddress.Capgrp = Glben.Capgrp ";
                sqlstring += $"                     And Glbenaddress.GlCode = Glben.GlCode ";
                sqlstring += $"                     And Glbenaddress.State  = Glben.State ";
                sqlstring += $"                     And Glbenaddress.AnalCode = Glben.AnalCode ";
                sqlstring += $"                     And Glbenaddress.orderopt = 'C' ";
                sqlstring += $"                     And Glbenaddress.Addrselect = 'Y'	) AS Address3,	";
                sqlstring += $"         ( Select ";
                sqlstring += $"                Listagg(Address1 || ' ', ' ') Within Group (Order By '') ";
                sqlstring += $"                From ";
                sqlstring += $"               Glbenaddress ";
                sqlstring += $"              Where Glbenaddress.Book = Glben.Book ";
                sqlstring += $"                     And Glbenaddress.DisOpt = Glben.DisOpt ";
                sqlstring += $"                     And Glbenaddress.Capgrp = Glben.Capgrp ";
                sqlstring += $"                     And Glbenaddress.GlCode = Glben.GlCode ";
                sqlstring += $"                     And Glbenaddress.State  = Glben.State ";
                sqlstring += $"                     And Glbenaddress.AnalCode = Glben.AnalCode ";
                sqlstring += $"                     And Glbenaddress.orderopt = 'D' ";
                sqlstring += $"                     And Glbenaddress.Addrselect = 'Y'	) AS Address4,	";
                sqlstring += $"         ( Select ";
                sqlstring += $"               Listagg(Address1 || ' ', ' ') Within Group (Order By '') ";
                sqlstring += $"                From ";
                sqlstring += $"                Glbenaddress ";
                sqlstring += $"              Where Glbenaddress.Book = Glben.Book ";
                sqlstring += $"                     And Glbenaddress.DisOpt = Glben.DisOpt ";
                sqlstring += $"                     And Glbenaddress.Capgrp = Glben.Capgrp ";
                sqlstring += $"                     And Glbenaddress.GlCode = Glben.GlCode ";
                sqlstring += $"                     And Glbenaddress.State  = Glben.State ";
                sqlstring += $"                     And Glbenaddress.AnalCode = Glben.AnalCode ";
                sqlstring += $"                     And Glbenaddress.orderopt = 'E' ";
                sqlstring += $"                     And Glbenaddress.Addrselect = 'Y'	) AS Address5,	";
                sqlstring += $"         ( Select ";
                sqlstring += $"                Listagg(Address1 || ' ', ' ') Within Group (Order By '') ";
                sqlstring += $"                From ";
                sqlstring += $"               Glbenaddress ";
                sqlstring += $"              Where Glbenaddress.Book = Glben.Book ";
                sqlstring += $"                     And Glbenaddress.DisOpt = Glben.DisOpt ";
                sqlstring += $"                     And Glbenaddress.Capgrp = Glben.Capgrp ";
                sqlstring += $"                     And Glbenaddress.GlCode = Glben.GlCode ";
                sqlstring += $"                     And Glbenaddress.State  = Glben.State ";
                sqlstring += $"                     And Glbenaddress.AnalCode = Glben.AnalCode ";
                sqlstring += $"                     And Glbenaddress.orderopt = 'F' ";
                sqlstring += $"                     And Glbenaddress.Addrselect = 'Y'	) AS Address6	,	";
                sqlstring += $"             Glbendetailvw.CountryCode, ";
                // Balance is the opening balance from Glbendetailvw when its laccdate flag is 'Y';
                // otherwise it is the current balance of the joined main address row.
                sqlstring += $"             CASE WHEN Glbendetailvw.laccdate = 'Y' ";
                sqlstring += $"                    THEN Glbendetailvw.openbal ";
                sqlstring += $"                    ELSE Glbenaddress.currbal ";
                sqlstring += $"             END AS Balance, ";
                sqlstring += $"             Glben.BenCode, ";
                sqlstring += $"             Glben.Benref, ";
                sqlstring += $"             Gltradecode.Description As Transcode, ";
                sqlstring += $"             Nv_Nacecode.Description As Nacecoll ";
                sqlstring += $"        From Glben, ";
                sqlstring += $"             Glbenaddress, ";
                sqlstring += $"             Glbendetailvw, ";
                sqlstring += $"             Gltradecode, ";
                sqlstring += $"             Nv_Nacecode ";
                // The firm number is bound as :tcFirmnumber rather than written into the text. A
                // beneficiary is returned only if it has Directoryopt = 'Y', a main address row,
                // and detail rows posted within the period. Gltradecode and Nv_Nacecode are inner
                // joins, so a beneficiary without a matching trade code or NACE code is left out.
                sqlstring += $"       Where Glben.Ldfirmnumber = :tcFirmnumber " + lcSelOperator;
                sqlstring += $"         And Glbendetailvw.PostingDate >= '{tdAuditstartdate:yyyy-MM-dd}' ";
                sqlstring += $"         And Glbendetailvw.PostingDate <= '{tdAuditenddate:yyyy-MM-dd}' ";
                sqlstring += $"         And Glben.Directoryopt = 'Y' ";
                sqlstring += $"         And Glbenaddress.Bencode = Glben.Bencode ";
                sqlstring += $"         And Glbenaddress.Ldfirmnumber = Glben.Ldfirmnumber ";
                sqlstring += $"         And Glbenaddress.mainaddr = 'Y' ";
                sqlstring += $"         And Glbendetailvw.Book = Glbenaddress.Book ";
                sqlstring += $"         And Glbendetailvw.DisOpt = Glbenaddress.DisOpt ";
                sqlstring += $"         And Glbendetailvw.Capgrp = Glbenaddress.Capgrp ";
                sqlstring += $"         And Glbendetailvw.GlCode = Glbenaddress.GlCode ";
                sqlstring += $"         And Glbendetailvw.State  = Glbenaddress.State ";
                sqlstring += $"         And Glbendetailvw.AnalCode = Glbenaddress.AnalCode ";
                sqlstring += $"         And Gltradecode.Transnum = Glben.Transopt  ";
                sqlstring += $"         And Nv_Nacecode.Nacecode = Glben.Nacecollect";

                loLdcommon.moDataadapter = new OracleDataAdapter(sqlstring, loLdcommon.gcConn);
                // A null gcFirmnumber is sent as DBNull. In Oracle a comparison with NULL is never
                // true, so the query then returns no rows.
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("tcFirmnumber", (object)loLdcommon.gcFirmnumber ?? DBNull.Value));
                loLdcommon.moDataadapter.Fill(loAuditData);
                // This adapter is not disposed here; the finally block disposes it.
                loAuditData.TableName = "BenMaster";
                loAuditDataset.Tables.Add(loAuditData);

                // The connection is closed on success as well; the finally block then disposes it.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                sqlstring = null;

                // loAuditData now refers to the BenMaster table, so the count appended to the
                // SUCESSFUL resource text is the number of beneficiary rows, not audit rows.
                loLdcommon.gcErrormessage = Properties.Resources.SUCESSFUL + loAuditData.Rows.Count.ToString();

                return loAuditDataset;
            }
            catch (Exception ex)
            {
                string error_loc = string.Empty;
                // error_loc is the part of the stack trace after the first occurrence of
                // ApplicationConstants.IN_LINE. It is set only when a regex match is found past
                // position 0; otherwise it stays empty.
                if (Regex.IsMatch(ex.StackTrace, ApplicationConstants.IN_LINE))
                {
                    if (Regex.Match(ex.StackTrace, ApplicationConstants.IN_LINE).Index > 0)
                    {
                        error_loc = ex.StackTrace.Substring(ex.StackTrace.IndexOf(ApplicationConstants.IN_LINE, 0) + 6);
                    }
                }

                // The message joins the resource texts, the exception message, the method name and
                // error_loc. It is stored on loLdcommon for the caller and passed to
                // WriteToErrorLog together with the stack trace, firm number and the query text
                // being run.
                loLdcommon.gcErrormessage = Properties.Resources.ERROR + ex.Message + Environment.NewLine + Properties.Resources.METHODNAME + System.Reflection.MethodBase.GetCurrentMethod().Name + Properties.Resources.LINENUMBER + error_loc;
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, ApplicationConstants.BLANKSTRING, sqlstring);

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                // Callers detect failure from the null result and read gcErrormessage for the
                // reason.
                return null;
            }
            finally
            {
                // This block runs on every exit, including the early returns and the catch.
                // loLdcommon therefore never keeps an adapter or connection after the call, and a
                // later call needs a newly created and opened gcConn.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;

                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }

        /// <summary>
        /// This function is used to get the Audit beneficiary master for the given period
        /// </summary>
        /// <param name="tdAuditstartdate">The Started Date of the Book</param>
        /// <param name="tdAuditenddate">The Ended Date of the Book</param>
        /// <param name="tcOperator">The operator to filter on, blank for all</param>
        /// <param name="loLdcommon">A Ld common class object</param>
        /// <returns>A datatable retrieved from postings</returns>
        public DataTable getAuditBenMaster(DateTime tdAuditstartdate, DateTime tdAuditenddate, String tcOperator, ldclasslibrary loLdcommon)
        {
            // sqlstring is declared outside the try so the catch block can log the query text.
            string sqlstring = string.Empty;
            try
            {
                DataTable loAuditData = new DataTable();

                // The same precondition applies: gcConn must be open, and the finally block
                // disposes it even on this early return.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = Properties.Resources.ERRCONNNOTOPEN;
                    return null;
                }

                if ((Environment.Is64BitOperatingSystem == true))
                {
                    // if 64-bit system 
                    if (Environment.Is64BitProcess == false)
                        // if this is a 32-bit process then set the error
                    {
                        loLdcommon.gcErrormessage = Properties.Resources.ERROR_64_32_BIT_MISMATCH;
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }

                // Here tcOperator is compared with Gltypecopy.Gltypenum, using the same quote
                // doubling and ApplicationConstants.SPACE replacement. A blank value leaves every
                // type number in.
                string lcSelOperator = string.Empty;

                if (tcOperator.Trim() != string.Empty)
                {
                    lcSelOperator = $"AND Gltypecopy.Gltypenum = '{tcOperator.Replace("'", "''").Replace(ApplicationConstants.SPACE, "_")}' ";
                }
                else
                {
                    lcSelOperator = ApplicationConstants.BLANKSTRING;
                }

                // The outer query renames the inner columns for the report. The inner CapGrp
                // becomes Glcode.
                sqlstring += $"Select Glarly.CapGrp as Glcode, ";
                sqlstring += $"Corrname as PreparerName, ";
                sqlstring += $"Corriretcode as DocType, ";
                sqlstring += $"Vat as Vat, ";
                sqlstring += $"Address1, ";
                sqlstring += $"Address2, ";
                // Yellow_Piece falls back to 'Risque Divers' when the inner Iden (Glacpy.Corriden)
                // is NULL. Otherwise the Nacecoll value is kept, even if that value is NULL.
                sqlstring += $"     Case When Iden IS NOT NULL Then ";
                sqlstring += $"     Yellow_Piece Else 'Risque Divers' End as Yellow_Piece,  ";
                sqlstring += $"Siret as Siret, ";
                sqlstring += $"Phone1 as Phone1, ";
                sqlstring += $"Phone2 as Phone2, ";
                sqlstring += $"Fax as Fax, ";
                // Example: a code with 3 rows in glmov and 2 in glmov_aux gives Where_Total 5.
                // Both counts come from COUNT(*), so with no rows they are 0, never NULL, and the
                // sum is never NULL.
                sqlstring += $"(START_TOTAL + Where_Total) as Where_Total ";
                sqlstring += $"From (Select Glacpy.CapGrp,  ";
                sqlstring += $"      Glacpy.CorrName,  ";
                sqlstring += $"      Glacpy.Corriretcode,  ";
                sqlstring += $"      Corrflag as Vat,  ";
                // The inner aliases map Corraname and Correname to Address1 and Address2, Corrfax
                // to Phone2 and Corrtelex to Fax; the outer select keeps those names.
                sqlstring += $"    Glacpy.Corraname as Address1, ";
                sqlstring += $"    Glacpy.Correname as Address2, ";
                sqlstring += $"    Glacpy.Nacecoll As Yellow_Piece,  ";
                sqlstring += $"    Glacpy.Corriden as Iden,   ";
                sqlstring += $"    Glacpy.Corriden As Siret, ";
                sqlstring += $"    Glacpy.Corrphone as Phone1,  ";
                sqlstring += $"    Glacpy.Corrfax as Phone2,  ";
                sqlstring += $"    Glacpy.Corrtelex as Fax,  ";
                // Each count is taken per account code and firm of the Glacpy row and is not
                // limited to the audit period.
                sqlstring += $"    (select COUNT(*) from glmov where Glmov.glcode = Glacpy.GlCode and Glmov.ldfirmnumber = Glacpy.ldfirmnumber) As Where_Total,  ";
                sqlstring += $"    (select count(*) from glmov_aux where Glmov_Aux.glcode = Glacpy.GlCode and Glmov_Aux.ldfirmnumber = Glacpy.ldfirmnumber) As START_TOTAL  ";
                // Glacpy rows are joined to Gltypecopy by book, type number and firm. They are
                // limited to the bound firm number and to an Updatedate within the inclusive
                // period below.
                sqlstring += $" FROM Glacpy, Gltypecopy where Glacpy.glbook = Gltypecopy.Book And Glacpy.Gltypenum = Gltypecopy.Gltypenum And Gltypecopy.LdFirmNumber = Glacpy.LdFirmNumber And Glacpy.ldfirmnumber = :tcFirmnumber ";
                sqlstring += $"   And Glacpy.Updatedate >= '{tdAuditstartdate:yyyy-MM-dd}' ";
                sqlstring += $"   And Glacpy.Updatedate <= '{tdAuditenddate:yyyy-MM-dd}' " + lcSelOperator;
                sqlstring += $") Glarly ";

                // The firm number is bound the same way as in getAuditStateDetails, so a null
                // gcFirmnumber returns no rows.
                loLdcommon.moDataadapter = new OracleDataAdapter(sqlstring, loLdcommon.gcConn);
                loLdcommon.moDataadapter.SelectCommand.Parameters.Add(new OracleParameter("tcFirmnumber", (object)loLdcommon.gcFirmnumber ?? DBNull.Value));
                loLdcommon.moDataadapter.Fill(loAuditData);

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                sqlstring = null;

                // The returned table has no TableName set; the success message appends its row
                // count to the SUCESSFUL resource text.
                loLdcommon.gcErrormessage = Properties.Resources.SUCESSFUL + loAuditData.Rows.Count.ToString();
                return loAuditData;
            }
            catch (Exception ex)
            {
                // The stack-trace location is extracted the same way as in getAuditStateDetails
                // and goes into the logged message.
                string error_loc = string.Empty;
                if (Regex.IsMatch(ex.StackTrace, ApplicationConstants.IN_LINE))
                {
                    if (Regex.Match(ex.StackTrace, ApplicationConstants.IN_LINE).Index > 0)
                    {
                        error_loc = ex.StackTrace.Substring(ex.StackTrace.IndexOf(ApplicationConstants.IN_LINE, 0) + 6);
                    }
                }

                loLdcommon.gcErrormessage = Properties.Resources.ERROR + ex.Message + Environment.NewLine + Properties.Resources.METHODNAME + System.Reflection.MethodBase.GetCurrentMethod().Name + Properties.Resources.LINENUMBER + error_loc;
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, ApplicationConstants.BLANKSTRING, sqlstring);

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                return null;
            }
            finally
            {
                // As in getAuditStateDetails, the adapter and connection are disposed and cleared
                // on every exit, so each call needs a fresh open gcConn.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;

                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
