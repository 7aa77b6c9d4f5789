// The SQL fragments, messages and names that getAuditclientbrokerage (Audit.Clientbrokerage.cs beside this file) reads through DLookup.
using System.Collections.Generic;
using Oracle.ManagedDataAccess.Client;
namespace Auditreports
{
    public partial class Audit
    {
        // Set when no single account is asked for (blank, or a list): then the LDBO log is added to the client detail.
        private bool glIgnoreAccode;

        // The text a field holds.
        private string DLookup(ref string tcField)
        {
            // The ref parameter lets a caller pass one of the fields below directly. Nothing is
            // written through it, so the call returns the field's current text, and a literal or
            // constant cannot be passed.
            return tcField;
        }

        // The elements of a list (separated by listseparator) as binds :<tcName>0, :<tcName>1, ... separated the same way; each value goes to taParameters.
        private string BindList(string tcList, string tcName, List<OracleParameter> taParameters)
        {
            // With tcList "A1,B2" and tcName "acc", this adds acc0 = A1 and acc1 = B2 and returns
            // ":acc0,:acc1". An empty tcList still splits into one empty element and yields
            // ":acc0" bound to an empty string, and a repeated element gets a bind of its own.
            string lcBinds = string.Empty;
            string[] laList = tcList.Split(DLookup(ref listseparator));
            for (int i = 0; i < laList.Length; i++)
            {
                taParameters.Add(new OracleParameter(tcName + i, laList[i]));
                // The separator goes before every element except the first, so the result never
                // starts or ends with one.
                lcBinds += (i == 0 ? "" : DLookup(ref listseparator)) + ":" + tcName + i;
            }
            return lcBinds;
        }

        // A fresh parameter of each list element for one query, bound by name (the restricted client detail names each twice).
        private void BindValues(OracleCommand toCommand, List<OracleParameter> taParameters)
        {
            // ODP.NET binds by position unless BindByName is set; binding by name lets one
            // parameter fill a bind that appears twice in the text.
            toCommand.BindByName = true;
            foreach (OracleParameter loParameter in taParameters)
            {
                // Name and value are copied into a new parameter, so the stored list can feed
                // several commands without one parameter object sitting in two collections.
                toCommand.Parameters.Add(new OracleParameter(loParameter.ParameterName, loParameter.Value));
            }
        }

        // Messages, error-text helpers and the date format of the date literals.
        private string dbConnOpen = "Database connection is not open";
        private string x86ErrorMessage = "Please run the application as a 64-bit process";
        private string successresponse = "Load successful:";
        /// <summary>
        /// This matches a Windows path as a .NET stack trace gives it (a drive colon and
        /// backslash), then :line, white space and digits. A path with no colon followed by a
        /// backslash does not match.
        /// </summary>
        private string regxpattern = @"((.+:\\(.+))):line\s(\d)+";
        private string linestr = "line";
        private string exceptionerror = "Load failed :";
        private string methodlabel = "Method :";
        private string linenolabel = "Line Number:";
        private string filecs = "Auditreports.Audit.cs";
        /// <summary>
        /// This is a custom .NET format: two-digit day, the current culture's abbreviated month
        /// name and four-digit year, joined by hyphens. Pieces such as where1 put this text inside
        /// quotes, and Oracle converts it using the session's date format when comparing it with
        /// TRUNC(...).
        /// </summary>
        private string gcDateformat = "dd-MMM-yyyy";

        // Head office login and the branch / family filters (on the client's branch S and the client A).
        private string hoid = "H";
        private string Authorizedid = "H00";
        /// <summary>
        /// Branch filters nest as filteropen, then GaaSubbranchho + code + filterarray1 for each
        /// branch with filteror between branches, then filterclose. Branches B1 and B2 give AND
        /// ((1=1 AND S.U18SBR_U18 = 'B1') OR (1=1 AND S.U18SBR_U18 = 'B2')); the 1=1 lets each
        /// group start with AND.
        /// </summary>
        private string filteropen = " AND ((1=1";
        private string GaaSubbranchho = " AND S.U18SBR_U18 = '";
        private string filterarray1 = "'";
        private string filteror = ") OR (1=1";
        private string filterclose = "))";
        /// <summary>
        /// Each filter ends with an open quote that filterarray1 closes after the value:
        /// familyfilter + F1 + filterarray1 reads AND A.U10FAM_U10 = 'F1'.
        /// </summary>
        private string familyfilter = " AND A.U10FAM_U10 = '";
        private string subfamilyfilter = " AND A.U10SFM_U10 = '";
        private string dealerfilter = " AND A.U10DLR_U10 = '";
        private string curdealerfilter = " AND A.U10CDL_U10 = '";
        private string teamleaderfilter = " AND A.U10TLD_U10 = '";
        private string introducerfilter = " AND A.U10INT_U10 = '";
        private string relationshipfilter = " AND A.U10RMG_U10 = '";
        private string branchselectstr = " AND A.U10SBR_U10 = '";

        // Exchange and book-type lists (separated by listseparator, each element a bind); each element also names the audited master (lcSourcecondition).
        private string auditlog1options = " AND AUDITLOG1.U09SREF_U09 = 'U10' ";
        /// <summary>
        /// These four pieces repeat the source-table conditions of where4, detwhere4, updwhere4 and
        /// cl1where4, alias for alias.
        /// </summary>
        private string auditlog2options = " AND AUDITLOG2.U09SREF_U09 = 'U11' ";
        private string auditupdoptions = " AND AUDITUPD.U09SREF_U09 = 'U10' ";
        private string auditaudclient1 = " AND AUDCLIENT1.U09SREF_U09 = 'U05' ";
        private string exchangefilter = " AND U09EXC_U09 = ";
        private string booktypefilter = " AND U09BKT_U09 = ";
        /// <summary>
        /// listfilteror and endStr are the same text as filteror and filterclose, so a list of
        /// exchanges or book types takes the same ((1=1 ...) OR (1=1 ...)) shape.
        /// </summary>
        private string listfilteror = ") OR (1=1";
        private string listseparator = ",";
        private string endStr = "))";

        // Account (audited account code) or operator (user who made the change) lists, each element a bind.
        private string tcComma = ",";
        /// <summary>
        /// Accounts and operators nest the same way but without the 1=1: two accounts give AND
        /// ((AUDITLOG1.U09ACD_U09 = :acc0) OR (AUDITLOG1.U09ACD_U09 = :acc1)), with the closing ))
        /// from endStr. Each pair of pieces serves one alias and one column: ACD for the account,
        /// USR for the operator.
        /// </summary>
        private string tcAccACToperator = " AND ((AUDITLOG1.U09ACD_U09 = ";
        private string tcAccACToperator1 = ") OR (AUDITLOG1.U09ACD_U09 = ";
        private string tcAccACToperator2 = " AND ((AUDITLOG1.U09USR_U09 = ";
        private string tcAccACToperator3 = ") OR (AUDITLOG1.U09USR_U09 = ";
        private string tcAccACToperator4 = " AND ((AUDITLOG2.U09ACD_U09 = ";
        private string tcAccACToperator5 = ") OR (AUDITLOG2.U09ACD_U09 = ";
        private string tcAccACToperator6 = " AND ((AUDITLOG2.U09USR_U09 = ";
        private string tcAccACToperator7 = ") OR (AUDITLOG2.U09USR_U09 = ";
        private string updAccoperator = " AND ((AUDITUPD.U09ACD_U09 = ";
        private string updAccoperator1 = ") OR (AUDITUPD.U09ACD_U09 = ";
        private string updAccoperator2 = " AND ((AUDITUPD.U09USR_U09 = ";
        private string updAccoperator3 = ") OR (AUDITUPD.U09USR_U09 = ";
        private string AcctopAcCodecond = " AND ((AUDCLIENT1.U09ACD_U09 = ";
        private string AcctopAcCodecond1 = ") OR (AUDCLIENT1.U09ACD_U09 = ";
        private string acctopCode = " AND ((AUDCLIENT1.U09USR_U09 = ";
        private string Condusercode = ") OR (AUDCLIENT1.U09USR_U09 = ";
        private string AcctcodAcCodeJoin = " AND ((AUDCLIENT2.U09ACD_U09 = ";
        private string AcctcodAcCodeJoin1 = ") OR (AUDCLIENT2.U09ACD_U09 = ";
        private string AcctcodAcCodeJoin2 = " AND ((AUDCLIENT2.U09USR_U09 = ";
        private string AcctcodAcCodeJoin3 = ") OR (AUDCLIENT2.U09USR_U09 = ";

        // Shared by the five queries: S (branch) and SH (branch with its head and sub-broker) ahead of the select,
        // FROM client A ... INNER JOIN <audit> ON ... WHERE A firm AND S firm.
        private string selectreport = " WITH";
        /// <summary>
        /// sw ends with a comma because swh follows it in the same WITH clause; selectreport + sw +
        /// swh gives WITH S AS (...), SH AS (...) ahead of each SELECT.
        /// </summary>
        private string sw = " S AS (SELECT U18FIR_U18, U18SBR_U18 FROM U18),";
        private string swh = " SH AS (SELECT U18FIR_U18 U18FIR_U18H, U18SBR_U18 U18SBR_U18H, U18SBH_U18, U18SUB_U18 U18SBH_SUB FROM U18)";
        private string from2 = " U10 A";
        private string from12 = " INNER JOIN";
        private string from14 = " ON";
        private string from17 = " WHERE";
        /// <summary>
        /// where3 and where carry the firm twice, once for A and once for S, and each quote is
        /// closed after the value.
        /// </summary>
        private string where3 = " A.U10FIR_U10 = '";
        private string where5 = " AND";
        private string where = " S.U18FIR_U18 = '";
        private string where7 = "";
        private string where8 = "";
        private string tcJoin = " AND U09FIR_U09 = A.U10FIR_U10";

        // Client: changes of the client master (U10).
        private string select1 = " SELECT AUDITLOG1.U09DAT_U09 AUDITDATE, AUDITLOG1.U09ACD_U09 ACCOUNTCODE, A.U10NAM_U10 ACCOUNTNAME, AUDITLOG1.U09ACT_U09 AUDITACTION, AUDITLOG1.U09USR_U09 OPERATORCODE, S.U18SBR_U18 BRANCHCODE, SH.U18SBH_U18 BRANCHHEAD";
        /// <summary>
        /// With from2 and the shared pieces, select1 through from16 read SELECT ... FROM U10 A
        /// INNER JOIN S ON ... INNER JOIN SH ON ... INNER JOIN U09 AUDITLOG1 ON
        /// AUDITLOG1.U09ACD_U09 = A.U10ACD_U10 AND AUDITLOG1.U09FIR_U09 = A.U10FIR_U10. The other
        /// four queries repeat this with their own alias.
        /// </summary>
        private string from1 = " FROM";
        private string from3 = " INNER JOIN S";
        private string from4 = " ON S.U18SBR_U18 = A.U10SBR_U10";
        private string from5 = " AND S.U18FIR_U18 = A.U10FIR_U10";
        private string from6 = " INNER JOIN SH";
        private string from7 = " ON SH.U18FIR_U18H = S.U18FIR_U18";
        private string from8 = "";
        private string from9 = "";
        private string from10 = "";
        private string from11 = "";
        private string from13 = " U09 AUDITLOG1";
        private string from15 = " AUDITLOG1.U09ACD_U09 = A.U10ACD_U10";
        private string from16 = " AND AUDITLOG1.U09FIR_U09 = A.U10FIR_U10";
        private string where4 = " AND AUDITLOG1.U09SREF_U09 = 'U10'";
        private string where6 = "";
        private string where9 = "";
        private string where10 = "";
        private string where11 = "";
        private string where12 = " AND AUDITLOG1.U09FIR_U09 = '";
        /// <summary>
        /// TRUNC drops the time of the audit date, so both bounds cover whole days: a change late
        /// on the end day still falls inside the range.
        /// </summary>
        private string where1 = " AND TRUNC(AUDITLOG1.U09DAT_U09) >= '";
        private string where2 = " AND TRUNC(AUDITLOG1.U09DAT_U09) <= '";
        private string sql1 = " ORDER BY AUDITLOG1.U09DAT_U09, AUDITLOG1.U09ACD_U09";

        // Client detail: changed fields of the client details (U11); restricted, also the LDBO log, sorted here.
        private string detselect1 = " SELECT AUDITLOG2.U09DAT_U09 AUDITDATE, AUDITLOG2.U09ACD_U09 ACCOUNTCODE, A.U10NAM_U10 ACCOUNTNAME, AUDITLOG2.U09FLD_U09 FIELDNAME, AUDITLOG2.U09OLD_U09 OLDVALUE, AUDITLOG2.U09NEW_U09 NEWVALUE, AUDITLOG2.U09USR_U09 OPERATORCODE, S.U18SBR_U18 BRANCHCODE";
        private string detfrom1 = " FROM";
        private string detfrom3 = " INNER JOIN S";
        private string detfrom4 = " ON S.U18SBR_U18 = A.U10SBR_U10";
        private string detfrom5 = " AND S.U18FIR_U18 = A.U10FIR_U10";
        private string detfrom6 = " INNER JOIN SH";
        private string detfrom7 = " ON SH.U18FIR_U18H = S.U18FIR_U18";
        private string detfrom8 = "";
        private string detfrom9 = "";
        private string detfrom10 = "";
        private string detfrom11 = "";
        private string detfrom13 = " U09 AUDITLOG2";
        /// <summary>
        /// This replaces detfrom13 in the second part of the restricted detail, reading the LDBO
        /// schema's audit table under the same alias, so the rest of the detail text serves both
        /// parts.
        /// </summary>
        private string detldbofrom13 = " LDBO.U09 AUDITLOG2";
        private string detfrom15 = " AUDITLOG2.U09ACD_U09 = A.U10ACD_U10";
        private string detfrom16 = " AND AUDITLOG2.U09FIR_U09 = A.U10FIR_U10";
        private string detwhere4 = " AND AUDITLOG2.U09SREF_U09 = 'U11'";
        private string detwhere6 = "";
        private string detwhere9 = "";
        private string detwhere10 = "";
        private string detwhere11 = "";
        private string detwhere12 = " AND AUDITLOG2.U09FIR_U09 = '";
        private string detwhere1 = " AND TRUNC(AUDITLOG2.U09DAT_U09) >= '";
        private string detwhere2 = " AND TRUNC(AUDITLOG2.U09DAT_U09) <= '";
        private string detsql1 = " ORDER BY AUDITLOG2.U09DAT_U09, AUDITLOG2.U09ACD_U09";
        /// <summary>
        /// This is UNION, not UNION ALL, so a row identical in both logs appears once.
        /// </summary>
        private string detunion = " UNION";
        /// <summary>
        /// detldboselect and detldboend wrap the union as SELECT * FROM ( ... ). detsortorder is in
        /// DataView.Sort syntax and sorts on the AUDITDATE alias.
        /// </summary>
        private string detldboselect = " SELECT * FROM (";
        private string detldboend = ")";
        private string detsortorder = "AUDITDATE ASC";

        // Updates: changed fields of the client master (U10, action U).
        private string updselect1 = " SELECT AUDITUPD.U09DAT_U09 AUDITDATE, AUDITUPD.U09ACD_U09 ACCOUNTCODE, A.U10NAM_U10 ACCOUNTNAME, AUDITUPD.U09FLD_U09 FIELDNAME, AUDITUPD.U09OLD_U09 OLDVALUE, AUDITUPD.U09NEW_U09 NEWVALUE, AUDITUPD.U09USR_U09 OPERATORCODE, S.U18SBR_U18 BRANCHCODE";
        private string updfrom1 = " FROM";
        private string updfrom3 = " INNER JOIN S";
        private string updfrom4 = " ON S.U18SBR_U18 = A.U10SBR_U10";
        private string updfrom5 = " AND S.U18FIR_U18 = A.U10FIR_U10";
        private string updfrom6 = " INNER JOIN SH";
        private string updfrom7 = " ON SH.U18FIR_U18H = S.U18FIR_U18";
        private string updfrom8 = "";
        private string updfrom9 = "";
        private string updfrom10 = "";
        private string updfrom11 = "";
        private string updfrom13 = " U09 AUDITUPD";
        private string updfrom15 = " AUDITUPD.U09ACD_U09 = A.U10ACD_U10";
        /// <summary>
        /// updfrom16, cl1from16 and brkfrom16 are empty, so these three queries join the audit rows
        /// on the account alone, and the firm test comes only from their WHERE pieces.
        /// </summary>
        private string updfrom16 = "";
        /// <summary>
        /// This replaces where3 with the same firm test on A, preceded by a test that keeps only
        /// rows whose action is U.
        /// </summary>
        private string updwhere3 = " AUDITUPD.U09ACT_U09 = 'U' AND A.U10FIR_U10 = '";
        private string updwhere4 = " AND AUDITUPD.U09SREF_U09 = 'U10'";
        private string updwhere6 = "";
        private string updwhere9 = "";
        private string updwhere10 = "";
        private string updwhere11 = "";
        private string updwhere12 = " AND AUDITUPD.U09FIR_U09 = '";
        private string updwhere1 = " AND TRUNC(AUDITUPD.U09DAT_U09) >= '";
        private string updwhere2 = " AND TRUNC(AUDITUPD.U09DAT_U09) <= '";
        private string updsql1 = " ORDER BY AUDITUPD.U09DAT_U09, AUDITUPD.U09ACD_U09";

        // Client 1: changed fields of the client's exchange registrations (U05).
        private string cl1select1 = " SELECT AUDCLIENT1.U09DAT_U09 AUDITDATE, AUDCLIENT1.U09ACD_U09 ACCOUNTCODE, A.U10NAM_U10 ACCOUNTNAME, AUDCLIENT1.U09EXC_U09 EXCHANGECODE, AUDCLIENT1.U09BKT_U09 BOOKTYPE, AUDCLIENT1.U09FLD_U09 FIELDNAME, AUDCLIENT1.U09OLD_U09 OLDVALUE, AUDCLIENT1.U09NEW_U09 NEWVALUE, AUDCLIENT1.U09USR_U09 OPERATORCODE";
        private string cl1from1 = " FROM";
        private string cl1from3 = " INNER JOIN S";
        private string cl1from4 = " ON S.U18SBR_U18 = A.U10SBR_U10";
        private string cl1from5 = " AND S.U18FIR_U18 = A.U10FIR_U10";
        private string cl1from6 = " INNER JOIN SH";
        private string cl1from7 = " ON SH.U18FIR_U18H = S.U18FIR_U18";
        private string cl1from8 = "";
        private string cl1from9 = "";
        private string cl1from10 = "";
        private string cl1from11 = "";
        private string cl1from13 = " U09 AUDCLIENT1";
        private string cl1from15 = " AUDCLIENT1.U09ACD_U09 = A.U10ACD_U10";
        private string cl1from16 = "";
        private string cl1where4 = " AND AUDCLIENT1.U09SREF_U09 = 'U05'";
        private string cl1where6 = "";
        private string cl1where9 = "";
        private string cl1where10 = "";
        private string cl1where11 = "";
        private string cl1where12 = " AND AUDCLIENT1.U09FIR_U09 = '";
        private string cl1where1 = " AND TRUNC(AUDCLIENT1.U09DAT_U09) >= '";
        private string cl1where2 = " AND TRUNC(AUDCLIENT1.U09DAT_U09) <= '";
        private string cl1sql1 = " ORDER BY AUDCLIENT1.U09DAT_U09, AUDCLIENT1.U09ACD_U09";

        // Client brokerage: changed fields of the client brokerage (U06).
        private string brkselect1 = " SELECT AUDCLIENT2.U09DAT_U09 AUDITDATE, AUDCLIENT2.U09ACD_U09 ACCOUNTCODE, A.U10NAM_U10 ACCOUNTNAME, AUDCLIENT2.U09EXC_U09 EXCHANGECODE, AUDCLIENT2.U09BKT_U09 BOOKTYPE, AUDCLIENT2.U09FLD_U09 FIELDNAME, AUDCLIENT2.U09OLD_U09 OLDVALUE, AUDCLIENT2.U09NEW_U09 NEWVALUE, AUDCLIENT2.U09USR_U09 OPERATORCODE";
        private string brkfrom1 = " FROM";
        private string brkfrom3 = " INNER JOIN S";
        private string brkfrom4 = " ON S.U18SBR_U18 = A.U10SBR_U10";
        private string brkfrom5 = " AND S.U18FIR_U18 = A.U10FIR_U10";
        private string brkfrom6 = " INNER JOIN SH";
        private string brkfrom7 = " ON SH.U18FIR_U18H = S.U18FIR_U18";
        private string brkfrom8 = "";
        private string brkfrom9 = "";
        private string brkfrom10 = "";
        private string brkfrom11 = "";
        private string brkfrom13 = " U09 AUDCLIENT2";
        private string brkfrom15 = " AUDCLIENT2.U09ACD_U09 = A.U10ACD_U10";
        private string brkfrom16 = "";
        private string brkwhere4 = " AND AUDCLIENT2.U09SREF_U09 = 'U06'";
        private string brkwhere6 = "";
        private string brkwhere9 = "";
        private string brkwhere10 = "";
        private string brkwhere11 = "";
        private string brkwhere12 = " AND AUDCLIENT2.U09FIR_U09 = '";
        private string brkwhere1 = " AND TRUNC(AUDCLIENT2.U09DAT_U09) >= '";
        private string brkwhere2 = " AND TRUNC(AUDCLIENT2.U09DAT_U09) <= '";
        private string brksql1 = " ORDER BY AUDCLIENT2.U09DAT_U09, AUDCLIENT2.U09ACD_U09";

        // Names of the five tables of the DataSet.
        private string DtClient = "AUDITCLIENT";
        /// <summary>
        /// These are the names of the five DataSet tables; the column names inside them come from
        /// the SELECT aliases, such as AUDITDATE and ACCOUNTCODE.
        /// </summary>
        private string dtauditclientdet = "AUDITCLIENTDET";
        private string dtUpd1 = "AUDITUPD";
        private string dtaudclient1 = "AUDCLIENT1";
        private string dtaudclientbrok = "AUDCLIENTBROK";
    }
}
