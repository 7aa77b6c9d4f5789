/*
 * Builds three Oracle report queries over the Listoftransaction table and fills caller-supplied
 * DataTables with the results: a row listing, counts per month and screen, and counts per
 * operator. Each method first builds the same Where text from a date range and optional screen,
 * menu and operator filters. It then adds a query body whose lookup table names depend on
 * loLdcommon.gnCloudcomputing and loLdcommon.gcFinancialyear. Filling goes through an
 * OracleDataAdapter that is stored in loLdcommon.moDataadapter and disposed afterwards. Results
 * and failures are reported through loLdcommon.gcErrormessage and the error log, not rethrown.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Oracle.ManagedDataAccess.Client;


namespace Auditreports
{
    public partial class Audit : BLL.BllDisposable
    {

        /// <summary>
        /// Fills tblOptshow with the matching Listoftransaction records, newest Ent_Date first,
        /// each left-joined to a TableName looked up by Screenno. A record with no matching screen
        /// gets a null TableName. A Screenno with several distinct TableName values yields one
        /// output row per value. Fill adds to any rows the table already holds.
        /// </summary>
        public void getDailhit_1(Ldcommon.ldclasslibrary loLdcommon, DateTime tdDailstarthitdate, DateTime tdDailendhitdate, string tcFiredfrom, int tnEntiremenu, string tcMenuoption, int tnEntireoperator, string tcOperatorname, int tnAccessedfrom, ref DataTable tblOptshow)
        {
            // Declared outside the try so the catch can log the SQL text built so far; it stays
            // empty if the failure comes before the statement is built.
            string lcSqlStatement = string.Empty;

            try
            {
                string lcparavar =string.Empty;
                // Dates go in as quoted literals in a day, abbreviated month, four-digit year
                // form. The invariant culture keeps the month abbreviations the same whatever the
                // thread culture. Only the date part is written, so any time on the arguments is
                // dropped.
                lcparavar = lcparavar + (" Ent_Date between  '" + tdDailstarthitdate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "'  And '" + tdDailendhitdate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "'");

                // Any tcFiredfrom other than "Z" after trimming limits rows to screens whose menu
                // equals tnAccessedfrom. A null tcFiredfrom throws here and ends in the catch
                // block.
                if (tcFiredfrom.Trim() != "Z")
                {
                    lcparavar = lcparavar + (" And SCREENNO in (select SCREENNO from screens where menu=" + tnAccessedfrom.ToString() + ")");
                }
                // A zero tnEntiremenu turns on the menu filter. tcMenuoption has its ampersands
                // removed and each single quote doubled so it stays inside the LIKE literal. It is
                // then matched anywhere within the lowercased menu name, which also has its
                // ampersands removed. Any nonzero value skips this filter.
                if (tnEntiremenu == 0)
                {
                    lcparavar = lcparavar + (" And SCREENNO in ( Select ScreenNo from Screens WHERE  replace(lower(MENU),'&','') like '%" + tcMenuoption.Replace("&", "").Replace("'", "''") + "%')");
                }
                // Same pattern for operators: a zero tnEntireoperator matches a substring of the
                // lowercased Operator_Name, and any other value keeps all operators.
                if (tnEntireoperator == 0)
                {
                    lcparavar = lcparavar + (" And lower(Operator_Name) like '%" + tcOperatorname.Replace("&", "").Replace("'", "''") + "%' ");
                }

                string lcTablename = "Listoftransaction";
                lcSqlStatement = "Select * From (";
                lcSqlStatement = lcSqlStatement + (" Select ");
                lcSqlStatement = lcSqlStatement + (" ListofTransaction.Fyear , ListofTransaction.Ent_Date, ListofTransaction.firm_nm, ListofTransaction.Screenno, ListofTransaction.Action, ListofTransaction.Operator_Id, ListofTransaction.MacAddress,");
                lcSqlStatement = lcSqlStatement + (" ListofTransaction.ModifiedDate, ListofTransaction.Host_name, ListofTransaction.Action_Details, ListofTransaction.Operator_Name, ListofTransaction.TranCode,");
                lcSqlStatement = lcSqlStatement + (" ListofTransaction.Menu, ListofTransaction.HeadOption, ListofTransaction.MenuOption , ListofTransaction.Schname,ListofTransaction.Location,Listofscreens.TableName,");
                lcSqlStatement = lcSqlStatement + (" ListofTransaction.Begin_Time,ListofTransaction.End_Time,ListofTransaction.Total_Min,ListofTransaction.Total_Hr");
                lcSqlStatement = lcSqlStatement + (" ,ListofTransaction.Yearmth,ListofTransaction.yyyymm,ListofTransaction.Yeardt");
                // The filtered rows form a derived table aliased ListofTransaction, so the column
                // list above reads from the filtered set, not the base table.
                lcSqlStatement = lcSqlStatement + (" from (Select * From " + lcTablename + " Where " + lcparavar + ")");
                lcSqlStatement = lcSqlStatement + (" ListofTransaction Left outer join");
                lcSqlStatement = lcSqlStatement + (" (Select distinct Screenno, TableName");
                // With gnCloudcomputing 0 the pieces join into "from Ms_Ldmslreport
                // Ms_Listoftransaction, Ms_Ldmslreport_" followed by gcFinancialyear. With 1 the
                // prefixes are dropped and the branch below adds one extra space. Any other value
                // gets no prefix and no extra space.
                lcSqlStatement = lcSqlStatement + (" from " + (loLdcommon.gnCloudcomputing == 0 ? "Ms_" : ""));
                lcSqlStatement = lcSqlStatement + ("Ldmslreport " + (loLdcommon.gnCloudcomputing == 0 ? "Ms_" : ""));
                if (loLdcommon.gnCloudcomputing == 1)
                {
                    lcSqlStatement = lcSqlStatement + (" ");
                }
                lcSqlStatement = lcSqlStatement + ("Listoftransaction, " + (loLdcommon.gnCloudcomputing == 0 ? "Ms_" : "") + "Ldmslreport_" + loLdcommon.gcFinancialyear + " Where ");
                // The condition always holds, so the lookup keeps every combination of rows from
                // the listed sources before DISTINCT reduces them.
                lcSqlStatement = lcSqlStatement + (" 1=1");
                // The Order by inside sets the newest-first order; the outer Select * wraps it
                // under the alias d.
                lcSqlStatement = lcSqlStatement + (") Listofscreens on ListofTransaction.Screenno=Listofscreens.Screenno Order by ListofTransaction.Ent_Date desc) d ");


                // The adapter gets a connection string rather than the gcConn object, so it opens
                // and closes its own connection during Fill. "Password=" is appended directly
                // after gcConn's connection string, so that string must end where one more keyword
                // can follow. The same adapter is stored in loLdcommon.moDataadapter, which still
                // refers to it after the finally block disposes it.
                Oracle.ManagedDataAccess.Client.OracleDataAdapter moDataadapterhit = loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn.ConnectionString + "Password=" + loLdcommon.gcPassword + "");
                try
                {
                    loLdcommon.moDataadapter.Fill(tblOptshow);
                }
                finally
                {
                    if (moDataadapterhit != null) moDataadapterhit.Dispose();
                }
                // Only the row count goes into the text, and it is the status callers see on
                // success.
                loLdcommon.gcErrormessage = "Returned Rows and Columns are " + tblOptshow.Rows.Count;
            }

            catch (Exception loex)
            {
                // When "line" occurs after the first character of the stack trace, this keeps
                // everything from six characters past its first occurrence to the end of the
                // trace. Otherwise the location text stays empty.
                string lcLinenumber = string.Empty;
                if (System.Text.RegularExpressions.Regex.IsMatch(loex.StackTrace, @"line") == true)
                {
                    if (System.Text.RegularExpressions.Regex.Match(loex.StackTrace, @"line").Index > 0)
                    {
                        lcLinenumber = loex.StackTrace.Substring(loex.StackTrace.IndexOf("line", 0) + 6);
                    }
                }

                loLdcommon.gcErrormessage = "Error Occured in Ldmsl Database Logging Information." + loex.Message + Environment.NewLine +
             "Method :" + MethodBase.GetCurrentMethod().Name + " - Line " + lcLinenumber;
                // The log entry gets the method name, stack trace, composed message, firm number,
                // the fixed code "ZZ" and the SQL text built so far.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "ZZ", lcSqlStatement);

                // gcConn is closed only if it is open; nothing in these methods opens it.
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open) loLdcommon.gcConn.Close();
            }
        }

    
        /// <summary>
        /// Fills tblAccsum with one row per group of Yearmth, Mnth, screenname, Month, Year,
        /// operator name and firm. Each row's Accesscount is the group's row count and its Head is
        /// the screen name, and rows are ordered by Yearmth, exposed as dt. The filter, adapter
        /// handling and error path match getDailhit_1.
        /// </summary>
        public void getDailhit_2(Ldcommon.ldclasslibrary loLdcommon, DateTime tdDailstarthitdate, DateTime tdDailendhitdate, string tcFiredfrom, int tnEntiremenu, string tcMenuoption, int tnEntireoperator, string tcOperatorname, int tnAccessedfrom, ref DataTable tblAccsum)
        {
            string lcSqlStatement = string.Empty;

            try
            {
                string lcparavar = string.Empty;
                lcparavar = lcparavar + (" Ent_Date between  '" + tdDailstarthitdate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "'  And '" + tdDailendhitdate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "'");
                if (tcFiredfrom.Trim() != "Z")
                {
                    lcparavar = lcparavar + (" And SCREENNO in (select SCREENNO from screens where menu=" + tnAccessedfrom.ToString() + ")");
                }
                if (tnEntiremenu == 0)
                {
                    lcparavar = lcparavar + (" And SCREENNO in ( Select ScreenNo from Screens WHERE  replace(lower(MENU),'&','') like '%" + tcMenuoption.Replace("&", "").Replace("'", "''") + "%')");
                }
                if (tnEntireoperator == 0)
                {
                    lcparavar = lcparavar + (" And lower(Operator_Name) like '%" + tcOperatorname.Replace("&", "").Replace("'", "''") + "%' ");
                }

                string lcTablename = "Listoftransaction";
                // FyYear divides Mnth by 100 and casts the result to integer, so a Mnth of 12345
                // gives 123.45, which becomes 123. Month and Year both hold the lowercased text of
                // YEARMTH, so the two columns carry the same value.
                lcSqlStatement= "select Head,Mnth, dt as dt, Accesscount , screenname, cast(To_Char(Mnth/100) as integer) FyYear,";
                lcSqlStatement = lcSqlStatement + " Month, Year, operator_name, Firm_nm from ( Select screenname Head, Mnth, Yearmth dt, count(*) Accesscount, screenname, Month, Year, operator_name, firm_nm from (";
                lcSqlStatement = lcSqlStatement + " Select  Yearmth, Mnth, Screenno, screenname, operatorname as operator_name, firm_name as firm_nm,";
                // The innermost query applies the date, menu and operator filter and renames
                // operatorname and firm_name to the names the grouping uses.
                lcSqlStatement = lcSqlStatement + " Lower(TO_CHAR(YEARMTH)) Month,Lower(TO_CHAR(YEARMTH)) year,yyyymm from " + lcTablename + " Where " + lcparavar + ")";
                // A row is kept only when its Screenno appears in the financial-year lookup with
                // ScreenNo above 0. The lookup table names get the ms_ prefix when
                // gnCloudcomputing is 0, as in getDailhit_1.
                lcSqlStatement = lcSqlStatement + (" where Screenno in (select Screenno from " + (loLdcommon.gnCloudcomputing == 0 ? "ms_" : ""));
                lcSqlStatement = lcSqlStatement + ("ldmslreport " + (loLdcommon.gnCloudcomputing == 0 ? "ms_" : ""));
                if (loLdcommon.gnCloudcomputing == 1)
                {
                    lcSqlStatement = lcSqlStatement + (" ");
                }
                lcSqlStatement = lcSqlStatement + ("listoftransaction, " + (loLdcommon.gnCloudcomputing == 0 ? "ms_" : "") + "ldmslreport_" + loLdcommon.gcFinancialyear + " Where ");
                lcSqlStatement = lcSqlStatement + " ScreenNo>0";
                // Sorts ascending by dt, unlike the descending date order of getDailhit_1.
                lcSqlStatement = lcSqlStatement + ") Group By Yearmth, Mnth, screenname, Month, Year, operator_name, firm_nm) order by dt ";
                // As in getDailhit_1, the adapter opens its own connection and is disposed after
                // Fill while loLdcommon.moDataadapter still refers to it.
                Oracle.ManagedDataAccess.Client.OracleDataAdapter moDataadapteracc = loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn.ConnectionString + "Password=" + loLdcommon.gcPassword + "");
                try
                {
                    loLdcommon.moDataadapter.Fill(tblAccsum);
               }
               finally
                {
                    if (moDataadapteracc != null) moDataadapteracc.Dispose();
                }
                loLdcommon.gcErrormessage = "Returned Rows and Columns are " + tblAccsum.Rows.Count;
                    
            }
            
            catch (Exception loex)
            {
               string lcLinenumber = string.Empty;
                if (System.Text.RegularExpressions.Regex.IsMatch(loex.StackTrace, @"line") == true)
                {
                    if (System.Text.RegularExpressions.Regex.Match(loex.StackTrace, @"line").Index > 0)
                    {
                        lcLinenumber = loex.StackTrace.Substring(loex.StackTrace.IndexOf("line", 0) + 6);
                    }
                }

                loLdcommon.gcErrormessage = "Error Occured in Ldmsl Database Logging Information." + loex.Message + Environment.NewLine +
                "Method :" + MethodBase.GetCurrentMethod().Name + " - Line " + lcLinenumber;
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "ZZ", lcSqlStatement);

                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open) loLdcommon.gcConn.Close();
            }
        }


        /// <summary>
        /// Fills tblOptsum with access counts per operator. The innermost query counts filtered
        /// rows per screen, screen name, firm, operator name, operator id and Yearmth, and the
        /// outer layers rename and narrow those columns. There is no order by, so rows come back in
        /// whatever order Oracle returns them.
        /// </summary>
        public void getDailhit_3(Ldcommon.ldclasslibrary loLdcommon, DateTime tdDailstarthitdate, DateTime tdDailendhitdate, string tcFiredfrom, int tnEntiremenu, string tcMenuoption, int tnEntireoperator, string tcOperatorname, int tnAccessedfrom, ref DataTable tblOptsum)
        {
            string lcSqlStatement = string.Empty;

            try
            {
                string lcparavar = string.Empty;
                lcparavar = lcparavar + (" Ent_Date between  '" + tdDailstarthitdate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "'  And '" + tdDailendhitdate.ToString("dd-MMM-yyyy", CultureInfo.InvariantCulture) + "'");
                if (tcFiredfrom.Trim() != "Z")
                {
                    lcparavar = lcparavar + (" And SCREENNO in (select SCREENNO from screens where menu=" + tnAccessedfrom.ToString() + ")");
                }
                if (tnEntiremenu == 0)
                {
                    lcparavar = lcparavar + (" And SCREENNO in ( Select ScreenNo from Screens WHERE  replace(lower(MENU),'&','') like '%" + tcMenuoption.Replace("&", "").Replace("'", "''") + "%')");
                }
                if (tnEntireoperator == 0)
                {
                    lcparavar = lcparavar + (" And lower(Operator_Name) like '%" + tcOperatorname.Replace("&", "").Replace("'", "''") + "%' ");
                }
                

                string lcTablename = "Listoftransaction";
                // The outermost select returns only Head, which is the operator id, plus
                // Accesscount, Month, Year, operator_name and Firm_nm; screenno, dt, FyYear and
                // Mnth stay in the middle query.
                lcSqlStatement = "select ir.operator_id Head, ir.Accesscount, ";
                lcSqlStatement = lcSqlStatement + " Month, Year, operator_name, Firm_nm from ( select";
                // In the middle query FyYear, Month and Year all copy yearmth, dt copies screenno
                // and Mnth is a null column.
                lcSqlStatement  =lcSqlStatement + " yearmth FyYear,q.Accesscount ,yearmth Month, yearmth Year, operator_name, screenno,screenno dt, q.screenname,null Mnth, operator_id, firm_nm from ";
                // Unlike the other two methods, the date, menu and operator filter and the
                // Screenno lookup share one Where with the counting query, so rows are filtered
                // before they are counted.
                lcSqlStatement = lcSqlStatement + "(Select  Screenno,screenname,Firm_Name firm_nm,operatorname,operatorname operator_name, operator_id, yearmth, count(*) Accesscount from " + lcTablename + " Where " + lcparavar + "";
                lcSqlStatement = lcSqlStatement + (" and Screenno in (select Screenno from " + (loLdcommon.gnCloudcomputing == 0 ? "ms_" : ""));
                lcSqlStatement = lcSqlStatement + ("ldmslreport " + (loLdcommon.gnCloudcomputing == 0 ? "ms_" : ""));
                if (loLdcommon.gnCloudcomputing == 1)
                {
                    lcSqlStatement = lcSqlStatement + (" ");
                }
                lcSqlStatement = lcSqlStatement + ("listoftransaction, " + (loLdcommon.gnCloudcomputing == 0 ? "ms_" : "") + "ldmslreport_" + loLdcommon.gcFinancialyear + " Where ");
                lcSqlStatement = lcSqlStatement + " ScreenNo>0";
                // Each group covers one screen, firm, operator and Yearmth, so an operator who
                // used several screens or months gets several rows with the same Head.
                lcSqlStatement = lcSqlStatement + " ) Group By screenno, screenname,";
                lcSqlStatement = lcSqlStatement + "  firm_name, operatorname, operator_id, yearmth ) q ) ir";
                Oracle.ManagedDataAccess.Client.OracleDataAdapter moDataadapteropt = loLdcommon.moDataadapter = new OracleDataAdapter(lcSqlStatement, loLdcommon.gcConn.ConnectionString + "Password=" + loLdcommon.gcPassword + "");
                try
                {
                    loLdcommon.moDataadapter.Fill(tblOptsum);
                }
                finally
                {
                    if (moDataadapteropt != null) moDataadapteropt.Dispose();
                }
                loLdcommon.gcErrormessage = "Returned Rows and Columns are " + tblOptsum.Rows.Count;

            }
            catch (Exception loex)
            {
                // Same location extraction, logging and connection close as getDailhit_1.
                string lcLinenumber = string.Empty;
                if (System.Text.RegularExpressions.Regex.IsMatch(loex.StackTrace, @"line") == true)
                {
                    if (System.Text.RegularExpressions.Regex.Match(loex.StackTrace, @"line").Index > 0)
                    {
                        lcLinenumber = loex.StackTrace.Substring(loex.StackTrace.IndexOf("line", 0) + 6);
                    }
                }

                loLdcommon.gcErrormessage = "Error Occured in Ldmsl Database Logging Information." + loex.Message + Environment.NewLine +
                "Method :" + MethodBase.GetCurrentMethod().Name + " - Line " + lcLinenumber;
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, loex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "ZZ", lcSqlStatement);

                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open) loLdcommon.gcConn.Close();
            }
        }

    }
}
