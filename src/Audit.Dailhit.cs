/*
 * Builds a multi-table audit-log report for a date range. getDailhit checks its inputs, turns them
 * into one shared AUDIT_LOG filter, and copies its arguments into fields before starting six
 * worker threads that each fill one DataTable. Three workers hand off to getDailhit_1, _2 and _3,
 * and three run grouped or detail queries through fnDailhitfill on their own connections, while
 * getDailhit runs a partition-count query on the caller's connection. It then polls until every
 * worker has stopped, packs seven tables into one DataSet, and reports failure through
 * gcErrormessage and a null result. The fields are instance state shared by all workers of one
 * call, so overlapping calls on one Audit object would overwrite each other's arguments.
 */
using System;
using System.Data;
using Ldcommon;
using BLL;
using System.Text.RegularExpressions;
using System.Threading;
using System.Reflection;
using Oracle.ManagedDataAccess.Client;

namespace Auditreports
{
    public partial class Audit : BllDisposable
    {
        /// <summary>
        /// Each table is replaced with a fresh DataTable just before its worker starts, filled by
        /// that worker, then named and added to the returned DataSet.
        /// </summary>
        private DataTable dtAuditreport, dtmenu, dtoperator, dtopen_summ, dtclose_summ, dtTrn_Det;
        // getDailhit's arguments, set before it starts its workers
        private ldclasslibrary moLdcommon;
        private DateTime mdDailstarthitdate, mdDailendhitdate;
        /// <summary>
        /// mcWherecond carries the :menuoption and :operatorname placeholders. mcMenuoptionvalue
        /// and mcOperatorvalue stay null unless the matching placeholder is present. mcDailhiterror
        /// stays null until a worker records a failure.
        /// </summary>
        private string mcFiredfrom, mcMenuoption, mcOperatorname, mcWherecond, mcMenuoptionvalue, mcOperatorvalue, mcDailhiterror;
        private int mnEntiremenu, mnEntireoperator, mnAccessedfrom;

        /// <summary>
        /// Returns a DataSet with the tables auditlog, menu, operator, open_summ, close_summ,
        /// Trn_det and Date_ran, or null with gcErrormessage set.
        /// </summary>
        public DataSet getDailhit(ldclasslibrary loLdcommon, DateTime tdDailstarthitdate, DateTime tdDailendhitdate, String tcFiredfrom, int tnEntiremenu, String tcMenuoption, int tnEntireoperator, String tcOperatorname)
        {
            string lcList = string.Empty;
            string lcWherecond = string.Empty;
            var dsFilterresult = new DataSet();

            try
            {

                // The connection must already be open; this error path sets the message without
                // closing anything.
                if (loLdcommon.gcConn.State != ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = CommonMethods.Message(2);
                    return (null);
                }

                // A 32-bit process on a 64-bit OS is refused before any query runs.
                if (Environment.Is64BitOperatingSystem == true)
                {
                    if (!Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = CommonMethods.Message(206);
                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                            loLdcommon.gcConn.Close();
                        return (null);
                    }
                }


                // Equal dates pass this check and give a one-day range.
                if (tdDailendhitdate < tdDailstarthitdate)
                {
                    loLdcommon.gcErrormessage = CommonMethods.Message(323837);
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return (null);
                }



                // Trimmed labels map to menu codes 0 to 13. Any label not listed, ABSTRACT
                // included, keeps code 0, the same as BACK OFFICE; for example " Silver " trims to
                // Silver and gives 8.
                int entiremenu = 0;
                if (tcFiredfrom.Trim() == "BACK OFFICE")
                {
                    entiremenu = 0;
                }
                else if (tcFiredfrom.Trim() == "Accounts")
                {
                    entiremenu = 1;
                }
                else if (tcFiredfrom.Trim() == "RPCustomer")
                {
                    entiremenu = 2;

                }
                else if (tcFiredfrom.Trim() == "Reports")
                {
                    entiremenu = 3;

                }
                else if (tcFiredfrom.Trim() == "Jewellery Calculation")
                {
                    entiremenu = 4;

                }
                else if (tcFiredfrom.Trim() == "RPTrans")
                {
                    entiremenu = 5;

                }
                else if (tcFiredfrom.Trim() == "Setup")
                {
                    entiremenu = 6;

                }
                else if (tcFiredfrom.Trim() == "Manufacturing")
                {
                    entiremenu = 7;

                }
                else if (tcFiredfrom.Trim() == "Silver")
                {
                    entiremenu = 8;

                }
                else if (tcFiredfrom.Trim() == "Platinum")
                {
                    entiremenu = 9;

                }
                else if (tcFiredfrom.Trim() == "Jewellery Process Order")
                {
                    entiremenu = 10;

                }
                else if (tcFiredfrom.Trim() == "Diamond Transaction")
                {
                    entiremenu = 11;

                }
                else if (tcFiredfrom.Trim() == "Memo")
                {
                    entiremenu = 12;

                }
                else if (tcFiredfrom.Trim() == "Lot Printing")
                {
                    entiremenu = 13;

                }

                // Dates go in as invariant dd-MMM-yyyy literals: a two-digit day, an English month
                // abbreviation and a four-digit year. The filter starts with AND so it can follow
                // the WHERE 1=1 that every query puts before it.
                lcWherecond = lcWherecond + "AND AL.P_TRNDATE>='" + tdDailstarthitdate.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "'";
                lcWherecond = lcWherecond + " and AL.P_TRNDATE<='" + tdDailendhitdate.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "'";
                // ABSTRACT drops the menu condition so every menu is counted; workers then see the
                // caller label as Z, set below.
                if (tcFiredfrom.Trim() != "ABSTRACT")
                {

                    lcWherecond = lcWherecond + " AND AL.P_MENU=" + entiremenu + "";
                }
                string lcMenuoptionvalue = null;
                // A flag of 0 selects a single menu option, and its ! characters become
                // apostrophes, so A!B is bound as A'B. The value goes in as :menuoption and is not
                // spliced into the SQL. Any other flag adds no condition.
                if (tnEntiremenu == 0)
                {
                    lcMenuoptionvalue = tcMenuoption.Replace("!", "'");
                    lcWherecond = lcWherecond + " AND AL.P_MENUOPTION = :menuoption";
                }
                string lcOperatorvalue = null;
                // Same rule for the operator: a flag of 0 binds one name as :operatorname.
                if (tnEntireoperator == 0)
                {
                    lcOperatorvalue = tcOperatorname.Replace("!", "'");
                    lcWherecond = lcWherecond + " AND AL.P_OPER = :operatorname";
                }
                // Workers take no arguments, so every input they need is copied into fields before
                // the first thread starts. Resetting mcDailhiterror keeps an earlier call's
                // failure from carrying over.
                moLdcommon = loLdcommon;
                mdDailstarthitdate = tdDailstarthitdate;
                mdDailendhitdate = tdDailendhitdate;
                mcFiredfrom = tcFiredfrom.Trim() == "ABSTRACT" ? "Z" : tcFiredfrom;
                mnEntiremenu = tnEntiremenu;
                mcMenuoption = tcMenuoption;
                mnEntireoperator = tnEntireoperator;
                mcOperatorname = tcOperatorname;
                mnAccessedfrom = entiremenu;
                mcWherecond = lcWherecond;
                mcMenuoptionvalue = lcMenuoptionvalue;
                mcOperatorvalue = lcOperatorvalue;
                mcDailhiterror = null;
                dtAuditreport = new DataTable();
                // Each worker starts five seconds after the one before it. Six starts plus the
                // sleep after the last add about 30 seconds before the partition query runs.
                Thread thAuditreport = new Thread(fnAuditreport) { Name = "SQLDA1" };
                thAuditreport.Start();
                Thread.Sleep(5000);
                dtmenu = new DataTable();
                Thread thmenu = new Thread(fnmenu) { Name = "SQLDA2" };
                thmenu.Start();
                Thread.Sleep(5000);
                dtoperator = new DataTable();
                Thread thoperator = new Thread(fnoperator) { Name = "SQLDA3" };
                thoperator.Start();
                Thread.Sleep(5000);
                dtopen_summ = new DataTable();
                Thread thopen_summ = new Thread(fnopen_summ) { Name = "SQLDA4" };
                thopen_summ.Start();
                Thread.Sleep(5000);
                dtclose_summ = new DataTable();
                Thread thclose_summ = new Thread(fnclose_summ) { Name = "SQLDA5" };
                thclose_summ.Start();
                Thread.Sleep(5000);
                dtTrn_Det = new DataTable();
                Thread thTrn_Det = new Thread(fnTrn_Det) { Name = "SQLDA6" };
                thTrn_Det.Start();
                Thread.Sleep(5000);
                DataTable dt = new DataTable();

                // With gnCloudcomputing 0 the part tables are qualified with the oragold schema;
                // otherwise they are left unqualified.
                string lcSchema = loLdcommon.gnCloudcomputing == 0 ? "oragold." : "";
                // Returns one row per part in LMVX_partnopart that is listed for the current
                // financial year, ordered by RANGE1, with PARTITIONPART as a running number.
                // COUNTNO counts AUDIT_LOG rows matching the filter. It is uncorrelated, so every
                // row carries the same value, and SUM(1) yields null rather than 0 when nothing
                // matches.
                lcList = "SELECT TO_CHAR(ROW_NUMBER() OVER(PARTITION BY 1 ORDER BY 1)) PARTITIONPART,RANGE1, 'SQLDA'||RANGE1 PARTITIONCRITERIA, ";
                lcList += "(SELECT SUM(1) FROM (SELECT AL.P_TRNNO,AL.P_COUNTER,AL.P_TRNDATE,upper(AL.P_INTYPE) COLUMN1,upper(AL.P_MENU) COLUMN2,upper(AL.P_MENUOPTION) COLUMN3,upper(AL.P_KEYTEXT) COLUMN4,";
                lcList += "AL.P_KEYVALUE,AL.P_OLDREFNO,AL.P_OLDQTY,AL.P_OLDAMT,AL.P_NEWREFNO,AL.P_NEWQTY,AL.P_NEWAMT,AL.P_DETIAL,AL.P_OPER oper,AL.LAST_UPDATED_TIME,";
                lcList += "AL.P_INDATE indate,AL.P_MYSYSTEM MACHINE,AL.P_LOGINSHOP,AL.P_IPADDRESS,al.fld_priority ";
                lcList = lcList + "FROM AUDIT_LOG AL WHERE 1=1 " + lcWherecond + " ";
                lcList = lcList + ") WHERE 1=1) COUNTNO FROM (SELECT * FROM " + lcSchema;
                lcList = lcList + "LMVX_partnopart WHERE PARTNO IN (SELECT PARTNO FROM " + lcSchema;
                // In cloud mode the inner PARTNO list becomes an empty branch UNION ALL the full
                // table, which yields the same part numbers.
                if (loLdcommon.gnCloudcomputing == 1)
                {
                    lcList += "LMVX_partnopart WHERE 1=0 UNION ALL SELECT PARTNO FROM ";
                }
                lcList = lcList + "LMVX_partnopart WHERE 1=1) AND PARTNO IN (SELECT PARTNO FROM " + lcSchema + "LMVX_partnoyear WHERE FINYEAR = '" + loLdcommon.gcFinancialyear + "'";
                lcList += ")) ORDER BY RANGE1";

                var loAdapter = new OracleDataAdapter(lcList, loLdcommon.gcConn);
                // Parameters are added under the same flags that placed their placeholders in the
                // filter, so each bound name has its placeholder.
                loAdapter.SelectCommand.BindByName = true;
                if (tnEntiremenu == 0)
                    loAdapter.SelectCommand.Parameters.Add("menuoption", OracleDbType.Varchar2).Value = lcMenuoptionvalue;
                if (tnEntireoperator == 0)
                    loAdapter.SelectCommand.Parameters.Add("operatorname", OracleDbType.Varchar2).Value = lcOperatorvalue;
                loLdcommon.moDataadapter = loAdapter;
                loLdcommon.moDataadapter.Fill(dt);

                // Waits until every worker is stopped or unstarted, checking again every five
                // seconds.
                while (!((thAuditreport == null) || ((thAuditreport != null) && (thAuditreport.ThreadState == ThreadState.Stopped || thAuditreport.ThreadState == ThreadState.Unstarted))) || !((thmenu == null) || ((thmenu != null) && (thmenu.ThreadState == ThreadState.Stopped || thmenu.ThreadState == ThreadState.Unstarted))) || !((thoperator == null) || ((thoperator != null) && (thoperator.ThreadState == ThreadState.Stopped || thoperator.ThreadState == ThreadState.Unstarted))) || !((thopen_summ == null) || ((thopen_summ != null) && (thopen_summ.ThreadState == ThreadState.Stopped || thopen_summ.ThreadState == ThreadState.Unstarted))) || !((thclose_summ == null) || ((thclose_summ != null) && (thclose_summ.ThreadState == ThreadState.Stopped || thclose_summ.ThreadState == ThreadState.Unstarted))) || !((thTrn_Det == null) || ((thTrn_Det != null) && (thTrn_Det.ThreadState == ThreadState.Stopped || thTrn_Det.ThreadState == ThreadState.Unstarted))))
                {
                    // gcErrormessage is shared by all workers and this thread. A non-empty message
                    // that does not start with 01 ends the wait early, after aborting any worker
                    // still running.
                    if ((!(string.IsNullOrEmpty(loLdcommon.gcErrormessage)) && loLdcommon.gcErrormessage.Substring(0, 2) != "01"))
                    {
                        if (thAuditreport.ThreadState == ThreadState.Running)
                            thAuditreport.Abort();
                        if (thmenu.ThreadState == ThreadState.Running)
                            thmenu.Abort();
                        if (thoperator.ThreadState == ThreadState.Running)
                            thoperator.Abort();
                        if (thopen_summ.ThreadState == ThreadState.Running)
                            thopen_summ.Abort();
                        if (thclose_summ.ThreadState == ThreadState.Running)
                            thclose_summ.Abort();
                        if (thTrn_Det.ThreadState == ThreadState.Running)
                            thTrn_Det.Abort();
                        break;
                    }
                    Thread.Sleep(5000);
                }
                thAuditreport = null;
                thmenu = null;
                thoperator = null;
                thopen_summ = null;
                thclose_summ = null;
                thTrn_Det = null;
                // Every table is named and added before the error check, so a failed run still
                // builds the set and then discards it.
                dtAuditreport.TableName = "auditlog";
                dsFilterresult.Tables.Add(dtAuditreport);
                dtmenu.TableName = "menu";
                dsFilterresult.Tables.Add(dtmenu);
                dtoperator.TableName = "operator";
                dsFilterresult.Tables.Add(dtoperator);
                dtopen_summ.TableName = "open_summ";
                dsFilterresult.Tables.Add(dtopen_summ);
                dtclose_summ.TableName = "close_summ";
                dsFilterresult.Tables.Add(dtclose_summ);
                dtTrn_Det.TableName = "Trn_det";
                dsFilterresult.Tables.Add(dtTrn_Det);

                dt.TableName = "Date_ran";
                dsFilterresult.Tables.Add(dt);

                if (mcDailhiterror != null)
                {
                    // a worker failed: its message stands and the incomplete set is not returned
                    loLdcommon.gcErrormessage = mcDailhiterror;
                    if (loLdcommon.gcConn.State == ConnectionState.Open)
                        loLdcommon.gcConn.Close();
                    return null;
                }
                // On success gcErrormessage carries the auditlog row count, for example Records :
                // 120.
                loLdcommon.gcErrormessage = "Records : " + dtAuditreport.Rows.Count.ToString();

                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                lcList = null;
                return dsFilterresult;

            }
            catch (Exception ex)
            {
                string sErr = string.Empty;
                // When the trace carries source-file info, the text from six characters past its
                // first colon is kept as the description.
                if (Regex.IsMatch(ex.StackTrace, "[.]cs"))
                {
                    if (Regex.Match(ex.StackTrace, "[.]cs").Index > 0)
                        sErr = ex.StackTrace.Substring(ex.StackTrace.IndexOf(":", 0) + 6);
                }
                loLdcommon.gcErrormessage = "[Error]:" + ex.Message + Environment.NewLine + "[Method]:" + MethodBase.GetCurrentMethod().Name + "[Description]:" + sErr;
                // The log entry gets code 01 and the query text built so far. That text is empty
                // when the failure came before the partition query was put together.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "01", lcList);


                if (loLdcommon.gcConn.State == ConnectionState.Open)
                    loLdcommon.gcConn.Close();

                return null;
            }
            finally
            {
                // This runs after every return, early ones included. The adapter and the caller's
                // connection are disposed and nulled on success and failure alike, so that
                // connection cannot be reused after any call.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn?.Dispose();
                loLdcommon.gcConn = null;
            }
        }

        /// <summary>
        /// Passes the shared fields to the query method, then copies gcErrormessage into
        /// mcDailhiterror when it starts with Error. Because gcErrormessage is shared, the message
        /// checked may have been written by another thread.
        /// </summary>
        private void fnAuditreport()
        {
            getDailhit_1(moLdcommon, mdDailstarthitdate, mdDailendhitdate, mcFiredfrom, mnEntiremenu, mcMenuoption, mnEntireoperator, mcOperatorname, mnAccessedfrom, ref dtAuditreport);
            if (moLdcommon.gcErrormessage.StartsWith("Error")) mcDailhiterror = moLdcommon.gcErrormessage;
        }

        private void fnmenu()
        {
            getDailhit_2(moLdcommon, mdDailstarthitdate, mdDailendhitdate, mcFiredfrom, mnEntiremenu, mcMenuoption, mnEntireoperator, mcOperatorname, mnAccessedfrom, ref dtmenu);
            if (moLdcommon.gcErrormessage.StartsWith("Error")) mcDailhiterror = moLdcommon.gcErrormessage;
        }

        private void fnoperator()
        {
            getDailhit_3(moLdcommon, mdDailstarthitdate, mdDailendhitdate, mcFiredfrom, mnEntiremenu, mcMenuoption, mnEntireoperator, mcOperatorname, mnAccessedfrom, ref dtoperator);
            if (moLdcommon.gcErrormessage.StartsWith("Error")) mcDailhiterror = moLdcommon.gcErrormessage;
        }

        private void fnopen_summ()
        {
            // Per-option totals of old quantities and amounts, grouped by upper-cased option name
            // and sorted by it.
            fnDailhitfill("SELECT upper(AL.P_MENUOPTION) COLUMN3,COUNT(1) COUNTNO,SUM(AL.P_OLDQTY) P_OLDQTY,SUM(AL.P_OLDAMT) P_OLDAMT ", "GROUP BY upper(AL.P_MENUOPTION) ORDER BY 1", dtopen_summ);
        }

        private void fnclose_summ()
        {
            // Per-option totals of new quantities and amounts, grouped and sorted the same way as
            // the opening summary.
            fnDailhitfill("SELECT upper(AL.P_MENUOPTION) COLUMN3,COUNT(1) COUNTNO,SUM(AL.P_NEWQTY) P_NEWQTY,SUM(AL.P_NEWAMT) P_NEWAMT ", "GROUP BY upper(AL.P_MENUOPTION) ORDER BY 1", dtclose_summ);
        }

        private void fnTrn_Det()
        {
            // Detail rows sorted by transaction number, then counter.
            fnDailhitfill("SELECT AL.P_TRNNO,AL.P_COUNTER,AL.P_TRNDATE,upper(AL.P_INTYPE) COLUMN1,AL.P_KEYVALUE,AL.P_OLDAMT,AL.P_NEWAMT,AL.P_DETIAL,AL.P_OPER oper ", "ORDER BY AL.P_TRNNO,AL.P_COUNTER", dtTrn_Det);
        }

        // One worker's AUDIT_LOG query under getDailhit's filter, on its own connection as in getDailhit_1.
        private void fnDailhitfill(string lcSelect, string lcOrder, DataTable dtResult)
        {
            // mcWherecond begins with AND, so it follows WHERE 1=1 directly. lcOrder supplies any
            // GROUP BY and ORDER BY.
            string lcList = lcSelect + "FROM AUDIT_LOG AL WHERE 1=1 " + mcWherecond + " " + lcOrder;
            try
            {
                // The adapter gets a new connection string with the stored password appended, so
                // this worker does not use getDailhit's open connection. Fill opens and closes
                // that connection itself, and using disposes the adapter.
                using var loAdapter = new OracleDataAdapter(lcList, moLdcommon.gcConn.ConnectionString + "Password=" + moLdcommon.gcPassword + "");
                loAdapter.SelectCommand.BindByName = true;
                // Parameters follow the same flags as in getDailhit so they match the placeholders
                // in mcWherecond.
                if (mnEntiremenu == 0)
                    loAdapter.SelectCommand.Parameters.Add("menuoption", OracleDbType.Varchar2).Value = mcMenuoptionvalue;
                if (mnEntireoperator == 0)
                    loAdapter.SelectCommand.Parameters.Add("operatorname", OracleDbType.Varchar2).Value = mcOperatorvalue;
                loAdapter.Fill(dtResult);
            }
            catch (Exception ex)
            {
                // The failure goes into mcDailhiterror, which makes getDailhit return null, and
                // into the shared gcErrormessage. That message starts with [Error], not 01, so the
                // polling loop aborts the other workers if it sees the message.
                mcDailhiterror = moLdcommon.gcErrormessage = "[Error]:" + ex.Message + Environment.NewLine + "[Method]:" + MethodBase.GetCurrentMethod().Name;
                moLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, moLdcommon.gcErrormessage, moLdcommon.gcFirmnumber, "01", lcList);
            }
        }
    }
}
