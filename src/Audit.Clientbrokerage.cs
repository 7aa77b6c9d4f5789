/*
 * Builds and runs five Oracle queries over audit entries for one date range and returns their
 * results as five named tables in one DataSet. getAuditclientbrokerage first checks the connection
 * and the process bitness. It then turns the caller's branch scope into two filter fragments, and
 * the exchange, book-type and account lists into bind text plus one shared parameter list. Each
 * query is joined from pieces fetched through DLookup, the firm number, formatted dates and those
 * filters, then filled through loLdcommon.moDataadapter with the same parameters bound. Outcome
 * text goes back in loLdcommon.gcErrormessage and failure returns null, while the finally block
 * disposes the adapter and connection and sets both to null.
 */
#pragma warning disable 109
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Resources;
using System.Runtime;
using System.Runtime.Versioning;
using System.Text.RegularExpressions;
namespace Auditreports
{
    public partial class Audit : BLL.BllDisposable
    {
        /// <summary>
        /// Returns a DataSet of five tables, or null when the connection is not open, when a 32-bit
        /// process runs on a 64-bit OS, or when any step throws. A value of 0 in tnEntireexchange,
        /// tnEntirebooktype or tnIgnoreacctopname means the matching list argument is applied as a
        /// filter, and any other value drops it. tnAcctorOperator equal to 1 picks one pair of
        /// account-condition pieces in each query, and any other value picks the other pair.
        /// loLdcommon supplies the connection, firm number, branch scope and flags, and it receives
        /// the outcome message.
        /// </summary>
        public DataSet getAuditclientbrokerage(Ldcommon.ldclasslibrary loLdcommon, DateTime tdAuditstartdate, DateTime tdAuditenddate, int tnEntireexchange, string tcExchangecode, int tnEntirebooktype, string tcBooktypecode,int tnAcctorOperator,string tcAccountcode,int tnIgnoreacctopname)
        {
            // lcSelectstr is declared outside the try block so the catch block can pass the most
            // recently built query text to the error log.
            string lcSelectstr = string.Empty; DataSet loDataset = new DataSet();
            try
            {
                   // The method never opens the connection itself, so the caller must pass one
                   // that is already open. The finally block still disposes gcConn and sets it to
                   // null on this early return.
                   if (loLdcommon.gcConn.State != ConnectionState.Open)
                    {
                        // The caller gets a null result, and gcErrormessage holds the dbConnOpen
                        // text.
                        loLdcommon.gcErrormessage = DLookup(ref dbConnOpen);
                        return null;
                    }

                    // On a 32-bit OS this whole check is skipped, so the method continues there
                    // whatever the process bitness.
                    if (Environment.Is64BitOperatingSystem)
                    {
                        // The switch has only a default branch, so every firm number gets the same
                        // bitness check.
                        switch (loLdcommon.gcFirmnumber)
                        {
                            default:
                                {
                                    // A 32-bit process on a 64-bit OS stops here with the
                                    // x86ErrorMessage text, before any query is built.
                                    if (!Environment.Is64BitProcess)
                                    {
                                        // error message need to show to user
                                        loLdcommon.gcErrormessage = DLookup(ref x86ErrorMessage);
                                        if (loLdcommon.gcConn.State == ConnectionState.Open)
                                        {
                                            // The connection is closed before the finally block
                                            // disposes it, so the caller's connection ends up
                                            // disposed and null either way.
                                            loLdcommon.gcConn.Close();
                                        }
                                        return null;
                                    }

                                    break;
                                }

                        }
                    }
                
                   
                // Both branch fragments start empty and stay empty unless the restriction below
                // applies. When it does, they are appended to every one of the five queries.
                string lcBranchselectstr = ""; string lcBranchselectstr1 = "";
                if ((loLdcommon.gcBranchid != null))
                {
                    // The scope is narrowed only when gcBranchid starts with the character DLookup
                    // gives for hoid and is not exactly the Authorizedid text. An empty gcBranchid
                    // makes Substring throw, and the catch block turns that into a logged error
                    // and a null result.
                    if (loLdcommon.gcBranchid.Substring(0, 1) == DLookup(ref hoid) && loLdcommon.gcBranchid != DLookup(ref Authorizedid))
                    {
                        //If it is not HO we need to limit the data only for his branch & family
                        //If Subbranch is taken then we need to check in Branch master (LDB)
                        //Otherwise check against the login user code
                        if (loLdcommon.gnSubho == 1)
                        {
                            int i = 1;
                            // With gnSubho equal to 1, the first fragment becomes an OR group over
                            // gaSubbranchho. It starts with the filteropen piece and adds one
                            // GaaSubbranchho term per entry, each term ended by filterarray1.
                            lcBranchselectstr += DLookup(ref filteropen);
                            i = 0;
                            // The loop stops at the first blank entry that follows a used one, and
                            // closes the group there. For entries A, B, blank, blank it emits
                            // open, A term, filteror, B term, filterclose, then breaks. For
                            // entries A, B with no blanks it emits open, A term, filteror, B term,
                            // and leaves the closing to the check after the loop. A blank first
                            // entry still gets its own term, because only the next entry is
                            // tested.
                            for (i = 0; i <= (loLdcommon.gaSubbranchho.Length - 1); i++)
                            {
                                lcBranchselectstr += DLookup(ref GaaSubbranchho)  + loLdcommon.gaSubbranchho[i] + DLookup(ref filterarray1);
                                // The test looks one entry ahead, so filteror is placed only
                                // between two terms and never after the last one.
                                if ((i + 1) <= loLdcommon.gaSubbranchho.Length - 1)
                                {
                                    if (loLdcommon.gaSubbranchho[i + 1].Trim() != string.Empty)
                                    {
                                        lcBranchselectstr += DLookup(ref filteror);
                                    }
                                    else
                                    {
                                        lcBranchselectstr += DLookup(ref filterclose);
                                        break;
                                    }
                                }
                            }
                            // filterclose is added when the loop reached the end of the array
                            // without meeting a blank entry, or when the array was empty. When the
                            // loop broke early, the text already ends with filterclose and nothing
                            // more is added.
                            if (!lcBranchselectstr.EndsWith(DLookup(ref filterclose))) lcBranchselectstr += DLookup(ref filterclose);
                            // The second fragment is built only when at least one of the seven
                            // flags is 1: family, sub-family, dealer, team leader, introducer,
                            // relationship or current dealer. Otherwise lcBranchselectstr1 stays
                            // empty.
                            if (loLdcommon.gnFamilyfilter == 1 || loLdcommon.gnSubFamilyfilter == 1 || loLdcommon.gnDealerfilter == 1 || loLdcommon.gnTeamleaderfilter == 1 || loLdcommon.gnIntroducerfilter == 1 || loLdcommon.gnRelationshipfilter == 1  || loLdcommon.gnCurDealerfilter == 1)
                            {
                                i = 0;
                                lcBranchselectstr1 += DLookup(ref filteropen);
                                i = 0;
                                // This is the same look-ahead OR group, but it runs over
                                // gaSubbranchcode. Each term's leading piece comes from the first
                                // flag set to 1, checked in the order family, sub-family, dealer,
                                // current dealer, team leader, introducer. The final else is
                                // reached only when relationshipfilter is 1, because the enclosing
                                // test guarantees that one of the seven flags is 1. When several
                                // flags are set, only the first in this order is used, for every
                                // entry.
                                for (i = 0; i <= (loLdcommon.gaSubbranchcode.Length - 1); i++)
                                {
                                    if (loLdcommon.gnFamilyfilter == 1)
                                    {
                                        lcBranchselectstr1 +=DLookup(ref familyfilter)  + loLdcommon.gaSubbranchcode[i] + DLookup(ref filterarray1);
                                    }
                                    else if(loLdcommon.gnSubFamilyfilter == 1)
                                    {
                                        lcBranchselectstr1 +=DLookup(ref subfamilyfilter)  + loLdcommon.gaSubbranchcode[i] + DLookup(ref filterarray1);
                                    }
                                    else if (loLdcommon.gnDealerfilter == 1)
                                    {
                                        lcBranchselectstr1 +=DLookup(ref dealerfilter)  + loLdcommon.gaSubbranchcode[i] + DLookup(ref filterarray1);
                                    }
                                    else if (loLdcommon.gnCurDealerfilter == 1)
                                    {
                                        lcBranchselectstr1 += DLookup(ref curdealerfilter) + loLdcommon.gaSubbranchcode[i] + DLookup(ref filterarray1);
                                    }
                                    else if (loLdcommon.gnTeamleaderfilter == 1)
                                    {
                                        lcBranchselectstr1 += DLookup(ref teamleaderfilter)  + loLdcommon.gaSubbranchcode[i] + DLookup(ref filterarray1);
                                    }
                                    else if (loLdcommon.gnIntroducerfilter == 1)
                                    {
                                        lcBranchselectstr1 +=DLookup(ref introducerfilter)  + loLdcommon.gaSubbranchcode[i] + DLookup(ref filterarray1);
                                    }
                                    else
                                    {
                                        lcBranchselectstr1 += DLookup(ref relationshipfilter)  + loLdcommon.gaSubbranchcode[i] + DLookup(ref filterarray1);
                                    }
                                    // A blank next entry closes the group and ends the loop, and a
                                    // non-blank one gets filteror to join it to this term.
                                    if ((i + 1) <= loLdcommon.gaSubbranchcode.Length - 1)
                                    {
                                        if (loLdcommon.gaSubbranchcode[i + 1].Trim() != string.Empty)
                                        {
                                            lcBranchselectstr1 +=DLookup(ref filteror);
                                        }
                                        else
                                        {
                                            lcBranchselectstr1 += DLookup(ref filterclose);
                                            break;
                                        }
                                    }
                                }
                                // This closes the group when the loop ended without meeting a
                                // blank entry.
                                if (!lcBranchselectstr1.EndsWith(DLookup(ref filterclose))) lcBranchselectstr1 += DLookup(ref filterclose);
                            }
                        }

                        else
                        {
                            // Without sub-branch mode, the first fragment is a single condition on
                            // loLdcommon.gcBranchcode and the second fragment stays empty.
                            lcBranchselectstr = DLookup(ref branchselectstr) + loLdcommon.gcBranchcode + DLookup(ref filterarray1);
                        }
                    }
                }
                // There is one table per query. They are filled in this order and added to the
                // DataSet in the same order at the end.
                DataTable dtAuditClient = new DataTable();
                DataTable dtAuditClientDet = new DataTable();
                DataTable dtUpd = new DataTable();
                DataTable dtAudclient1 = new DataTable();
                DataTable dtAudclientbrok = new DataTable();

                string lcExcgcode = string.Empty;
                string lcBooktypecode = string.Empty;
                string lcSourcecondition = string.Empty;
                //The list elements go to the five queries as binds
                List<OracleParameter> laParameters = new List<OracleParameter>();
                // BindList runs at most once per list and is handed laParameters in the order
                // exchange, book type, account. That one list is bound to all five queries, and
                // the text BindList returns is reused by each query's filters below.
                string lcExcgbinds = tnEntireexchange == 0 ? BindList(tcExchangecode, "excg", laParameters) : "";
                // The book-type list is bound only when both entire flags are 0. Choosing the
                // entire exchange therefore also drops the book-type filter, whatever
                // tnEntirebooktype holds.
                string lcBookbinds = tnEntireexchange == 0 && tnEntirebooktype == 0 ? BindList(tcBooktypecode, "bkt", laParameters) : "";
                string lcAccbinds = tnIgnoreacctopname == 0 ? BindList(tcAccountcode, "acct", laParameters) : "";
                //Audit log1 options
                lcSourcecondition = DLookup(ref auditlog1options);
                // Each list item gets its own copy of the source condition and the exchangefilter
                // piece, because every listseparator in the bind text is replaced by listfilteror
                // followed by those two. If the bind text holds two items split by one
                // listseparator, the result is filteropen, condition, exchangefilter, item one,
                // listfilteror, condition, exchangefilter, item two, endStr. When tnEntireexchange
                // is not 0 the result is empty.
                lcExcgcode = tnEntireexchange == 0 ? DLookup(ref filteropen) + lcSourcecondition + DLookup(ref exchangefilter) + lcExcgbinds.Replace(DLookup(ref listseparator), DLookup(ref listfilteror) + lcSourcecondition + DLookup(ref exchangefilter)) + DLookup(ref endStr)  : "";
                // The book-type condition is built the same way with booktypefilter, and it is
                // empty unless both entire flags are 0.
                lcBooktypecode = tnEntireexchange == 0 && tnEntirebooktype == 0 ? DLookup(ref filteropen) + lcSourcecondition + DLookup(ref booktypefilter) + lcBookbinds.Replace(DLookup(ref listseparator), DLookup(ref listfilteror) + lcSourcecondition + DLookup(ref booktypefilter)) + DLookup(ref endStr) : "";
                string lcAcciopname = string.Empty;
                // glIgnoreAccode is a class field, so its value outlives this call. It becomes
                // true when the account code is blank or holds the tcComma text after its first
                // character, and false otherwise. A tcComma at position 0 leaves it false, because
                // IndexOf then returns 0.
                if (string.IsNullOrWhiteSpace(tcAccountcode) == true)
                {
                    glIgnoreAccode = true;
                }
                else if (tcAccountcode.IndexOf(DLookup(ref tcComma)) > 0)
                {
                    glIgnoreAccode = true;
                }
                else
                {
                    glIgnoreAccode = false;
                }
                // The account condition wraps the account bind text in the same way, and
                // tnAcctorOperator picks which pair of pieces is used. Each of the five queries
                // has its own pairs.
                if (tnIgnoreacctopname == 0)
                {
                    if (tnAcctorOperator == 1)
                    {
                        // Example: with two items in the account bind text, the result is
                        // tcAccACToperator, item one, tcAccACToperator1, item two, endStr, with
                        // tcAccACToperator1 taking the place of the separator.
                        lcAcciopname = DLookup(ref tcAccACToperator) + lcAccbinds.Replace(DLookup(ref listseparator),DLookup(ref tcAccACToperator1)) + DLookup(ref endStr);
                    }
                    else
                    {
                        lcAcciopname = DLookup(ref tcAccACToperator2) + lcAccbinds.Replace(DLookup(ref listseparator), DLookup(ref tcAccACToperator3)) + DLookup(ref endStr);
                    }
                }
                // The first query is a fixed head, a select list, seventeen from pieces and the
                // where pieces. They are concatenated with nothing added between them, so their
                // order decides the resulting text.
                lcSelectstr = DLookup(ref selectreport);
                lcSelectstr += DLookup(ref sw);
                lcSelectstr += DLookup(ref swh);

                lcSelectstr += DLookup(ref select1);

                lcSelectstr += DLookup(ref from1);
                lcSelectstr += DLookup(ref from2);
                lcSelectstr += DLookup(ref from3);
                lcSelectstr += DLookup(ref from4);
                lcSelectstr += DLookup(ref from5);
                lcSelectstr += DLookup(ref from6);
                lcSelectstr += DLookup(ref from7);
                lcSelectstr += DLookup(ref from8);
                lcSelectstr += DLookup(ref from9);
                lcSelectstr += DLookup(ref from10);
                lcSelectstr += DLookup(ref from11);
                lcSelectstr += DLookup(ref from12);
                lcSelectstr += DLookup(ref from13); 
                lcSelectstr += DLookup(ref from14);
                lcSelectstr += DLookup(ref from15);
                lcSelectstr += DLookup(ref from16);
                lcSelectstr += DLookup(ref from17);
                // The firm number is written into the text between where3 and filterarray1 instead
                // of being bound. The same happens after where and after where12.
                lcSelectstr += DLookup(ref where3) + loLdcommon.gcFirmnumber + DLookup(ref filterarray1);
                lcSelectstr += DLookup(ref where4);
                lcSelectstr += DLookup(ref where5);
                lcSelectstr += DLookup(ref where) + loLdcommon.gcFirmnumber + DLookup(ref filterarray1);
                lcSelectstr += DLookup(ref where6);
                lcSelectstr += DLookup(ref where7);
                lcSelectstr += DLookup(ref where8);
                lcSelectstr += DLookup(ref where9);
                lcSelectstr += DLookup(ref where10);
                lcSelectstr += DLookup(ref where11);
                lcSelectstr += DLookup(ref where12) + loLdcommon.gcFirmnumber + DLookup(ref filterarray1);
                // The dates are formatted with the gcDateformat pattern under the invariant
                // culture, so month names and digits do not change with the server's regional
                // settings. A single quote is appended after each date.
                lcSelectstr += DLookup(ref where1) + tdAuditstartdate.ToString(DLookup(ref gcDateformat), CultureInfo.InvariantCulture) + "'";
                lcSelectstr += DLookup(ref where2) + tdAuditenddate.ToString(DLookup(ref gcDateformat), CultureInfo.InvariantCulture) + "'";
                // The filters are appended in a fixed order: account, exchange, book type, branch
                // fragment, then branch family fragment. Empty ones add nothing.
                lcSelectstr = lcSelectstr + lcAcciopname + lcExcgcode + lcBooktypecode + lcBranchselectstr + lcBranchselectstr1;
                // These two fixed conditions are appended to every select in this method,
                // including both halves of the combined second query.
                lcSelectstr += " and A.U10GID_U10=1 ";
                lcSelectstr += "  and CASE WHEN U18SBR_U18='H' THEN 'HEAD OFFICE'  else  U18SBH_U18 end=SH.U18SBH_U18 and S.U18SBR_U18 in (U18SBR_U18H) and U18SBH_SUB is null";
                lcSelectstr += DLookup(ref sql1);
                // The adapter is stored on loLdcommon and replaced for each query. Each one is
                // disposed after its fill, and the finally block disposes whichever adapter is
                // current.
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSelectstr, loLdcommon.gcConn);
                // BindValues receives the same laParameters list for every one of the five
                // commands.
                BindValues(loLdcommon.moDataadapter.SelectCommand, laParameters);
                // Fill runs the query. An Oracle error here jumps to the catch block while
                // lcSelectstr still holds this query's text.
                loLdcommon.moDataadapter.Fill(dtAuditClient);
                loLdcommon.moDataadapter.Dispose();

                // The second query returns detail rows. Its filters are rebuilt with the
                // auditlog2options source condition and the tcAccACToperator4 to 7 account pieces,
                // while the branch fragments are reused unchanged.
                lcSourcecondition = DLookup(ref auditlog2options);
                lcExcgcode = tnEntireexchange == 0 ? DLookup(ref filteropen) + lcSourcecondition + DLookup(ref exchangefilter) + lcExcgbinds.Replace(DLookup(ref listseparator), DLookup(ref listfilteror) + lcSourcecondition + DLookup(ref exchangefilter)) + DLookup(ref endStr)  : "";
                lcBooktypecode = tnEntireexchange == 0 && tnEntirebooktype == 0 ? DLookup(ref filteropen) + lcSourcecondition + DLookup(ref booktypefilter) + lcBookbinds.Replace(DLookup(ref listseparator), DLookup(ref listfilteror) + lcSourcecondition + DLookup(ref booktypefilter)) + DLookup(ref endStr) : "";
                lcAcciopname = string.Empty;
                if (tnIgnoreacctopname == 0)
                {
                    if (tnAcctorOperator == 1)
                    {
                        lcAcciopname = DLookup(ref tcAccACToperator4) + lcAccbinds.Replace(DLookup(ref listseparator), DLookup(ref tcAccACToperator5)) + DLookup(ref endStr);
                    }
                    else
                    {
                        lcAcciopname = DLookup(ref tcAccACToperator6) + lcAccbinds.Replace(DLookup(ref listseparator), DLookup(ref tcAccACToperator7)) + DLookup(ref endStr);
                    }
                }
                // The query text is started again from the fixed head, and the first query's text
                // is discarded.
                lcSelectstr = DLookup(ref selectreport);
                lcSelectstr += DLookup(ref sw);
                lcSelectstr += DLookup(ref swh);
                // It uses the det variants of the pieces but keeps the shared from2, from12,
                // from14, from17, where, where3, where5, where7 and where8 pieces.
                lcSelectstr += DLookup(ref detselect1);
                lcSelectstr += DLookup(ref detfrom1);
                lcSelectstr += DLookup(ref from2);
                lcSelectstr += DLookup(ref detfrom3);
                lcSelectstr += DLookup(ref detfrom4);
                lcSelectstr += DLookup(ref detfrom5);
                lcSelectstr += DLookup(ref detfrom6);
                lcSelectstr += DLookup(ref detfrom7);
                lcSelectstr += DLookup(ref detfrom8);
                lcSelectstr += DLookup(ref detfrom9);
                lcSelectstr += DLookup(ref detfrom10);
                lcSelectstr += DLookup(ref detfrom11);
                lcSelectstr += DLookup(ref from12);
                lcSelectstr += DLookup(ref detfrom13);
                lcSelectstr += DLookup(ref from14);
                lcSelectstr += DLookup(ref detfrom15);
                lcSelectstr += DLookup(ref detfrom16);
                lcSelectstr += DLookup(ref from17);
                lcSelectstr += DLookup(ref where3) + loLdcommon.gcFirmnumber + DLookup(ref filterarray1);
                lcSelectstr += DLookup(ref detwhere4);
                lcSelectstr += DLookup(ref where5);
                lcSelectstr += DLookup(ref where) + loLdcommon.gcFirmnumber + DLookup(ref filterarray1);
                lcSelectstr += DLookup(ref detwhere6);
                lcSelectstr += DLookup(ref where7);
                lcSelectstr += DLookup(ref where8);
                lcSelectstr += DLookup(ref detwhere9);
                lcSelectstr += DLookup(ref detwhere10);
                lcSelectstr += DLookup(ref detwhere11);
                lcSelectstr += DLookup(ref detwhere12) + loLdcommon.gcFirmnumber + DLookup(ref filterarray1);
                lcSelectstr += DLookup(ref detwhere1) + tdAuditstartdate.ToString(DLookup(ref gcDateformat), CultureInfo.InvariantCulture) + "'";
                lcSelectstr += DLookup(ref detwhere2) + tdAuditenddate.ToString(DLookup(ref gcDateformat), CultureInfo.InvariantCulture) + "'";
                lcSelectstr = lcSelectstr + lcAcciopname + lcExcgcode + lcBooktypecode + lcBranchselectstr + lcBranchselectstr1;
                //Restricting Audit Log Of Operators to LDBO only (Non-LDBO Users Shd not View LDBO's User Operations)
                if (loLdcommon.glRestrictAuditlogofLDBO == true && glIgnoreAccode == true)
                {
                    // When the restriction flag is on and glIgnoreAccode is true, the detail text
                    // becomes two selects joined by detunion and detldboselect. The fixed
                    // conditions close the first select. A second select then repeats the detail
                    // pieces with the same filters, and detldboend ends the whole text.
                    lcSelectstr += " and A.U10GID_U10=1 ";
                    lcSelectstr += "  and CASE WHEN U18SBR_U18='H' THEN 'HEAD OFFICE'  else  U18SBH_U18 end=SH.U18SBH_U18 and S.U18SBR_U18 in (U18SBR_U18H) and U18SBH_SUB is null";
                    lcSelectstr += DLookup(ref detunion);
                    lcSelectstr += DLookup(ref detldboselect);
                    lcSelectstr += DLookup(ref selectreport);
                    lcSelectstr += DLookup(ref sw);
                    lcSelectstr += DLookup(ref swh);
                    lcSelectstr += DLookup(ref detselect1);
                    lcSelectstr += DLookup(ref detfrom1);
                    lcSelectstr += DLookup(ref from2);
                    lcSelectstr += DLookup(ref detfrom3);
                    lcSelectstr += DLookup(ref detfrom4);
                    lcSelectstr += DLookup(ref detfrom5);
                    lcSelectstr += DLookup(ref detfrom6);
                    lcSelectstr += DLookup(ref detfrom7);
                    lcSelectstr += DLookup(ref detfrom8);
                    lcSelectstr += DLookup(ref detfrom9);
                    lcSelectstr += DLookup(ref detfrom10);
                    lcSelectstr += DLookup(ref detfrom11);
                    lcSelectstr += DLookup(ref from12);
                    // detldbofrom13 in place of detfrom13 is the only select piece that differs
                    // between the two halves.
                    lcSelectstr += DLookup(ref detldbofrom13);
                    lcSelectstr += DLookup(ref from14);
                    lcSelectstr += DLookup(ref detfrom15);
                    lcSelectstr += DLookup(ref detfrom16);
                    lcSelectstr += DLookup(ref from17);
                    lcSelectstr += DLookup(ref where3) + loLdcommon.gcFirmnumber + DLookup(ref filterarray1);
                    lcSelectstr += DLookup(ref detwhere4);
                    lcSelectstr += DLookup(ref where5);
                    lcSelectstr += DLookup(ref where) + loLdcommon.gcFirmnumber + DLookup(ref filterarray1);
                    lcSelectstr += DLookup(ref detwhere6);
                    lcSelectstr += DLookup(ref where7);
                    lcSelectstr += DLookup(ref where8);
                    lcSelectstr += DLookup(ref detwhere9);
                    lcSelectstr += DLookup(ref detwhere10);
                    lcSelectstr += DLookup(ref detwhere11);
                    lcSelectstr += DLookup(ref detwhere12) + loLdcommon.gcFirmnumber + DLookup(ref filterarray1);
                    lcSelectstr += DLookup(ref detwhere1) + tdAuditstartdate.ToString(DLookup(ref gcDateformat), CultureInfo.InvariantCulture) + "'";
                    lcSelectstr += DLookup(ref detwhere2) + tdAuditenddate.ToString(DLookup(ref gcDateformat), CultureInfo.InvariantCulture) + "'";
                    // The same account, exchange, book-type and branch fragments go into both
                    // halves, so any bind names they contain appear twice in the command text.
                    lcSelectstr = lcSelectstr + lcAcciopname + lcExcgcode + lcBooktypecode + lcBranchselectstr + lcBranchselectstr1;
                    lcSelectstr += " and A.U10GID_U10=1 ";
                    lcSelectstr += "  and CASE WHEN U18SBR_U18='H' THEN 'HEAD OFFICE'  else  U18SBH_U18 end=SH.U18SBH_U18 and S.U18SBR_U18 in (U18SBR_U18H) and U18SBH_SUB is null";
                    lcSelectstr += DLookup(ref detldboend);

                }
                else
                {
                    // Without the restriction, the detail query is a single select ended by
                    // detsql1.
                    lcSelectstr += " and A.U10GID_U10=1 ";
                    lcSelectstr += "  and CASE WHEN U18SBR_U18='H' THEN 'HEAD OFFICE'  else  U18SBH_U18 end=SH.U18SBH_U18 and S.U18SBR_U18 in (U18SBR_U18H) and U18SBH_SUB is null";
                    lcSelectstr += DLookup(ref detsql1);
                }

                loLdcommon.moDataadapter = new OracleDataAdapter(lcSelectstr, loLdcommon.gcConn);
                BindValues(loLdcommon.moDataadapter.SelectCommand, laParameters);
                loLdcommon.moDataadapter.Fill(dtAuditClientDet);
                loLdcommon.moDataadapter.Dispose();
                // This repeats the test used to build the query, and neither value changes in
                // between. The sort is therefore applied exactly when the combined text was run.
                if (loLdcommon.glRestrictAuditlogofLDBO == true && glIgnoreAccode == true)
                {
                    // The rows are reordered in memory by detsortorder. ToTable replaces
                    // dtAuditClientDet with a sorted copy, and that copy is the table added to the
                    // DataSet.
                    dtAuditClientDet.DefaultView.Sort = DLookup(ref detsortorder);
                    dtAuditClientDet = dtAuditClientDet.DefaultView.ToTable();
                }

                // The third query uses the auditupdoptions source condition and the updAccoperator
                // pieces. It uses updwhere3 where the other queries use where3.
                lcSourcecondition = DLookup(ref auditupdoptions);
                lcExcgcode = tnEntireexchange == 0 ? DLookup(ref filteropen) + lcSourcecondition + DLookup(ref exchangefilter) + lcExcgbinds.Replace(DLookup(ref listseparator), DLookup(ref listfilteror) + lcSourcecondition + DLookup(ref exchangefilter)) + DLookup(ref endStr)  : "";
                lcBooktypecode = tnEntireexchange == 0 && tnEntirebooktype == 0 ? DLookup(ref filteropen) + lcSourcecondition + DLookup(ref booktypefilter) + lcBookbinds.Replace(DLookup(ref listseparator), DLookup(ref listfilteror) + lcSourcecondition + DLookup(ref booktypefilter)) + DLookup(ref endStr) : "";
                lcAcciopname = string.Empty;
                if (tnIgnoreacctopname == 0)
                {
                    if (tnAcctorOperator == 1)
                    {
                        lcAcciopname = DLookup(ref updAccoperator) + lcAccbinds.Replace(DLookup(ref listseparator), DLookup(ref updAccoperator1)) + DLookup(ref endStr);
                    }
                    else
                    {
                        lcAcciopname = DLookup(ref updAccoperator2) + lcAccbinds.Replace(DLookup(ref listseparator), DLookup(ref updAccoperator3)) + DLookup(ref endStr);
                    }
                }
                // The head is rebuilt again from selectreport, and the upd select and from pieces
                // follow.
                lcSelectstr = DLookup(ref selectreport);
                lcSelectstr += DLookup(ref sw);
                lcSelectstr += DLookup(ref swh);
                lcSelectstr += DLookup(ref updselect1);
                lcSelectstr += DLookup(ref updfrom1);
                lcSelectstr += DLookup(ref from2);
                lcSelectstr += DLookup(ref updfrom3);
                lcSelectstr += DLookup(ref updfrom4);
                lcSelectstr += DLookup(ref updfrom5);
                lcSelectstr += DLookup(ref updfrom6);
                lcSelectstr += DLookup(ref updfrom7);
                lcSelectstr += DLookup(ref updfrom8);
                lcSelectstr += DLookup(ref updfrom9);
                lcSelectstr += DLookup(ref updfrom10);
                lcSelectstr += DLookup(ref updfrom11);
                lcSelectstr += DLookup(ref from12);
                lcSelectstr += DLookup(ref updfrom13);
                lcSelectstr += DLookup(ref from14);
                lcSelectstr += DLookup(ref updfrom15);
                lcSelectstr += DLookup(ref updfrom16);
                lcSelectstr += DLookup(ref from17);
                lcSelectstr += DLookup(ref updwhere3) + loLdcommon.gcFirmnumber + DLookup(ref filterarray1);
                lcSelectstr += DLookup(ref updwhere4);
                lcSelectstr += DLookup(ref where5);
                lcSelectstr += DLookup(ref where) + loLdcommon.gcFirmnumber + DLookup(ref filterarray1);
                lcSelectstr += DLookup(ref updwhere6);
                lcSelectstr += DLookup(ref where7);
                lcSelectstr += DLookup(ref where8);
                lcSelectstr += DLookup(ref updwhere9);
                lcSelectstr += DLookup(ref updwhere10);
                lcSelectstr += DLookup(ref updwhere11);
                lcSelectstr += DLookup(ref updwhere12) + loLdcommon.gcFirmnumber + DLookup(ref filterarray1);
                lcSelectstr += DLookup(ref updwhere1) + tdAuditstartdate.ToString(DLookup(ref gcDateformat), CultureInfo.InvariantCulture) + "'";
                lcSelectstr += DLookup(ref updwhere2) + tdAuditenddate.ToString(DLookup(ref gcDateformat), CultureInfo.InvariantCulture) + "'";
                // From this query on, the tcJoin piece sits between the book-type condition and
                // the branch fragments.
                lcSelectstr = lcSelectstr + lcAcciopname + lcExcgcode + lcBooktypecode + DLookup(ref tcJoin) + lcBranchselectstr + lcBranchselectstr1;
                lcSelectstr += " and A.U10GID_U10=1 ";
                lcSelectstr += "  and CASE WHEN U18SBR_U18='H' THEN 'HEAD OFFICE'  else  U18SBH_U18 end=SH.U18SBH_U18 and S.U18SBR_U18 in (U18SBR_U18H) and U18SBH_SUB is null";
                lcSelectstr += DLookup(ref updsql1);
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSelectstr, loLdcommon.gcConn);
                BindValues(loLdcommon.moDataadapter.SelectCommand, laParameters);
                loLdcommon.moDataadapter.Fill(dtUpd);
                loLdcommon.moDataadapter.Dispose();

                // The fourth query fills dtAudclient1. It uses the auditaudclient1 source
                // condition, the AcctopAcCodecond or acctopCode and Condusercode account pieces,
                // and the cl1 pieces.
                lcSourcecondition = DLookup(ref auditaudclient1);
                lcExcgcode = tnEntireexchange == 0 ? DLookup(ref filteropen) + lcSourcecondition + DLookup(ref exchangefilter) + lcExcgbinds.Replace(DLookup(ref listseparator), DLookup(ref listfilteror) + lcSourcecondition + DLookup(ref exchangefilter)) + DLookup(ref endStr)  : "";
                lcBooktypecode = tnEntireexchange == 0 && tnEntirebooktype == 0 ? DLookup(ref filteropen) + lcSourcecondition + DLookup(ref booktypefilter) + lcBookbinds.Replace(DLookup(ref listseparator), DLookup(ref listfilteror) + lcSourcecondition + DLookup(ref booktypefilter)) + DLookup(ref endStr) : "";
                lcAcciopname = string.Empty;
                if (tnIgnoreacctopname == 0)
                {
                    if (tnAcctorOperator == 1)
                    {
                        lcAcciopname = DLookup(ref AcctopAcCodecond) + lcAccbinds.Replace(DLookup(ref listseparator), DLookup(ref AcctopAcCodecond1)) + DLookup(ref endStr);
                    }
                    else
                    {
                        lcAcciopname = DLookup(ref acctopCode) + lcAccbinds.Replace(DLookup(ref listseparator),DLookup(ref Condusercode)) + DLookup(ref endStr);
                    }
                }
                lcSelectstr = DLookup(ref selectreport);
                lcSelectstr += DLookup(ref sw);
                lcSelectstr += DLookup(ref swh);
                lcSelectstr += DLookup(ref cl1select1);
                lcSelectstr += DLookup(ref cl1from1);
                lcSelectstr += DLookup(ref from2);
                lcSelectstr += DLookup(ref cl1from3);
                lcSelectstr += DLookup(ref cl1from4);
                lcSelectstr += DLookup(ref cl1from5);
                lcSelectstr += DLookup(ref cl1from6);
                lcSelectstr += DLookup(ref cl1from7);
                lcSelectstr += DLookup(ref cl1from8);
                lcSelectstr += DLookup(ref cl1from9);
                lcSelectstr += DLookup(ref cl1from10);
                lcSelectstr += DLookup(ref cl1from11);
                lcSelectstr += DLookup(ref from12);
                lcSelectstr += DLookup(ref cl1from13);
                lcSelectstr += DLookup(ref from14);
                lcSelectstr += DLookup(ref cl1from15);
                lcSelectstr += DLookup(ref cl1from16);
                lcSelectstr += DLookup(ref from17);
                lcSelectstr += DLookup(ref where3) + loLdcommon.gcFirmnumber + DLookup(ref filterarray1);
                lcSelectstr += DLookup(ref cl1where4);
                lcSelectstr += DLookup(ref where5);
                lcSelectstr += DLookup(ref where) + loLdcommon.gcFirmnumber + DLookup(ref filterarray1);
                lcSelectstr += DLookup(ref cl1where6);
                lcSelectstr += DLookup(ref where7);
                lcSelectstr += DLookup(ref where8);
                lcSelectstr += DLookup(ref cl1where9);
                lcSelectstr += DLookup(ref cl1where10);
                lcSelectstr += DLookup(ref cl1where11);
                lcSelectstr += DLookup(ref cl1where12) + loLdcommon.gcFirmnumber + DLookup(ref filterarray1);
                lcSelectstr += DLookup(ref cl1where1) + tdAuditstartdate.ToString(DLookup(ref gcDateformat), CultureInfo.InvariantCulture) + "'";
                lcSelectstr += DLookup(ref cl1where2) + tdAuditenddate.ToString(DLookup(ref gcDateformat), CultureInfo.InvariantCulture) + "'";
                // tcJoin sits in the same place as in the third query, ahead of the branch
                // fragments.
                lcSelectstr = lcSelectstr + lcAcciopname + lcExcgcode + lcBooktypecode + DLookup(ref tcJoin) + lcBranchselectstr + lcBranchselectstr1;
                lcSelectstr += " and A.U10GID_U10=1 ";
                lcSelectstr += "  and CASE WHEN U18SBR_U18='H' THEN 'HEAD OFFICE'  else  U18SBH_U18 end=SH.U18SBH_U18 and S.U18SBR_U18 in (U18SBR_U18H) and U18SBH_SUB is null";
                lcSelectstr += DLookup(ref cl1sql1);
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSelectstr, loLdcommon.gcConn);
                BindValues(loLdcommon.moDataadapter.SelectCommand, laParameters);
                loLdcommon.moDataadapter.Fill(dtAudclient1);
                loLdcommon.moDataadapter.Dispose();

                // The source condition for the fifth query is a literal in the code, not a
                // looked-up piece. It is still repeated before each exchange and book-type item,
                // as in the other queries.
                lcSourcecondition = " AND  AUDCLIENT2.U09SREF_U09 = 'U06' ";
                lcExcgcode = tnEntireexchange == 0 ? DLookup(ref filteropen) + lcSourcecondition + DLookup(ref exchangefilter) + lcExcgbinds.Replace(DLookup(ref listseparator), DLookup(ref listfilteror) + lcSourcecondition + DLookup(ref exchangefilter)) + DLookup(ref endStr) : "";
                lcBooktypecode = tnEntireexchange == 0 && tnEntirebooktype == 0 ? DLookup(ref filteropen) + lcSourcecondition + DLookup(ref booktypefilter) + lcBookbinds.Replace(DLookup(ref listseparator), DLookup(ref listfilteror) + lcSourcecondition + DLookup(ref booktypefilter)) + DLookup(ref endStr)  : "";
                lcAcciopname = string.Empty;
                if (tnIgnoreacctopname == 0)
                {
                    if (tnAcctorOperator == 1)
                    {
                        lcAcciopname = DLookup(ref AcctcodAcCodeJoin) + lcAccbinds.Replace(DLookup(ref listseparator), DLookup(ref AcctcodAcCodeJoin1)) + DLookup(ref endStr);
                    }
                    else
                    {
                        lcAcciopname = DLookup(ref AcctcodAcCodeJoin2) + lcAccbinds.Replace(DLookup(ref listseparator), DLookup(ref AcctcodAcCodeJoin3)) + DLookup(ref endStr);
                    }
                }

                // The fifth query uses the brk pieces and the AcctcodAcCodeJoin account pieces. It
                // ends with brksql1 and fills dtAudclientbrok.
                lcSelectstr = DLookup(ref selectreport);
                lcSelectstr += DLookup(ref sw);
                lcSelectstr += DLookup(ref swh);

                lcSelectstr += DLookup(ref brkselect1);

                lcSelectstr += DLookup(ref brkfrom1);
                lcSelectstr += DLookup(ref from2);
                lcSelectstr += DLookup(ref brkfrom3);
                lcSelectstr += DLookup(ref brkfrom4);


                lcSelectstr += DLookup(ref brkfrom5);
                lcSelectstr += DLookup(ref brkfrom6);
                lcSelectstr += DLookup(ref brkfrom7);
                lcSelectstr += DLookup(ref brkfrom8);
                lcSelectstr += DLookup(ref brkfrom9);


                lcSelectstr += DLookup(ref brkfrom10);
                lcSelectstr += DLookup(ref brkfrom11);

                lcSelectstr += DLookup(ref from12);
                lcSelectstr += DLookup(ref brkfrom13);
                lcSelectstr += DLookup(ref from14);
                lcSelectstr += DLookup(ref brkfrom15);
                lcSelectstr += DLookup(ref brkfrom16);
                lcSelectstr += DLookup(ref from17);
                lcSelectstr += DLookup(ref where3) + loLdcommon.gcFirmnumber + DLookup(ref filterarray1);
                lcSelectstr += DLookup(ref brkwhere4);
                lcSelectstr += DLookup(ref where5);
                lcSelectstr += DLookup(ref where) + loLdcommon.gcFirmnumber + DLookup(ref filterarray1);
                lcSelectstr += DLookup(ref brkwhere6);
                lcSelectstr += DLookup(ref where7);
                lcSelectstr += DLookup(ref where8);
                lcSelectstr += DLookup(ref brkwhere9);
                lcSelectstr += DLookup(ref brkwhere10);
                lcSelectstr += DLookup(ref brkwhere11);
                lcSelectstr += DLookup(ref brkwhere12) + loLdcommon.gcFirmnumber + DLookup(ref filterarray1);
                lcSelectstr += DLookup(ref brkwhere1) + tdAuditstartdate.ToString(DLookup(ref gcDateformat), CultureInfo.InvariantCulture) + "'";
                lcSelectstr += DLookup(ref brkwhere2) + tdAuditenddate.ToString(DLookup(ref gcDateformat), CultureInfo.InvariantCulture) + "'";
                lcSelectstr = lcSelectstr + lcAcciopname + lcExcgcode + lcBooktypecode + DLookup(ref tcJoin) + lcBranchselectstr + lcBranchselectstr1;
                lcSelectstr += " and A.U10GID_U10=1 ";
                lcSelectstr += "  and CASE WHEN U18SBR_U18='H' THEN 'HEAD OFFICE'  else  U18SBH_U18 end=SH.U18SBH_U18 and S.U18SBR_U18 in (U18SBR_U18H) and U18SBH_SUB is null";
                lcSelectstr += DLookup(ref brksql1);
                loLdcommon.moDataadapter = new OracleDataAdapter(lcSelectstr, loLdcommon.gcConn);
                BindValues(loLdcommon.moDataadapter.SelectCommand, laParameters);
                // This adapter is not disposed here, unlike the first four. It stays in
                // moDataadapter, and the finally block disposes it.
                loLdcommon.moDataadapter.Fill(dtAudclientbrok);

                // The tables are named from DLookup pieces and added in query order, so positions
                // 0 to 4 hold the first to fifth results.
                dtAuditClient.TableName = DLookup(ref DtClient);
                loDataset.Tables.Add(dtAuditClient);
                dtAuditClientDet.TableName = DLookup(ref dtauditclientdet);
                loDataset.Tables.Add(dtAuditClientDet);
                dtUpd.TableName = DLookup(ref dtUpd1);
                loDataset.Tables.Add(dtUpd);
                dtAudclient1.TableName = DLookup(ref dtaudclient1);
                loDataset.Tables.Add(dtAudclient1);
                dtAudclientbrok.TableName = DLookup(ref dtaudclientbrok);
                loDataset.Tables.Add(dtAudclientbrok);
                // On success, gcErrormessage holds the successresponse text followed by the row
                // count of the first table only.
                loLdcommon.gcErrormessage = DLookup(ref successresponse) + dtAuditClient.Rows.Count;
                // The connection is closed before returning. The finally block then disposes it
                // and sets gcConn to null.
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }

                lcSelectstr = null;
                return loDataset;
            }
            catch (Exception ex)
            {
                string lcLinenumber = string.Empty;
                // A line number is added to the message only when regxpattern matches the stack
                // trace at a position after its start. The text kept is everything from six
                // characters past the first occurrence of linestr to the end of the trace.
                if (Regex.IsMatch(ex.StackTrace, DLookup(ref regxpattern)))
                {
                    if (Regex.Match(ex.StackTrace, DLookup(ref regxpattern)).Index > 0)
                    {
                        lcLinenumber = ex.StackTrace.Substring(ex.StackTrace.IndexOf(DLookup(ref linestr), 0) + 6);
                    }
                }
                // The message joins the exceptionerror text, the exception message, a new line,
                // the method label and name, and the line label with the extracted line text. The
                // line text stays empty when no match was found.
                loLdcommon.gcErrormessage = DLookup(ref exceptionerror) + ex.Message + Environment.NewLine + DLookup(ref methodlabel) + MethodBase.GetCurrentMethod().Name + DLookup(ref linenolabel) + lcLinenumber;
                // lcSelectstr holds the most recently built query text, or an empty string when
                // the failure came before the first query was built. That text is logged with the
                // firm number and the filecs piece.
                loLdcommon.WriteToErrorLog(MethodBase.GetCurrentMethod().Name, ex.StackTrace, loLdcommon.gcErrormessage, loLdcommon.gcFirmnumber, DLookup(ref filecs), lcSelectstr);
                if (loLdcommon.gcConn.State == ConnectionState.Open)
                {
                    loLdcommon.gcConn.Close();
                }
                // Failure returns null, just as the early connection and bitness exits do. Only
                // gcErrormessage tells these cases apart.
                return null;
            }
            finally
            {
                // This runs on every exit, including the early null returns. The adapter and the
                // caller's connection are disposed, and both references are set to null.
                loLdcommon.moDataadapter?.Dispose();
                loLdcommon.moDataadapter = null;
                // The caller must assign a new open connection to gcConn before calling again,
                // because each call starts by reading gcConn.State.
                loLdcommon.gcConn.Dispose();
                loLdcommon.gcConn = null;
            }
        }

    }
}
