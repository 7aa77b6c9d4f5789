/*
 * Builds and runs an Oracle query that returns journal transactions for an audit report over a
 * trade-date range, as a DataSet holding one table named vwReportJournal. Connection, firm, branch
 * and security settings are read from the shared ldclasslibrary object. Branch and agent
 * conditions are built from its arrays, and the caller's raw SQL fragments for account, exchange,
 * book type and settlement are appended. The finally block disposes the adapter and connection
 * held by that object and sets both to null, so each call needs a fresh open connection. Failures
 * are reported through gcErrormessage and a null return.
 */
namespace Auditreports
{
	using System;

	using System.Data;

	using Ldcommon;
	using Oracle.ManagedDataAccess.Client;

	using Microsoft.VisualBasic;

	using BLL;

	public partial class Audit : BllDisposable
	{
		/// <summary>
		/// Set again on every call; true when the account filter is blank or broad, and it then
		/// decides whether the security intersect is added and whether rows are sorted in memory.
		/// </summary>
		private bool mlBroadAccountfilter;

		/// <summary>
		/// tcAccountFilter is inserted as a bare SQL condition. The exchange, book type and
		/// settlement filters are appended as they stand, so each must be empty or start with its
		/// own "and". tnIgnoreacctopname 0 turns the account filter on.
		/// </summary>
		public DataSet getAuditTransaction( ldclasslibrary loLdcommon, DateTime tdAuditstartdate, DateTime tdAuditenddate, int tnOperator, string tcAccountFilter ,int tnIgnoreacctopname, int tnAcctorOperator, string tcExchangefilter ,string tcBooktypefilter, string tcSettlementfilter, string tcOperation)
		{
			string loSql = string.Empty;
			DataSet loDataset = new DataSet();

			try
			{

				// Returning here still runs the finally block, which disposes the connection.
				if (loLdcommon.gcConn.State != ConnectionState.Open) {
					loLdcommon.gcErrormessage = "Connection error.";
				    return null;
				}

				// The process must match a 64-bit OS, most likely because the Oracle data provider
				// setup requires it; the connection is closed before giving up.
				if (Environment.Is64BitOperatingSystem && !Environment.Is64BitProcess)
                {
                    loLdcommon.gcErrormessage = "Data process cannot run as a 32-bit process on a 64-bit operating system.";
                    if (loLdcommon.gcConn.State == ConnectionState.Open) {
                        loLdcommon.gcConn.Close();
                    }
                    return null;
                }

				string lcBranchcond = string.Empty;
				string lcBranchfilter = string.Empty;

				// Branch conditions apply only when the branch id starts with "A" and is not
				// exactly "ALL"; other ids leave both conditions empty, so no branch restriction
				// is added.
				if (loLdcommon.gcBranchid != null)
				{
					if (loLdcommon.gcBranchid.Substring(0, 1) == "A")
					{
						if (loLdcommon.gcBranchid != "ALL")
						{
							if (loLdcommon.gnSubho == 1)
							{
								//Gets all the branches of LD 
								int lnI = 1;
								// Builds an IN list of head-office sub-branches and stops at the
								// first blank entry. Example: {"B1","B2",""} gives "in ( 'B1'  ,
								// 'B2' , '') )". {"B1","B2"} ends the loop without a bracket, and
								// the closing ") )" is added after the loop.
								lcBranchcond = " and ( t1.brokercode in ( ";
								for (lnI = 0 ; lnI <= loLdcommon.gaSubbranchho.Length - 1; lnI++)
								{
									lcBranchcond = lcBranchcond + "'" + (loLdcommon.gaSubbranchho[lnI] ?? string.Empty).Replace("'", "''") + "' ";
									if (lnI + 1 <= loLdcommon.gaSubbranchho.Length - 1)
									{
										if ((loLdcommon.gaSubbranchho[lnI + 1] ?? string.Empty).Trim() != string.Empty)
										{
											lcBranchcond = lcBranchcond + " , ";
										}
										else
										{
											lcBranchcond = lcBranchcond + ", '') )";
											break; // Exit For
										}
									}
								}
								// Closes the list when the loop ran to the end of the array
								// without meeting a blank entry.
								if (!lcBranchcond.EndsWith(")")) lcBranchcond = lcBranchcond + ") )";

								//Gets agents of selected branches
								if ( loLdcommon.gnFamilyfilter == 1 ||  loLdcommon.gnSubFamilyfilter == 1 ||  loLdcommon.gnDealerfilter == 1 ||  loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1)
								{
									// The first flag that is set picks one column for every entry,
									// and the entries are OR-joined. Example with the family flag
									// and {"F1","F2"}: " and (  broker.family = 'F1'  or
									// broker.family = 'F2' )".
									lnI = 0;
									lcBranchfilter = lcBranchfilter + " and ( ";
									for (lnI = 0 ; lnI <= loLdcommon.gaSubbranchcode.Length - 1; lnI++)
									{
										if ((loLdcommon.gnFamilyfilter == 1))
											//Sales rep filter
										{
											lcBranchfilter = lcBranchfilter + " broker.family = '" + (loLdcommon.gaSubbranchcode[lnI] ?? string.Empty).Replace("'", "''") + "' ";
										}
										else if ((loLdcommon.gnSubFamilyfilter == 1))
											//Sub family filter
										{
											lcBranchfilter = lcBranchfilter + " SUBSTR ( broker.DESKCODE1, 3, 3 ) = '" + (loLdcommon.gaSubbranchcode[lnI] ?? string.Empty).Replace("'", "''") + "' ";
										}
										else if ((loLdcommon.gnDealerfilter == 1))
											//custodian filter
										{
											lcBranchfilter = lcBranchfilter + " broker.deskcode1 = '" + (loLdcommon.gaSubbranchcode[lnI] ?? string.Empty).Replace("'", "''") + "' ";
										}
										else if ((loLdcommon.gnTeamleaderfilter == 1))
											//team filter
										{
											lcBranchfilter = lcBranchfilter + " SUBSTR ( broker.deskcode1, 1, 3 ) = '" + (loLdcommon.gaSubbranchcode[lnI] ?? string.Empty).Replace("'", "''") + "' ";
										}
										else if ((loLdcommon.gnIntroducerfilter == 1))
											//introducer filter
										{
											lcBranchfilter = lcBranchfilter + " SUBSTR ( broker.deskcode2, 1, 3 ) = '" + (loLdcommon.gaSubbranchcode[lnI] ?? string.Empty).Replace("'", "''") + "' ";
										}
										else
										{
											// Reached only when the relationship flag is the one
											// set, because the enclosing test requires at least
											// one of the six flags.
											lcBranchfilter = lcBranchfilter + " SUBSTR ( t1.account1, 1, 10 ) = '" + (loLdcommon.gaSubbranchcode[lnI] ?? string.Empty).Replace("'", "''") + "' ";
											//relationship filter
										}
										if (lnI + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
										{
											if ((loLdcommon.gaSubbranchcode[lnI + 1] ?? string.Empty).Trim() != string.Empty)
											{
												lcBranchfilter = lcBranchfilter + " or ";
											}
											else
											{
												lcBranchfilter = lcBranchfilter + ")";
												break; // Exit For
											}
										}
									}
									if (!lcBranchfilter.EndsWith(")")) lcBranchfilter = lcBranchfilter + ")";
								}
							}
							else
							{
								// Without sub-head-office mode, only the single branch code is
								// matched.
								lcBranchcond = " and ((t1.brokercode in ('" + (loLdcommon.gcBranchcode ?? string.Empty).Replace("'", "''") + "'))) ";
							}
						}
					}
				}


				// The "like" test is case-sensitive and needs the word after position 0, so "LIKE"
				// or a filter starting with "like" counts as narrow.
				if (string.IsNullOrWhiteSpace(tcAccountFilter))
                {
					mlBroadAccountfilter = true;
                }
                else if (tcAccountFilter.IndexOf("like") > 0)
                {
					mlBroadAccountfilter = true;
                }
                else
                {
					mlBroadAccountfilter = false;
                }

				DataTable loAccount = new DataTable();

				string lcAccountFilter = string.Empty;
				// When tnAcctorOperator is 1, the filter is applied twice: directly to the journal
				// row with a nonzero open position, and inside the exists check against report
				// accounts with limit type 'E'.
				if (tnIgnoreacctopname == 0)
				{
					if (tnAcctorOperator == 1) {
						lcAccountFilter = @" and ( open_qty1 != 0 or open_qty2 != 0 or open_amt != 0) and ( " +
						                  tcAccountFilter + @" ) ";
						lcAccountFilter = lcAccountFilter +
						                  @" and exists ( select 1 from ldbo.beaccountreport where account = t1.account1 and limittype = 'E' and ( " +
						                  tcAccountFilter + " ) ) ";
					} else {
						lcAccountFilter = @" and exists ( select 1 from ldbo.beaccountreport where account = t1.account1 and limittype = 'E' and ( " + 
						                  tcAccountFilter + @" ) ) ";
					}
				}

				// For OTC-style exchanges (name containing OTC, or N1/N2), the extension fields
				// come from the XML in censgeneraldatatrn instead of beprodinfotrn. portfoliobal
				// is the negated sum of transit-link quantities for the account's opening
				// statement, counting only rows with transactionno 0.
				string lcSelect = @"select t1.account1 Parties, t1.account2 Party2, broker.brokername Name, trim(case when (broker.brokername = substr(brokerlink.brokername,1,35)) then substr(accountname,1,35) else substr(brokerlink.brokername,1,35)  end) as Accountname , 
						t1.account1 || ' ' || t1.account2 Account, 
						open_qty1 openqty, 
						open_qty2 openqty2,
						open_amt,
				t1.product2 productYoo,
						case when (t1.trantype is null or length(trim(t1.trantype)) = 0)
						 then '' else t1.trantype
						end as trantype,
						nvl( (select statementtype||';'||statementno from ldbo.beaccountopen where account=t1.account1 ),'') Opentran, 
						t1.statementtype, t1.statementno, t1.transactiontype, t1.qobsettdate, t1.qobdatecode, t1.transactionno,
						t1.loaddate, t1.loadtime, t1.loaduser, t1.tradedate, t1.qtytype1, t1.qtytype2, t1.bookcode, 
						t1.borl, t1.qty1, t1.qty2, t1.tradeno, t1.orderno, t1.tradetype, t1.tradeprice, t1.tradecomm1, 
						t1.tradeacindqty, t1.tradesettqty, t1.tradeexecrate, t1.tradeprateavgflag, t1.tradesettflag, t1.orderdate, 
						t1.ordereffdate, t1.orderdurtype, t1.orderduration, t1.lvovr, t1.dividnadjustment, t1.dividnamount, t1.tranbrokerage, t1.exerciseprice,
						t1.setradvisor, t1.reference1, t1.reference2,t1.changemktrate, t1.transactionutype,  t1.mclcalculation previousmcl,  
						nvl(t1.amount1,0) amount1, nvl(t1.amount2,0) amount2,  t1.direction, t1.ordertype, t1.lvorderlinkedto, t1.lvordertuin,t1.orderflag,
						t1.orderstop, t1.orderlimit, t1.lvopenclose,t1.lvallornone,
						t1.ordermkttype, t1.orderstatus, t1.orderrejectreason, t1.orderuser, t1.bountyamount,t1.anothercurrencyrate,t1.sourcecurrencyrate,t1.icallconract,
						t1.orgcntcost, t1.destcurrencyrate, t1.pljdate, t1.plijustno, t1.payplijustno, t1.countrycode, t1.confiparentacc, t1.langidentifier,
						case when t1.exchange like '%OTC%' or t1.exchange in ('N1','N2') then
						(select extractvalue (ext.xmlval, '//VUTRN_XMLDATA/VUTRN_EXTENDFIELD2') from ldbo.censgeneraldatatrn ext where recordtype = 'TRN' and extfilename = 'TRANSACTION.DAT' and ext.recordid = t1.transactionno) 
						else t2.tradeext1fill end as tradeext1fill,
						case when t1.exchange like '%OTC%' or t1.exchange in ('N1','N2') then
						(select extractvalue (ext.xmlval, '//VUTRN_XMLDATA/VUTRN_EXTENDFIELD3') from ldbo.censgeneraldatatrn ext where recordtype = 'TRN' and extfilename = 'TRANSACTION.DAT' and ext.recordid = t1.transactionno) 
						else t2.tradeext2fill end as tradeext2fill,
						case when t1.exchange like '%OTC%' or t1.exchange in ('N1','N2') then
						(select extractvalue (ext.xmlval, '//VUTRN_XMLDATA/VUTRN_EXTENDFIELD4') from ldbo.censgeneraldatatrn ext where recordtype = 'TRN' and extfilename = 'TRANSACTION.DAT' and ext.recordid = t1.transactionno)
						else t2.tradeext3fill end as tradeext3fill,
						case when t1.exchange like '%OTC%' or t1.exchange in ('N1','N2') then
						null else t2.actualtradeno end as actualtradeno,
						case when t1.exchange like '%OTC%' or t1.exchange in ('N1','N2') then
						null else to_char(t2.actualprodcode) end as actualprodcode,
						case when t1.exchange like '%OTC%' or t1.exchange in ('N1','N2') then
						t1.statementtype||t1.statementno else to_char(t2.bourseprodcode) end as bourseprodcode,
						t2.scid,
						case when t1.exchange like '%OTC%' or t1.exchange in ('N1','N2') then
						null else p2.productdesc2 end as productdesc2,
						openprice, t1.fxrate,
						loadtime, tradetime, t1.product1, t1.product2, accountopenswitch, linkstatementtype1, linkstatementtype2, linkstatementno1,	linkstatementno2,
						(0-(select   nvl(sum(case when direction ='Q' then qty1 else qty2 end),0)
							from ldbo.vwbetransitlink
							where exchange = t1.exchange
							and product = t1.product1
							and account1 = t1.account1 
							and account2 = t1.account2
							and statementtype ||';'||statementno = (select o.statementtype||';'||o.statementno from ldbo.beaccountopen o where o.account=t1.account1)
							and transactionno = 0
							)) portfoliobal,
						(select set_special_code from ldbo.cecontrol) defset
						from ldbo.vwbereportjournal t1, ldbo.cebroker broker, ldbo.cebroker brokerlink, ldbo.beprodinfotrn t2, ldbo.beprodinfo p2
						";

				// The branch condition is written against t1 and rewritten here to match
				// broker.brokercode and brokerlink.brokercode, so both the trading broker and the
				// linked broker must belong to the branch.
				string lcFilter = " and t1.firmnumber = '" + (loLdcommon.gcFirmnumber ?? string.Empty).Replace("'", "''") + "' " + lcAccountFilter + "";
				lcFilter = lcFilter + "" + lcBranchcond.Replace("t1.", "broker.") + lcBranchfilter;
				lcFilter = lcFilter + " \n";
				lcFilter = lcFilter + " ";
				lcFilter = lcFilter + "" + lcBranchcond.Replace("t1.", "brokerlink.");
				lcFilter = lcFilter + " \n";
				lcFilter = lcFilter + " ";
				lcFilter = lcFilter + lcAccountFilter + lcBranchcond.Replace("t1.", "brokerlink.");
				lcFilter = lcFilter + tcExchangefilter + tcBooktypefilter + tcSettlementfilter;
				// The dates are formatted with the current culture's month abbreviation, and both
				// ends are inclusive.
				lcFilter = lcFilter + " and t1.tradedate >= to_date (' " + tdAuditstartdate.ToString("dd-MMM-yyyy") + "', 'DD-Mon-YYYY') ";
				lcFilter = lcFilter + " and t1.tradedate <= to_date (' " + tdAuditenddate.ToString("dd-MMM-yyyy") + "', 'DD-Mon-YYYY') ";
				// These are Oracle outer joins, so a transaction is kept even without a matching
				// broker, linked broker or product row.
				lcFilter = lcFilter + @" 
						and t1.broker1 = broker.brokercode(+)
						and t1.broker2 = brokerlink.brokercode(+)
						and t1.transactionno = t2.transactionno(+)
						and t1.product1 = p2.productcode(+)
				";

				// Only rows whose logcode is null are selected.
				loSql = lcSelect + " where  t1.logcode is null " + lcFilter;

				//EX:Product wise restrict audit log security
				if (loLdcommon.glRestrictAuditlogofLDBO && mlBroadAccountfilter)
				{
					// The INTERSECT keeps rows that pass both the normal filter and the
					// user-security check. Agency trades ('Y') always pass. Other trades need the
					// account to be under a hierarchy dimension granted to the current Oracle
					// user. INTERSECT also removes duplicate rows.
					loSql = loSql + " intersect \n";
					loSql = loSql + lcSelect;
					loSql = loSql +
					        @" where t1.logcode is null and ( t1.agencytrade ='N' and t1.account1 in ( select 
					                          distinct(acc.account) 
					                          from ldbo.beusersecurity usec, ldbo.beaccountreport acc  where 
					                          usec.dimension=acc.hierarchylevel||acc.hierarchydata and acc.limittype = 'P' and
					                          aduser = user ) or t1.agencytrade = 'Y') ";
					loSql = loSql + lcFilter;
					loSql = loSql + " ";
				}
				else
				{
					// The sort key is text, so rows order by the characters of the converted trade
					// date followed by lvnseq.
					loSql = loSql + @" 
						order by tradedate || '/' || t1.lvnseq ";
				}

				// The adapter is stored on the shared object so that the finally block can dispose
				// it.
				loLdcommon.moDataadapter = new OracleDataAdapter(loSql, loLdcommon.gcConn);
				loLdcommon.moDataadapter.Fill(loAccount);

				if (loLdcommon.glRestrictAuditlogofLDBO && mlBroadAccountfilter)
				{
					// The intersect branch has no ORDER BY, so rows are sorted by trade date in
					// memory, and ToTable copies them in that order.
					loAccount.DefaultView.Sort = "TRADEDATE";
					loAccount = loAccount.DefaultView.ToTable();
				}

				// Callers find the result under this table name.
				loAccount.TableName = "vwReportJournal";
				loDataset.Tables.Add(loAccount);

				//just for debugging
				loLdcommon.gcErrormessage = "No.of Records: " + loAccount.Rows.Count.ToString();

				if ((loLdcommon.gcConn.State == ConnectionState.Open))
				{
					loLdcommon.gcConn.Close();
				}

				loSql = null;

				return loDataset;
			}
			catch (Exception ex)
			{

				string Strline = string.Empty;

				//Checks if "at" is present in stack trace
				if ((System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, "at "))) {
					//Checks for characters after "at "
					if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, "at ").Index > 0) {
						// Keeps the stack trace text from six characters after the first "at "
						// onward, and only when that "at " is not at the very start; otherwise the
						// text stays empty.
						Strline = ex.StackTrace.Substring(ex.StackTrace.IndexOf("at ", 0) + 6);
					}
				}



				loLdcommon.gcErrormessage = "Message: " + ex.Message
					+ Environment.NewLine + "Function name: " + System.Reflection.MethodBase.GetCurrentMethod().Name + "\n Transaction.cs: " + Strline;

				// loSql holds as much of the query as had been built when the exception occurred,
				// which is empty if the failure came before the select was assembled.
				loLdcommon.WriteToErrorLog( System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber,"", loSql);

				if ((loLdcommon.gcConn.State == ConnectionState.Open))
				{
					loLdcommon.gcConn.Close();
				}
				return null;
			}
			finally
			{
				// Runs on every exit, including the early returns, so the shared adapter and
				// connection are never reused after this method.
				if (loLdcommon.moDataadapter != null)
				{
					loLdcommon.moDataadapter.Dispose();
				}
				loLdcommon.moDataadapter = null;

				if (loLdcommon.gcConn != null)
				{
					loLdcommon.gcConn.Dispose();
				}
				loLdcommon.gcConn = null;

			}

		} //getAuditTransaction
	} //class
} //namespace
