/*
 * Builds and runs a parameterized Oracle query that lists accounts and their operators opened
 * within an audit date range, and returns them as one table named LdCommonStatement in a new
 * DataSet. The shared ldclasslibrary object supplies the connection, firm number and branch and
 * sub-branch settings, and receives a status or error message in gcErrormessage. Optional SQL
 * fragments for branch, sub-branch code and account filters are built first, each with its bind
 * parameters, and are then spliced into the WHERE clause of the main SELECT. On every path the
 * library's connection and data adapter are disposed and set to null before the method returns.
 */
using BLL;
using Ldcommon;

namespace Auditreports
{
    public partial class Audit : BLL.BllDisposable
    {
        /// <summary>
        /// Returns the filled DataSet, or null when the connection is not open, when a 32-bit
        /// process runs on a 64-bit OS, or when any exception is thrown; each null case leaves its
        /// reason in gcErrormessage. A tnIgnoreacctopname of 0 turns on the account filter built
        /// from tcAccountcode. A tnAcctorOperator of 1 makes that filter an include list, and any
        /// other value makes it an exclude list.
        /// </summary>
        public System.Data.DataSet getAuditPhyCertificate(Ldcommon.ldclasslibrary loLdcommon,
          System.DateTime tdAuditstartdate, System.DateTime tdAuditenddate,
          int tnAcctorOperator, string tcAccountcode, int tnIgnoreacctopname)
        {
            // Declared outside the try so the catch block can pass the SQL built so far to the
            // error log. It is still empty if the failure happens before the query text is
            // assembled.
            string cmdLDE = string.Empty;

            System.Data.DataSet TempDS = new System.Data.DataSet();
            try
            {

                // This early return still passes through the finally block, so the connection
                // object is disposed and cleared on the caller's library object.
                if (loLdcommon.gcConn.State != System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcErrormessage = "Server Connection Fail.";
                    return null;
                }
                else
                {
                    // A 32-bit process on a 64-bit OS is refused before any query is built, and
                    // the connection is closed first.
                    if (System.Environment.Is64BitOperatingSystem && !System.Environment.Is64BitProcess)
                    {
                        loLdcommon.gcErrormessage = "Can't run Smart64bit.exe as 32bit proccess on a 64bit operating system. Kindly use 32 Bit Version.";
                        if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                        {
                            loLdcommon.gcConn.Close();
                        }
                        return null;
                    }
                }
                // Holds every bind parameter for all filter fragments and the firm number. Names
                // must be unique, because the command binds by name.
                System.Collections.Generic.List<Oracle.ManagedDataAccess.Client.OracleParameter> loParams = new System.Collections.Generic.List<Oracle.ManagedDataAccess.Client.OracleParameter>();
                //---------- Subho wise filter Start -----------------           
                string cmbranchwisebr = "";
                string cmsubwisebr = "";

                // Branch filtering applies only when gcBranchid is set, starts with H and is not
                // exactly HO. HO, and ids starting with any other letter, get no branch or
                // sub-branch restriction.
                if (loLdcommon.gcBranchid != null)
                {
                    if (loLdcommon.gcBranchid.Substring(0, 1) == "H")
                    {


                        if (loLdcommon.gcBranchid != "HO")
                        {
                            // With gnSubho set to 1 the branch column is matched against the list
                            // in gaSubbranchho; otherwise it is matched against the single
                            // gcBranchcode.
                            if (loLdcommon.gnSubho == 1)
                            {
                                int k = 1;
                                cmbranchwisebr = " and trim(generalmaster.fbr_code) IN ( ";
                                // Example: for {"A","B",""}, k=0 adds :subho0 and a newline
                                // because "B" is not blank. k=1 adds :subho1, sees the blank next
                                // entry, closes with '-9' ) and breaks, giving IN (
                                // :subho0,\n:subho1,'-9' ).
                                for (k = 0; k <= loLdcommon.gaSubbranchho.Length - 1; k++)
                                {
                                    cmbranchwisebr = cmbranchwisebr + ":subho" + k + ",";
                                    loParams.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("subho" + k, loLdcommon.gaSubbranchho[k]));
                                    // A blank entry ends the list, so nothing from a blank
                                    // position onward is bound. Each placeholder is followed by a
                                    // comma, so the '-9' literal is always needed to close the
                                    // list validly.
                                    if (k + 1 <= loLdcommon.gaSubbranchho.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchho[k + 1].Trim() != string.Empty)
                                        {
                                            cmbranchwisebr = cmbranchwisebr + "\n";
                                        }
                                        else
                                        {
                                            cmbranchwisebr = cmbranchwisebr + "'-9' )";
                                            break;
                                        }
                                    }

                                }
                                // This is true only when the loop ran to the end without meeting a
                                // blank entry. After a break, k is smaller, so the closing literal
                                // is not added twice. An empty array gives k = 0 = Length, and the
                                // list becomes just IN ( '-9' ).
                                if (k == loLdcommon.gaSubbranchho.Length) cmbranchwisebr = cmbranchwisebr + "'-9' )";
                                // The dealer-code restriction is added only on the gnSubho path,
                                // and only when at least one of these seven filter flags is 1. Its
                                // codes come from gaSubbranchcode.
                                if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1 || loLdcommon.gnCurDealerfilter == 1)
                                {
                                    k = 0;
                                    cmsubwisebr = cmsubwisebr + " and GENERALMASTER.FCG_DLRCOD IN ( ";
                                    for (k = 0; k <= loLdcommon.gaSubbranchcode.Length - 1; k++)
                                    {
                                        // Every branch of this chain appends the same placeholder,
                                        // so which flag is set does not change the SQL text.
                                        if (loLdcommon.gnFamilyfilter == 1)
                                        {
                                            cmsubwisebr = cmsubwisebr + ":subcode" + k + ",";
                                        }
                                        else if (loLdcommon.gnSubFamilyfilter == 1)
                                        {
                                            cmsubwisebr = cmsubwisebr + ":subcode" + k + ",";
                                        }
                                        else if (loLdcommon.gnDealerfilter == 1)
                                        {
                                            cmsubwisebr = cmsubwisebr + ":subcode" + k + ",";
                                        }
                                        else if (loLdcommon.gnCurDealerfilter == 1)
                                        {
                                            cmsubwisebr = cmsubwisebr + ":subcode" + k + ",";
                                        }
                                        else if (loLdcommon.gnTeamleaderfilter == 1)
                                        {
                                            cmsubwisebr = cmsubwisebr + ":subcode" + k + ",";
                                        }
                                        else if (loLdcommon.gnIntroducerfilter == 1)
                                        {
                                            cmsubwisebr = cmsubwisebr + ":subcode" + k + ",";
                                        }
                                        else
                                        {
                                            cmsubwisebr = cmsubwisebr + ":subcode" + k + ",";
                                        }
                                        loParams.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("subcode" + k, loLdcommon.gaSubbranchcode[k]));
                                        // The same blank-entry rule as the branch list applies: a
                                        // blank next code closes the list with '-9') and stops
                                        // binding further codes.
                                        if (k + 1 <= loLdcommon.gaSubbranchcode.Length - 1)
                                        {
                                            if (loLdcommon.gaSubbranchcode[k + 1].Trim() != string.Empty)
                                            {
                                                cmsubwisebr = cmsubwisebr + "\n";
                                            }
                                            else
                                            {
                                                cmsubwisebr = cmsubwisebr + "'-9')";
                                                break;
                                            }
                                        }

                                    }
                                    // This closes the list only when no blank entry caused a
                                    // break, which mirrors the branch list check above.
                                    if (k == loLdcommon.gaSubbranchcode.Length) cmsubwisebr = cmsubwisebr + "'-9')";
                                }
                            }
                            else
                            {
                                // In the single-branch case the trimmed branch code column is
                                // compared with gcBranchcode through one bind parameter.
                                cmbranchwisebr = " and trim(generalmaster.fbr_code)= :brcode";
                                loParams.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("brcode", loLdcommon.gcBranchcode));
                            }
                        }
                    }

                }



                //*********  For Account wise and Operative wise

                string cmaccountwise = string.Empty;

                cmaccountwise = string.Empty;
                // Any nonzero tnIgnoreacctopname skips the account filter entirely.
                if (tnIgnoreacctopname == 0)
                {
                    // An empty tcAccountcode still yields one element, so a single :acct0 bound to
                    // an empty string is produced.
                    string[] laAccounts = tcAccountcode.Split(',');
                    string lcAcctlist = string.Empty;
                    for (int a = 0; a < laAccounts.Length; a++)
                    {
                        string lcAcct = laAccounts[a].Trim();
                        // Accepts values written as SQL literals. For example, N'A1' loses the N
                        // prefix and then its quotes to become A1, and 'O''B' becomes O'B, so the
                        // bound value is the raw account code.
                        if (lcAcct.StartsWith("N'"))
                        {
                            lcAcct = lcAcct.Substring(1);
                        }
                        if (lcAcct.Length >= 2 && lcAcct.StartsWith("'") && lcAcct.EndsWith("'"))
                        {
                            lcAcct = lcAcct.Substring(1, lcAcct.Length - 2).Replace("''", "'");
                        }
                        // Builds a comma-separated placeholder list; for two entries the result is
                        // :acct0,:acct1.
                        lcAcctlist = lcAcctlist + (a > 0 ? "," : "") + ":acct" + a;
                        loParams.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("acct" + a, lcAcct));
                    }

                    // The same placeholder list serves both modes. Only the IN or NOT IN keyword
                    // changes.
                    if (tnAcctorOperator == 1)
                    {
                        cmaccountwise = " AND GENERALMASTER.FCG_CODNUM IN (" + "\n"
                        + lcAcctlist + ")" + "\n";
                    }

                    else
                    {
                        cmaccountwise = " AND GENERALMASTER.FCG_CODNUM NOT IN (" + "\n"
                      + lcAcctlist + ")" + "\n";
                    }
                }

                // The query text is built line by line with newline separators. The trailing
                // numbered comments mark the output columns in order.
                cmdLDE = "/* Formatted on 05-Mar-2025 17:30:19 (QP5 v5.94) */" + "\n";
                cmdLDE = cmdLDE
                + "  SELECT NVL (BRANCHMASTER.FCG_BRANCHNM, '')" + "\n";
                cmdLDE = cmdLDE + "            FCG_BRACHNM," + "\n"; //1                         
                cmdLDE = cmdLDE
                + "         NVL (GENERALMASTER.FCG_DLRCOD, '')" + "\n";
                cmdLDE = cmdLDE + "             FGR_DLRCOD," + "\n"; //2      
                cmdLDE = cmdLDE
                + "        NVL (DEALER.FCG_DLRNAM, '')" + "\n";
                cmdLDE = cmdLDE + "             FCG_DLRNAM," + "\n"; //3      
                cmdLDE = cmdLDE
                + "        GENERALMASTER.FCG_CODNUM" + "\n";
                cmdLDE = cmdLDE + "             FCG_CODNUM," + "\n";//4         
                cmdLDE = cmdLDE
                + "        NVL (LDG_NAMCOD.FCG_OPRNUM, '')" + "\n";
                cmdLDE = cmdLDE + "             FCG_OPRNUM," + "\n";//5      
                cmdLDE = cmdLDE
                + "        NVL (TBL_OPERATIONAL.FCG_OPRCOD, '')" + "\n";
                cmdLDE = cmdLDE + "             FCG_OPRCOD," + "\n"; //6      
                cmdLDE = cmdLDE
                + "        NVL (FTBL_OPERATIONAL.FCG_OPRNAM, '')" + "\n";
                cmdLDE = cmdLDE + "             FCG_OPRNAM," + "\n";//7      
                cmdLDE = cmdLDE
                + "        NVL (GENERALMASTER.FCG_CTGCOD, '')" + "\n";
                cmdLDE = cmdLDE + "             FCG_CTGCOD," + "\n";//8      
                cmdLDE = cmdLDE
                + "        NVL (TBL_CATEGORY.FCG_CTGDES, '')" + "\n";
                cmdLDE = cmdLDE + "             FCG_CTGDES," + "\n";//9                             
                cmdLDE = cmdLDE
                + "        NVL (TBL_OPERATIONAL.FCG_FMLYFLG, '')" + "\n";
                cmdLDE = cmdLDE + "             FCG_FMLYFLG," + "\n"; //10     
                cmdLDE = cmdLDE
                + "        NVL (GENERALMASTER.FCG_ACCOPF, '')" + "\n";
                cmdLDE = cmdLDE + "             FCG_ACCOPF," + "\n";//11    
                cmdLDE = cmdLDE
                + "        NVL (LDG_NAMCOD.FCG_ACCNAR, '')" + "\n";
                cmdLDE = cmdLDE + "             FCG_ACCNAR," + "\n"; //12         
                cmdLDE = cmdLDE
                + "        NVL (LDG_NAMCOD.FCG_ACCAR2, '')" + "\n";
                cmdLDE = cmdLDE + "             FCG_ACCAR2," + "\n";//13       
                cmdLDE = cmdLDE
                + "        NVL (TBL_OPERATIONAL.FCG_EMAILAD, '')" + "\n";
                cmdLDE = cmdLDE + "             FCG_EMAILAD," + "\n"; //14      
                cmdLDE = cmdLDE
                + "        NVL (TBL_OPERATIONAL.FCG_REASEM, '')" + "\n";
                cmdLDE = cmdLDE + "             FCG_REASEM," + "\n";//15         
                cmdLDE = cmdLDE
                + "        NVL (TBL_OPERATIONAL.FCG_SMSMOB, '')" + "\n";
                cmdLDE = cmdLDE + "             FCG_SMSMOB," + "\n";//16         
                cmdLDE = cmdLDE
                + "        LDG_NAMCOD.FDT_ACCOPN" + "\n";
                cmdLDE = cmdLDE + "             FDT_ACCOPN," + "\n"; //17
                cmdLDE = cmdLDE
                + "        NVL (LDG_NAMCOD.FCT_ACCCLS, '')" + "\n";
                cmdLDE = cmdLDE + "             FCT_ACCCLS," + "\n";//18        
                cmdLDE = cmdLDE
                + "        LDG_NAMCOD.FDT_DLDATE" + "\n";
                cmdLDE = cmdLDE + "             FDT_DLDATE," + "\n"; //19         
                cmdLDE = cmdLDE
                + "        NVL (TBL_OPERATIONAL.FCG_RLTCOD, '')" + "\n";
                cmdLDE = cmdLDE + "             FCG_RLTCOD," + "\n"; //20       
                cmdLDE = cmdLDE
                + "        NVL (TBL_OPERATIONAL.FCN_RNKNBR, '')" + "\n";
                cmdLDE = cmdLDE + "             FCN_RNKNBR," + "\n"; //21         
                cmdLDE = cmdLDE
                + "        LDG_NAMCOD.FLG_PHYMTC," + "\n";
                // FLG_PHYMTC and FLG_JNTFLG follow the numbered columns without NVL, and the FROM
                // clause starts on the next line.
                cmdLDE = cmdLDE + "        tbl_operational.FLG_JNTFLG"
                + "\n" + "    FROM LDG_NAMCOD" + "\n";//22
                cmdLDE = cmdLDE
                + "   LEFT OUTER JOIN LDG_ACCOPF ON LDG_NAMCOD.FCG_ACCOPF = LDG_ACCOPF.FCG_ACCOPF" + "\n";
                // Each INNER JOIN from here on drops any LDG_NAMCOD row that has no match. An
                // account missing its general master, operational, category, family-head, dealer
                // or branch row therefore does not appear. Only LDG_ACCOPF is joined as an outer
                // join.
                cmdLDE = cmdLDE
                + "   INNER JOIN GENERALMASTER ON LDG_NAMCOD.FCG_SAKCOD = GENERALMASTER.FCG_SAKCOD" + "\n";
                cmdLDE = cmdLDE
                + "AND GENERALMASTER.FCG_SAKCOD = :firmno" + "\n";
                cmdLDE = cmdLDE
                + "AND (LDG_NAMCOD.FBR_CODE = GENERALMASTER.FBR_CODE AND" + "\n";
                cmdLDE = cmdLDE
                + "LDG_NAMCOD.FCG_CODNUM = GENERALMASTER.FCG_CODNUM AND" + "\n";
                cmdLDE = cmdLDE
                + "LDG_NAMCOD.FCG_OPRNUM = GENERALMASTER.FCG_OPRNUM)" + "\n";
                cmdLDE = cmdLDE
                + "   INNER JOIN TBL_OPERATIONAL ON LDG_NAMCOD.FCG_CODNUM = TBL_OPERATIONAL.FCG_CODNUM" + "\n";
                cmdLDE = cmdLDE
                + "   AND LDG_NAMCOD.FCG_OPRNUM = TBL_OPERATIONAL.FCG_OPRNUM" + "\n";
                cmdLDE = cmdLDE
                + "   AND LDG_NAMCOD.FCG_SAKCOD = TBL_OPERATIONAL.FCG_SAKCOD" + "\n";
                cmdLDE = cmdLDE
                + "   AND TBL_OPERATIONAL.FCG_SAKCOD = :firmno" + "\n";
                cmdLDE = cmdLDE
                + "   INNER JOIN TBL_CATEGORY ON TBL_OPERATIONAL.FCG_OPRCOD = TBL_CATEGORY.FCG_OPRCOD" + "\n";
                // FTBL_OPERATIONAL is the operational row of the family head named in
                // GENERALMASTER.FCG_FMLYHED. It is limited to the lowest operator number for that
                // code, so the join yields at most one family-head row. Column 7 comes from this
                // alias.
                cmdLDE = cmdLDE
                + "  INNER JOIN TBL_OPERATIONAL FTBL_OPERATIONAL ON GENERALMASTER.FCG_FMLYHED = FTBL_OPERATIONAL.FCG_CODNUM AND FTBL_OPERATIONAL.FCG_SAKCOD = :firmno" + "\n"
                + "      AND FTBL_OPERATIONAL.FCG_OPRNUM = (SELECT MIN(HTBL_OPERATIONAL.FCG_OPRNUM) FROM TBL_OPERATIONAL HTBL_OPERATIONAL WHERE HTBL_OPERATIONAL.FCG_SAKCOD = :firmno AND HTBL_OPERATIONAL.FCG_CODNUM = GENERALMASTER.FCG_FMLYHED)" + "\n";
                // A dealer must match on firm, branch and dealer code together. Accounts whose
                // dealer is registered under another branch are excluded.
                cmdLDE = cmdLDE
                + "  INNER JOIN DEALER ON GENERALMASTER.FCG_SAKCOD = DEALER.FCG_SAKCOD" + "\n";
                cmdLDE = cmdLDE
                + "      AND DEALER.FCG_SAKCOD = :firmno" + "\n";
                cmdLDE = cmdLDE
                + "      AND GENERALMASTER.FBR_CODE = DEALER.FCG_DLRBRN" + "\n";
                cmdLDE = cmdLDE
                + "      AND GENERALMASTER.FCG_DLRCOD = DEALER.FCG_DLRCOD" + "\n";
                cmdLDE = cmdLDE
                + "  INNER JOIN BRANCHMASTER ON GENERALMASTER.FBR_CODE = BRANCHMASTER.FBR_BRNCOD" + "\n";
                // The optional fragments are appended directly after the firm condition. Each one
                // begins with a space and AND, so empty fragments leave valid SQL.
                cmdLDE = cmdLDE
                + "   WHERE     LDG_NAMCOD.FCG_SAKCOD = :firmno" + cmaccountwise + cmbranchwisebr + cmsubwisebr;
                // Dates are formatted as dd-MM-yyyy with the invariant culture so they match the
                // TO_DATE mask regardless of machine locale. Both bounds are inclusive, and the
                // time of day is dropped.
                cmdLDE = cmdLDE + "  AND (LDG_NAMCOD.FDT_ACCOPN >= TO_DATE('" + tdAuditstartdate.ToString("dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "','DD-MM-YYYY'))" + "\n";
                cmdLDE = cmdLDE + "  AND (LDG_NAMCOD.FDT_ACCOPN <= TO_DATE('" + tdAuditenddate.ToString("dd-MM-yyyy", System.Globalization.CultureInfo.InvariantCulture) + "','DD-MM-YYYY'))" + "\n";

                // Rows are ordered by branch, firm, account code and then operator number, so each
                // account's operators come out grouped together.
                cmdLDE = cmdLDE
                + "  ORDER BY GENERALMASTER.FBR_CODE," + "\n";
                cmdLDE = cmdLDE
                + "                     GENERALMASTER.FCG_SAKCOD," + "\n";
                cmdLDE = cmdLDE
                + "                     GENERALMASTER.FCG_CODNUM," + "\n";
                cmdLDE = cmdLDE + "                     FCG_OPRNUM";
                System.Data.DataTable LdCommonStatementTmptable = new System.Data.DataTable();

                // Added last, but with BindByName set this single parameter fills every :firmno
                // occurrence in the joins and the WHERE clause, and list order does not matter.
                loParams.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("firmno", loLdcommon.gcFirmnumber));
                loLdcommon.moDataadapter = new Oracle.ManagedDataAccess.Client.OracleDataAdapter(cmdLDE, loLdcommon.gcConn);
                // Name binding is required here, because :firmno appears several times and
                // parameters are not added in the order their placeholders appear.
                loLdcommon.moDataadapter.SelectCommand.BindByName = true;
                loLdcommon.moDataadapter.SelectCommand.Parameters.AddRange(loParams.ToArray());
                loLdcommon.moDataadapter.Fill(LdCommonStatementTmptable);
                // Consumers look up the result table by this name in the returned DataSet.
                LdCommonStatementTmptable.TableName = "LdCommonStatement";
                TempDS.Tables.Add(LdCommonStatementTmptable);

                // The success message is the row count, so gcErrormessage carries a status even
                // when nothing failed.
                loLdcommon.gcErrormessage = "Record Count:" + LdCommonStatementTmptable.Rows.Count.ToString();
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // The finally block below still runs after this return.
                cmdLDE = null;
                return TempDS;
            }
            catch (System.Exception ex)
            {
                string errmsg = string.Empty;
                // When the stack trace contains c: followed later by a space, and that match is
                // not at its very start, errmsg takes the rest of the trace from six characters
                // past the first c:. Otherwise errmsg stays empty.
                if (System.Text.RegularExpressions.Regex.IsMatch(ex.StackTrace, "(c:).*?( )"))
                {
                    if (System.Text.RegularExpressions.Regex.Match(ex.StackTrace, "(c:).*?( )").Index > 0)
                    {
                        errmsg = ex.StackTrace.Substring(ex.StackTrace.IndexOf("c:", 0) + 6);
                    }
                }
                // The message combines the exception text, this method's name and any trace
                // fragment, and becomes the caller-visible error.
                loLdcommon.gcErrormessage = "Error at Procedure/function " + ex.Message + System.Environment.NewLine + "-:" + System.Reflection.MethodBase.GetCurrentMethod().Name + "  " + System.Environment.NewLine + "Report File Name:" + errmsg;

                // The log entry gets the method name, stack trace, composed message, firm number,
                // the flag "D" and whatever SQL text had been built.
                loLdcommon.WriteToErrorLog(System.Reflection.MethodBase.GetCurrentMethod().Name, ex.StackTrace,
                    loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, "D", cmdLDE);
                if (loLdcommon.gcConn.State == System.Data.ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                return null;
            }
            finally
            {
                // This runs on every path, including the early null returns. The library object is
                // left without an adapter or connection, so a new connection must be assigned to
                // gcConn before the next call.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }
    }
}
