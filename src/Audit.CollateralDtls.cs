/*
 * Lists the accounts that carry a given collateral type and whose first-activity date falls within
 * an audit window, and returns them as a DataSet holding one table named "AuditCollateral". The
 * method first checks that the shared connection on the ldclasslibrary object is open and that the
 * process bitness matches the OS. It then builds optional branch and transaction filters from that
 * object's state, binding their values as named Oracle parameters, and runs the query. It reports
 * the row count or an error text through gcErrormessage. The finally block disposes both the
 * connection and the adapter and sets them to null, so a new connection must be supplied before
 * the next call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Data.Odbc;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Reflection;
using System.Runtime.InteropServices;
using Oracle.ManagedDataAccess.Client;
using Ldcommon;
using System.Data.Common;

namespace Auditreports
{
	public partial class Audit : BLL.BllDisposable 
	{
       /// <summary>
       /// Returns null on any failure. tnAcctorOperator 1 matches on the account number and any
       /// other value on the operator number. The match applies only when tnIgnoreacctopname is 0.
       /// tnCollType is placed into the SQL as an integer literal.
       /// </summary>
       public DataSet getAuditCollateralDtls(Ldcommon.ldclasslibrary loLdcommon, DateTime tdAuditstartdate, DateTime tdAuditenddate, int tnAcctorOperator, string tcAccountcode, int tnIgnoreacctopname, int tnCollType)
		{
			string itsCommand = String.Empty;
			DataSet ldsAudit = new DataSet();
			try
			{
				//Check that the connection is open
				if (loLdcommon.gcConn.State != ConnectionState.Open)
				{
					// The finally block still runs after this return, so the connection is
					// disposed and cleared even on this early exit.
					loLdcommon.gcErrormessage = System.Environment.NewLine + System.Environment.NewLine + "Database Connection Not Open" + System.Environment.NewLine + System.Environment.NewLine;												
					return null;
				}
				//Checking for 64-bit OS and 64-Bit Process
				if (Environment.Is64BitOperatingSystem)
				{
					if(!Environment.Is64BitProcess)
					{
						// A 32-bit process on a 64-bit OS is refused before any SQL is built.
						loLdcommon.gcErrormessage = "In 64-bit OS you must use 64-Bit Liquidation Process to generate a report!" + System.Environment.NewLine + "Please contact Pasadena - Tech Support!";
						if (loLdcommon.gcConn.State == ConnectionState.Open)
						{
							loLdcommon.gcConn.Close();
						}
						return null;
					}
				}
				// Both filters start empty, so no branch restriction is added when gcBranchid is
				// null, does not begin with "*", or equals "*****". An empty gcBranchid makes
				// Substring throw, which the catch block turns into a null result.
				string xBranchfilter = "";
				string xTransfilter = "";
				// Values collected here are bound to the command after firmnumber and sc_scrname.
				List<OracleParameter> loFilterparams = new List<OracleParameter>();
				if (loLdcommon.gcBranchid != null)
				{
                    if (loLdcommon.gcBranchid.Substring(0, 1) == "*")
                    {
                        if (loLdcommon.gcBranchid != "*****")
                        {
                            //If Subho=1 then
                            if (loLdcommon.gnSubho == 1)
                            {
                                //Select all subho's filtered branches
                                int i = 1;
                                // Builds an IN list of :subbranchhoN placeholders and stops at the
                                // first blank element after the current one. Example: {"A","B",""}
                                // gives " and ta.branchid in (:subbranchho0, :subbranchho1)".
                                xBranchfilter = " and ta.branchid in (";
                                for (i = 0; i <= loLdcommon.gaSubbranchho.Length - 1; i++)
                                {
                                    xBranchfilter = xBranchfilter + ":subbranchho" + i.ToString();
                                    loFilterparams.Add(new OracleParameter("subbranchho" + i.ToString(), loLdcommon.gaSubbranchho[i]));
                                    if (i + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
                                        {
                                            xBranchfilter += ", ";
                                        }
                                        else
                                        {
                                            xBranchfilter += ")";
                                            break;
                                        }
                                    }
                                }
                                // Closes the list when the loop reached the array end without
                                // meeting a blank element.
                                if (!xBranchfilter.EndsWith(")")) xBranchfilter += ")";
                                //If Faclity, Subfacility, Dealer, Teamleader, Introducer, Relationship Filters are On
                                if ((loLdcommon.gnFamilyfilter == 1) || (loLdcommon.gnSubFamilyfilter == 1) || (loLdcommon.gnDealerfilter == 1) || (loLdcommon.gnTeamleaderfilter == 1) || (loLdcommon.gnIntroducerfilter == 1) || (loLdcommon.gnRelationshipfilter == 1))
                                {
                                    // The first enabled flag in the order family, subfamily,
                                    // dealer, teamleader, introducer, then relationship as the
                                    // fallback picks one subquery kind for every element. Each
                                    // code becomes "(select ... = :subbranchcodeN)" inside a
                                    // second IN list on ta.branchid, which is ANDed with the
                                    // branch list.
                                    i = 0;
                                    xTransfilter += " and ta.branchid in (";
                                    for (i = 0; i <= loLdcommon.gaSubbranchcode.Length - 1; i++)
                                    {
                                        string xCodeparam = "subbranchcode" + i.ToString();
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            xTransfilter = xTransfilter + "(select facilityid from facility where facility.firmnumber = :" + xCodeparam;
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            xTransfilter = xTransfilter + "(select subfacilityid from codetable where codetable.firmnumber = :" + xCodeparam;
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            xTransfilter = xTransfilter + "(select dealerid from agent where agent.firmnumber = :" + xCodeparam;
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            xTransfilter = xTransfilter + "(select teamleaderid from agent where agent.firmnumber = :" + xCodeparam;
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            xTransfilter = xTransfilter + "(select introducerid from agent where agent.firmnumber = :" + xCodeparam;
                                        }
                                        else
                                        {
                                            xTransfilter = xTransfilter + "(select relationship from relationship where relationship.firmnumber = :" + xCodeparam;
                                        }
                                        loFilterparams.Add(new OracleParameter(xCodeparam, loLdcommon.gaSubbranchcode[i]));
                                        if (i + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                            {
                                                xTransfilter += "), ";//If Next Element is not the last Element of the Array
                                            }
                                            else
                                            {
                                                xTransfilter += "))";//If Next Element is the last Element of the Array
                                                break;
                                            }
                                        }
                                    }
                                    // Closes both the last subquery and the IN list. Example:
                                    // {"X",""} gives " and ta.branchid in ((select facilityid from
                                    // facility where facility.firmnumber = :subbranchcode0))" when
                                    // the family filter is on.
                                    if (!xTransfilter.EndsWith(")")) xTransfilter += "))";
                                }
                            }
                            else
                            {
                                // Outside sub-HO mode, one branch is bound from gcBranchcode.
                                xBranchfilter = " and ta.branchid = :branchcode";
                                loFilterparams.Add(new OracleParameter("branchcode", loLdcommon.gcBranchcode));
                            }
                        }
                    }
				}
				DataTable ldt_AuditDtls = new DataTable();
				string acctoperatorfilter = string.Empty;
				if (tnIgnoreacctopname == 0)
				{
					if (tnAcctorOperator == 1)
					{
						acctoperatorfilter = "and ta.accountnumber like :accountcode";
					}
					else
					{
						acctoperatorfilter = "and ta.operatornumber like :accountcode";
					}
				}
				// Builds the domain column as "-" followed by the domain and ".", then the
				// subdomain and ".". Each part is dropped when it is blank, because Oracle treats
				// '' as null and decode matches a null against it. Example: domain "EU" and
				// subdomain "UK" give "-EU.UK.".
				itsCommand = "select distinct decode(nvl(trim((select tp.domainname from LDDOMAIN tp where tp.firmacctno = ta.firmacctno)),''), '', '', '-' || ";
                itsCommand += "           (select tp.domainname from LDDOMAIN tp where tp.firmacctno = ta.firmacctno) || '.') ";
                itsCommand += "   ||decode(nvl(trim((select tp.subdomainname from LDDOMAIN tp where tp.firmacctno = ta.firmacctno)),''),";
                itsCommand += "         '', '',(select tp.subdomainname from LDDOMAIN tp where tp.firmacctno = ta.firmacctno) || '.') domain,ta.accountnumber as accountnumber, ta.folder as pool, ";
				itsCommand += "       (case when ta.operatornumber = '' then null else ta.operatornumber end)as operatornumber, (case when ta.localaccountnum = '' then null else ta.localaccountnum end)as localaccountnum, ";
				itsCommand += "       to_char(firstadate, 'dd-Mon-yyyy') first_note_date, ta.state,(select tadom.domainname from LDDomain tadom where tadom.firmacctno=ta.firmacctno) domainname,";
				itsCommand += "       (select tadom.subdomainname from LDDomain tadom where tadom.firmacctno=ta.firmacctno) subdomainname,(case when tad.val_to_date is null then 'Active' else 'Pledged' end) pledgestatus, ";
				// Accounts with no last activity date report their first activity date instead.
				itsCommand += "       (case when ta.last_act_date is null then ta.firstadate else ta.last_act_date end) last_act_date, ";
				// The decision is 1 when the pays with paycode 1 or 4, minus those with paycode 2
				// or 0, reach at least 1. Both sums count only receiver types '1'/'0' and exclude
				// paystatus '99'. Example: 500 minus 300 gives 200, so 1. Otherwise the decision
				// is 2, including when no pt_pays rows exist, because the sums are then null.
				itsCommand += "       (select (case when sum(case when tp.payreceiverType in ('1','0') and tp.paycode in (1, 4) and tp.paystatus != '99' then tp.posamt else 0 end) - sum(case when tp.payreceiverType in ('1','0') and tp.paycode in (2, 0) and tp.paystatus != '99' then tp.posamt else 0 end) >= 1 then 1 else 2 end) from pt_pays tp where tp.firmnumber = ta.firmnumber and tp.accountnumber = ta.accountnumber) decision, ";
				// Takes the latest logged original values of the document sent and follow-up date
				// fields, parsed as dd-Mon-yyyy.
				itsCommand += "(select max(to_date(sa_orig_value, 'dd-Mon-yyyy')) from sa_log where sa_table_orig_val like 'LD_ACCT_DOC%' and sa_field_orig_val = 'DOC_SENT_DATE' and sa_record_focus = ta.accountnumber) as initial_doc_date, ";
				itsCommand += "(select max(to_date(sa_orig_value, 'dd-Mon-yyyy')) from sa_log where sa_table_orig_val like 'LD_ACCT_DOC%' and sa_field_orig_val = 'FOLLOWUP_DATE' and sa_record_focus = ta.accountnumber) as subsequent_doc_date, ";
				// Holds 'Import' for converted accounts, matched case-insensitively on fullname.
				// Otherwise it holds the earliest first-addition log date on the screen bound as
				// :sc_scrname, formatted as text.
				itsCommand += "       (case when lower(ta.fullname) like 'system 3 conversion%' then 'Import' else (select to_char(min(tsa.sa_adate), 'dd-Mon-yyyy') from sa_log tsa where tsa.sa_scrname = :sc_scrname and tsa.sa_first_addition = 'Y' and tsa.sa_record_focus = ta.accountnumber) end) as data_entry_user ";
				// DISTINCT collapses only fully identical rows. Several ldacctdoc rows that differ
				// in val_to_date still produce separate Active and Pledged rows.
				itsCommand += "	from ldacct ta left outer join ldacctco tc on ta.firmacctno = tc.firmacctno ";
				itsCommand += "	     left outer join ldacctdoc tad on ta.firmacctno = tad.firmacctno ";
				itsCommand = itsCommand + " where ta.firmnumber = :firmnumber";
				itsCommand = itsCommand + " " + acctoperatorfilter + xBranchfilter + xTransfilter;
				// Requiring a matching ldacctco row makes that outer join behave as an inner join.
				itsCommand += " and tc.firmacctno is not null";
				itsCommand = itsCommand + " and tc.collateraltype = " + tnCollType.ToString();
				// The invariant culture keeps the month abbreviation English so that to_date can
				// parse it. Both bounds are inclusive at midnight of their days.
				itsCommand = itsCommand + " and ta.firstadate >= to_date('" + tdAuditstartdate.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "', 'dd-Mon-yyyy')";
				itsCommand = itsCommand + " and ta.firstadate <= to_date('" + tdAuditenddate.ToString("dd-MMM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "', 'dd-Mon-yyyy')";
				itsCommand += " order by ta.accountnumber";
				using OracleCommand loCommand = new OracleCommand(itsCommand, loLdcommon.gcConn);
				// The placeholders appear in the SQL in a different order from the one in which
				// parameters are added, so binding must be by name rather than by position.
				loCommand.BindByName = true;
				loCommand.Parameters.Add("firmnumber", loLdcommon.gcFirmnumber);
				loCommand.Parameters.Add("sc_scrname", "LD_ACCT");
				foreach (OracleParameter loFilterparam in loFilterparams)
				{
					loCommand.Parameters.Add(loFilterparam);
				}
				if (tnIgnoreacctopname == 0)
				{
					loCommand.Parameters.Add("accountcode", tcAccountcode + "%");
				}
				// The adapter is stored on the shared object so that the finally block can dispose
				// it.
				loLdcommon.moDataadapter = new OracleDataAdapter(loCommand);
				loLdcommon.moDataadapter.Fill(ldt_AuditDtls);
				ldt_AuditDtls.TableName = "AuditCollateral";
				ldsAudit.Tables.Add(ldt_AuditDtls);
				// On success gcErrormessage carries the row count rather than an error.
				loLdcommon.gcErrormessage = "Records Found : " + ldt_AuditDtls.Rows.Count.ToString();
				if (loLdcommon.gcConn.State == ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}
				itsCommand = null;
				return ldsAudit;
			}
			catch (Exception ex)
			{
				string xStacktext = string.Empty;
				// Keeps the stack text starting six characters after the first " at" match,
				// provided that match is not at position 0.
				if (Regex.IsMatch(ex.StackTrace, "at"))
				{
					if (Regex.Match(ex.StackTrace, "at").Index > 0)
					{
						xStacktext = ex.StackTrace.Substring(ex.StackTrace.IndexOf(" at", 0) + 6);
					}
				}
				loLdcommon.gcErrormessage = System.Environment.NewLine + System.Environment.NewLine + "Error: " + ex.Message + System.Environment.NewLine + System.Environment.NewLine + "Source of Error : " + MethodInfo.GetCurrentMethod().Name + System.Environment.NewLine + xStacktext;
				// The log receives itsCommand, which holds whatever SQL had been built when the
				// exception occurred.
				loLdcommon.WriteToErrorLog(MethodInfo.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "Audit reports", itsCommand);
				if (loLdcommon.gcConn.State == ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}
				return null;
			}
			finally
			{
				// This runs after every return path, so gcConn and moDataadapter are always null
				// once the method ends.
				if(loLdcommon.moDataadapter != null)
				{
					loLdcommon.moDataadapter.Dispose();
					loLdcommon.moDataadapter = null;
				}
				if (loLdcommon.gcConn != null)
				{
					loLdcommon.gcConn.Dispose();
					loLdcommon.gcConn = null;
				}
			}
		}	
	}
}
