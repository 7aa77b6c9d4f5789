/*
 * Builds and runs an Oracle audit-log report for one firm over a whole-day date range, optionally
 * narrowed by operator and by head-office sub-branch, and returns it as a DataTable, or null on
 * failure. AuditBranch checks the shared connection and the process bitness, turns the operator
 * list into bind parameters through SplitQuotedList, builds the branch IN clause from the
 * ldclasslibrary arrays, then fills the table through the adapter it stores on loLdcommon. Status
 * and errors are reported through gcErrormessage. Every exit runs the finally block, which
 * disposes and nulls both the adapter and gcConn, so the caller must supply a new open connection
 * before the next call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Ldcommon;
using Microsoft.VisualBasic;
using Oracle.ManagedDataAccess.Client;
using System.Data.Common;
	
namespace Auditreports
{
	public partial class Audit  : BLL.BllDisposable
	{		
		/// <summary>
		/// Set at the start of each AuditBranch call: true when tcOperator is blank or contains the
		/// operator role text after its first character. Together with glRestrictAuditlogofLDBO it
		/// chooses the second UNION arm and the final sort.
		/// </summary>
		private bool llDboemp;
		
		public DataTable AuditBranch(DateTime tdStartdate, DateTime tdEnddate, int tnSelectioncriteria, string tcOperator, ldclasslibrary loLdcommon)
		{				
			string lcsql = string.Empty;
			
			try
			{
			
				DataTable loDatatable = new DataTable();		
				// A closed connection returns null, but the finally block still disposes gcConn
				// and sets it to null.
				if (loLdcommon.gcConn.State != ConnectionState.Open)
				{
					loLdcommon.gcErrormessage = "CONNECTION NOT OPEN";				
					return null;
				}
			
				if (Environment.Is64BitOperatingSystem)
				{
					// A 32-bit process on a 64-bit OS stops here with a message, closing the
					// connection first.
					if(Environment.Is64BitProcess == false)
					{
						//We are a 32 bit process on a 64-bit OS
						loLdcommon.gcErrormessage = "PLEASE SET LonDoc.exe TO PLATFROM x64 Properties"; 		
						if (loLdcommon.gcConn.State == ConnectionState.Open) 
						{
							loLdcommon.gcConn.Close();
						}	
						
						return null;
					}
				}
					
				if(string.IsNullOrWhiteSpace(tcOperator))
					llDboemp = true;	
				else if(tcOperator.IndexOf("ldb_operator") > 0)
					llDboemp = true;	
				else 
					llDboemp = false;
			
			
				
						
				string lcOperator = string.Empty;
				string[] laOperators = new string[0];
				// Criteria 1 always filters by operator: by the listed names or, when none are
				// given, by the literal XX999 operator. Any other criteria uses the names only
				// when it is 2. A blank list still falls back to XX999, while a non-blank list
				// with criteria 3 adds no operator filter.
				if (tnSelectioncriteria==1)
				{	
					if (!string.IsNullOrWhiteSpace(tcOperator))
					{	
						// The prefix is stripped and a closing quote appended, so a list such as
						// 'A','B becomes 'A','B' and splits into A and B. Each name gets a
						// placeholder :op0, :op1 and so on, bound later, so the values never enter
						// the SQL text.
						laOperators = SplitQuotedList(tcOperator.Replace("ops$corp.example\\","") + "'");
						lcOperator = lcOperator + "AND al.OPERATOR IN (SELECT es.USER_ID FROM ldb_effected_Staff es WHERE es.Effected_staff IN(" + string.Join(", ", laOperators.Select((s, n) => ":op" + n.ToString())) + " )) ";
					}
					else
						lcOperator = "AND al.OPERATOR = 'XX999' ";
				}
				else
				{
					if (!string.IsNullOrWhiteSpace(tcOperator))
					{
						if (tnSelectioncriteria==2)
						{
							laOperators = SplitQuotedList(tcOperator.Replace("ops$corp.example\\","") + "'");
							lcOperator = lcOperator + "AND al.OPERATOR IN (SELECT es.USER_ID FROM ldb_effected_Staff es WHERE es.Effected_staff IN(" + string.Join(", ", laOperators.Select((s, n) => ":op" + n.ToString())) + " )) ";
						}
					}
					else
						lcOperator = "AND al.OPERATOR = 'XX999' ";
				}
				
		
				
				
				string lcsubbranch_ho = "";
				string lcsubbranch = "";
				if (loLdcommon.gcBranchid != null) 
				{
					// Only branch ids starting with H, except one specific name, get a branch
					// filter; other users see every branch of the firm.
					if (loLdcommon.gcBranchid.Substring(0, 1) == "H")
					{
						if (loLdcommon.gcBranchid != "HOLMES CHAPEL")
					    {
							if (loLdcommon.gnSubho == 1)
							{
								int i = 1;
								lcsubbranch_ho = "AND al.BRANCH IN ( ";
								i = 0;
								// Quotes each sub-branch and joins them with commas, closing the
								// list at the first blank entry that follows. Example: B1, B2,
								// blank gives AND al.BRANCH IN ( 'B1' , 'B2' ).
								for(i = 0;i <= (loLdcommon.gaSubbranchho.Length - 1);i++)
								{
									lcsubbranch_ho = lcsubbranch_ho + "'" + loLdcommon.gaSubbranchho[i] + "'" ;
									if((i + 1) <= (loLdcommon.gaSubbranchho.Length - 1))
										{
										
										if(loLdcommon.gaSubbranchho[i+1].Trim() != string.Empty)
												{
												lcsubbranch_ho = lcsubbranch_ho + " , " ;
											}
										else
										{
											lcsubbranch_ho = lcsubbranch_ho + " )";
											break;
										}
									}
							
								} 
								// When no blank entry ends the list, the loop finishes without the
								// closing bracket, so it is added here.
								if (!lcsubbranch_ho.EndsWith(")")) lcsubbranch_ho = lcsubbranch_ho + " )";
								// Builds a second list from gaSubbranchcode under the XXX alias,
								// with the same join and stop rules; every filter flag appends the
								// same quoted code.
								if(loLdcommon.gnFamilyfilter == 1  || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
								{
									i = 0;
									lcsubbranch = lcsubbranch + " AND XXX.BRANCH IN ( ";
								
									for(i = 0;i <= (loLdcommon.gaSubbranchcode.Length - 1);i++)		
									{
										if(loLdcommon.gnFamilyfilter == 1)
										{
											lcsubbranch = lcsubbranch + "'" + loLdcommon.gaSubbranchcode[i] +  "'" ;
										}
										else if(loLdcommon.gnSubFamilyfilter == 1)
										{
											lcsubbranch = lcsubbranch + "'" + loLdcommon.gaSubbranchcode[i] +  "'" ;
										}
										else if(loLdcommon.gnDealerfilter == 1)
										{
											lcsubbranch = lcsubbranch + "'" + loLdcommon.gaSubbranchcode[i] +  "'" ;
										}
										else if(loLdcommon.gnCurDealerfilter == 1)
										{
											lcsubbranch = lcsubbranch + "'" + loLdcommon.gaSubbranchcode[i] +  "'" ;
										}
										else if(loLdcommon.gnTeamleaderfilter == 1)
										{
											lcsubbranch = lcsubbranch + "'" + loLdcommon.gaSubbranchcode[i] +  "'" ;
										}
										else if (loLdcommon.gnIntroducerfilter == 1)
										{
											lcsubbranch = lcsubbranch + "'" + loLdcommon.gaSubbranchcode[i] +  "'" ;
										}
										else
										{
											lcsubbranch = lcsubbranch + "'" + loLdcommon.gaSubbranchcode[i] +  "'" ;
										}
										if((i + 1) <= (loLdcommon.gaSubbranchcode.Length - 1))
										{
											if(loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty)
											{
												lcsubbranch = lcsubbranch + " , " ;
											}
											else
											{
												lcsubbranch = lcsubbranch + " )";
												break;
											}
										}
									}
								}
							
							}
							else
							{
								// Without sub-head-office mode the filter is the user's own branch
								// code.
								lcsubbranch_ho = "AND al.BRANCH = '" + loLdcommon.gcBranchcode + "'";
							}
						}
					}
				}
				
				
					
				
				
			lcsql = "SELECT al.DATE_TIME as DATE_TIME, "; 
			lcsql = lcsql + "al.OPERATOR as USER_ID, ";
			lcsql = lcsql + "al.OPERATOR as USER_NAME, ";
			lcsql = lcsql + "al.OPERATION as OPERATION, ";
			lcsql = lcsql + "al.COMPANY as COMPANY, ";
			lcsql = lcsql + "al.BRANCH as OPERATOR_OH, ";
			lcsql = lcsql + "al.REG_NO as REG_NO,  ";
			lcsql = lcsql + "al.CUS_NAME as CUS_NAME,  ";
			lcsql = lcsql + "al.LEADID as LEADID, ";
			lcsql = lcsql + "al.CUS_ADDRESS as CUS_ADDRESS,  ";
			lcsql = lcsql + "al.CUS_STATUS as CUS_STATUS,  ";
			lcsql = lcsql + "al.PRODUCT_CODE as PRODUCT_CODE,  ";
			lcsql = lcsql + "al.TYPE as TYPE,  ";
			lcsql = lcsql + "al.CONS_REF as CONS_REF, ";
			lcsql = lcsql + "al.FIRM_NUMBER as FIRM_NUMBER  ";
			lcsql = lcsql + "FROM LDB_AUDIT_LOG al ";
			lcsql = lcsql + "WHERE al.FIRM_NUMBER = :firmnumber " ;
			 lcsql = lcsql + lcOperator ;
			// The range covers whole days, from midnight of the start date to 23:59:59 of the end
			// date, passed as formatted literals rather than parameters.
			lcsql = lcsql + "AND al.DATE_TIME >= TO_DATE('" + tdStartdate.ToString("yyyy/MM/dd") + " 00:00:00" + "','YYYY/MM/DD HH24:MI:SS') " ;
			lcsql = lcsql + "AND al.DATE_TIME <= TO_DATE('" + tdEnddate.ToString("yyyy/MM/dd") + " 23:59:59" + "'," + "'YYYY/MM/DD HH24:MI:SS') " + lcsubbranch_ho;
			 
			
			// With the restriction on for such operators, rows from ldb_report are unioned in,
			// with the branch filter re-pointed at its change-branch column. UNION pairs columns
			// by position and removes duplicate rows.
			if((loLdcommon.glRestrictAuditlogofLDBO == true) && (llDboemp == true))
			{
				lcsql = lcsql + "UNION ";
				lcsql = lcsql + "SELECT re.reg_audit_change_date as DATE_TIME, re.reg_audit_change_operator as USER_ID, re.opr_name as USER_NAME, ";
					lcsql = lcsql + "re.reg_audit_change_operation as OPERATION, re.firm_name as COMPANY, ";
				lcsql = lcsql + "re.reg_audit_change_branch as OPERATOR_OH, re.reg_number as REG_NO, re.NAME1 as CUS_NAME, re.LEADID as LEADID, re.address as CUS_ADDRESS, ";
				lcsql = lcsql + "re.status as CUS_STATUS, re.PRODUCTISSUE as PRODUCT_CODE, REG_TYPE as TYPE, re.REG_FEE_REF as CONS_REF, re.firm_number as FIRM_NUMBER ";
				lcsql = lcsql + "FROM ldb_report re ";
				lcsql = lcsql + "WHERE re.firm_number = :firmnumber ";
 
				lcsql = lcsql + "and re.reg_audit_change_date >= TO_DATE('" + tdStartdate.ToString("yyyy/MM/dd") + " 00:00:00" + "','YYYY/MM/DD HH24:MI:SS') ";
				lcsql = lcsql + "and re.reg_audit_change_date <= TO_DATE('" + tdEnddate.ToString("yyyy/MM/dd") + " 23:59:59" + "'," + "'YYYY/MM/DD HH24:MI:SS') " + lcsubbranch_ho.Replace("al.BRANCH", "re.reg_audit_change_branch");
			}
			else
			{
				// Otherwise a second select is unioned whose only condition is the literal branch
				// XXX.
				lcsql = lcsql + "UNION ";
				lcsql = lcsql + "SELECT TO_DATE('13/02/1999', 'DD/MM/YYYY') as DATE_TIME, '1' as USER_ID, '1' as USER_NAME, ";
				lcsql = lcsql + "'1' as OPERATION, '1' as COMPANY, ";
				lcsql = lcsql + "'1' as OPERATOR_OH, '1' as FIRM_NUMBER, '1' as CONS_REF, '1' as REG_NO, '1' as CUS_NAME, '1' as LEADID, '1' as CUS_ADDRESS, ";
				lcsql = lcsql + "'1' as CUS_STATUS, '1' as PRODUCT_CODE, '1' as TYPE ";
				 lcsql = lcsql + "from ldb_audit_log al where al.BRANCH = 'XXX' ";
			}
		
				
						
									 
				OracleDataAdapter loAdapter = new OracleDataAdapter(lcsql, loLdcommon.gcConn);
				// Binding by name lets the single firmnumber parameter serve both :firmnumber
				// placeholders in the UNION, and matches each :opN parameter by its name.
				loAdapter.SelectCommand.BindByName = true;
				loAdapter.SelectCommand.Parameters.Add("firmnumber", OracleDbType.Varchar2).Value = loLdcommon.gcFirmnumber;
				for (int n = 0; n < laOperators.Length; n++)
				{
					loAdapter.SelectCommand.Parameters.Add("op" + n.ToString(), OracleDbType.Varchar2).Value = laOperators[n];
				}
				// The adapter is kept on loLdcommon so the finally block can dispose it.
				loLdcommon.moDataadapter  = loAdapter;
				loLdcommon.moDataadapter.Fill(loDatatable);
				
				if (loLdcommon.gcConn.State == ConnectionState.Open)
				{
					loLdcommon.gcConn.Close();
				}
					
				if((loLdcommon.glRestrictAuditlogofLDBO == true) && (llDboemp == true))
				{					
					// Sorting the default view and copying it with ToTable gives a new table
					// ordered by branch; only the unioned result is re-sorted.
					loDatatable.DefaultView.Sort = "OPERATOR_OH ASC";
					loDatatable = loDatatable.DefaultView.ToTable();
				}
					
				loLdcommon.gcErrormessage = "END REPORT DATA " + loDatatable.Rows.Count.ToString();
				lcsql = null;
				
				return loDatatable;
			
				
				
			}
			
			catch (Exception ex)
			{
				string lcErrorLine = string.Empty;
				// Takes the text after the first :line marker in the stack trace, which begins
				// with the line number, for the message; lcErrorLine stays empty when there is no
				// marker.
				if (Regex.IsMatch(ex.StackTrace.ToString(), ":line "))
				{
					if (Regex.Match(ex.StackTrace.ToString(), ":line ").Index > 0)
					{
						lcErrorLine = ex.StackTrace.Substring(ex.StackTrace.IndexOf(":line ", 0) + 6);
					}
				}
				loLdcommon.gcErrormessage = "Error: " + ex.Message + Environment.NewLine + "Method: " + MethodBase.GetCurrentMethod().Name + ": Line:   " + lcErrorLine;
				
				// The SQL built so far is logged with the error.
				loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "", lcsql);
				
				if (loLdcommon.gcConn.State == ConnectionState.Open) 
				{
					loLdcommon.gcConn.Close();
				}				
				
				return null;
				
				
			}
			finally
			{
				// Runs on every exit, including the early returns, so gcConn is disposed and
				// cleared even after a successful report.
				loLdcommon.moDataadapter?.Dispose();
				loLdcommon.moDataadapter = null;
				loLdcommon.gcConn.Dispose();
				loLdcommon.gcConn = null;
			}
						
		}
		
		/// <summary>
		/// Parses a comma-separated list of single-quoted items, where a doubled quote inside an
		/// item stands for one quote. It throws ArgumentException on an unquoted item, a missing
		/// closing quote or a missing comma. Example: 'O''B', 'C' yields O'B and C. Whitespace
		/// around items is skipped, and an empty or blank string yields an empty array.
		/// </summary>
		private static string[] SplitQuotedList(string tcList)
		{
			List<string> laItems = new List<string>();
			int i = 0;
			while (i < tcList.Length)
			{
				while (i < tcList.Length && char.IsWhiteSpace(tcList[i])) i++;
				if (i >= tcList.Length) break;
				if (tcList[i] != '\'') throw new ArgumentException("Invalid operator list");
				i++;
				StringBuilder loItem = new StringBuilder();
				while (true)
				{
					if (i >= tcList.Length) throw new ArgumentException("Invalid operator list");
					if (tcList[i] == '\'')
					{
						// Two quotes in a row are an escaped quote; a single quote ends the item.
						if (i + 1 < tcList.Length && tcList[i + 1] == '\'')
						{
							loItem.Append('\'');
							i += 2;
							continue;
						}
						i++;
						break;
					}
					loItem.Append(tcList[i]);
					i++;
				}
				laItems.Add(loItem.ToString());
				while (i < tcList.Length && char.IsWhiteSpace(tcList[i])) i++;
				// A trailing comma is accepted: the loop then ends without adding another item, so
				// 'A', yields just A.
				if (i < tcList.Length)
				{
					if (tcList[i] != ',') throw new ArgumentException("Invalid operator list");
					i++;
				}
			}
			return laItems.ToArray();
		}
	}
}
