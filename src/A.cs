// A.Msg: the messages, report codes, column names and SQL text of AuditBranchmismatchsave (Audit.BranchmismatchSave.cs).
namespace Auditreports
{
    /// <summary>
    /// A only nests Msg, and every member is a const, so C# copies each value into the calling
    /// assembly at compile time; changing one means rebuilding those callers too.
    /// </summary>
    public static class A
    {
        /// <summary>
        /// Msg holds only constant strings: message texts, DataTable filters and column names,
        /// Oracle bind names without their colon, and pieces of SQL that are joined by
        /// concatenation.
        /// </summary>
        public static class Msg
        {
            // messages
            public const string cMsglbldatabaseNotConnection = "Database connection is not open";
            public const string cMsglbl64bitEnvironment = "Run the application as a 64-bit process";
            public const string cMsglblXmlFilealert = "Xml file ";
            public const string cMsglblXmlFilealert1 = " not found";
            public const string cMsglblNorecords = "No records in the Xml file";
            public const string cMsgTransactionSucceeded = "Transaction Succeeded";
            public const string cMsgStaerrormsg = "Error :";
            public const string cMsgMethodNamealert = "Method Name :";
            public const string cMsgLineNumberalert = " Line Number :";
            /// <summary>
            /// This is a verbatim string, so the backslash stays in the text. Read as a regular
            /// expression, the \. matches a literal dot, and the whole piece matches a .cs file
            /// name followed by :line and a space.
            /// </summary>
            public const string cMsgLdcommonLdcommoncs = @"\.cs:line ";
            /// <summary>
            /// This is the marker .NET puts between a source file and its line number in
            /// stack-trace lines, here without the file extension the previous piece requires.
            /// </summary>
            public const string cMsgLineSmall = ":line ";
            public const string cMsgUserAbortion = "01";
            public const string cMsgNullValues = "";

            // the Xml file: its columns and sort
            public const string cMsgAuditReportcode = "REPORTCODE";
            /// <summary>
            /// Two names hold the same column, and the row filters below also spell REPORTCODE
            /// literally, so renaming the column means changing all of them.
            /// </summary>
            public const string cMsgActualcolumaCode = "REPORTCODE";
            public const string cMsgActualcolumaactdate = "ACTDATE";
            public const string cDiscription = "DESCRIPTION";
            public const string cMsgActualcolumaRefnumber = "REFNUMBER";
            /// <summary>
            /// This is written in the syntax DataView.Sort accepts: rows are ordered by report
            /// code, and by ACTDATE within one code.
            /// </summary>
            public const string cMsgBranchAuditsort = "REPORTCODE ASC, ACTDATE ASC";

            // columns of the lookups
            public const string cMsgActualcolumacount = "COUNT";
            /// <summary>
            /// These names match the aliases that the lookup queries below give their columns
            /// (SLNO, COUNT, DRCOUNT, CRCOUNT, VALUE); changing one side alone leaves the column
            /// unfound.
            /// </summary>
            public const string cMsgActualcolumaSlno = "SLNO";
            public const string cMsgActualcolumaDrcount = "DRCOUNT";
            public const string cMsgActualcolumaCrcount = "CRCOUNT";
            public const string cMsgActualcolumavalue = "VALUE";

            // bind names
            public const string cMsgActualrefnumber = "refnumber";
            /// <summary>
            /// Bind names lack the colon that the SQL text puts before each one; for example,
            /// refnumber appears as :refnumber in cMsgBmwhere and cMsgErrorlogvalues.
            /// </summary>
            public const string cMsgActualactdate = "actdate";
            public const string cMsgActualslno = "slno";
            public const string cMsgActualauditreportcode = "code";
            public const string cMsgActualdescription = "description";
            /// <summary>
            /// In the SQL here, type, value and meta appear only in the BM03 insert, where they
            /// carry the voucher number, the branch and the date text.
            /// </summary>
            public const string cMsgActualtype = "type";
            public const string cMsgActualmeta = "meta";
            public const string cMsgActualvalue = "value";

            // the 13 reports handed to the ErrorlogApplication* workers: row filter, table name, thread name (= report code)
            public const string cMsgDuplicatesVouchersreportcode = "REPORTCODE = 'DUPV'";
            /// <summary>
            /// Each report has three constants in a fixed order: a filter in DataTable expression
            /// syntax (column, =, quoted literal) that picks its rows, the name of the table those
            /// rows go to, and a thread name equal to the code inside the filter.
            /// </summary>
            public const string cMsgDuplicateVouchersTable = "DuplicateVouchers";
            /// <summary>
            /// The thread name doubles as the result-table suffix: cMsgBminsertinto + DUPV +
            /// cMsgErrorlogvalues reads INSERT INTO TBM_DUPV (CREPORTCODE, CDESCRIPTION,
            /// CREFNUMBER, DACTDATE) VALUES (:code, :description, :refnumber, TO_DATE(:actdate,
            /// 'DD/MM/YYYY')). Since actdate is bound as text and read day first, a month-first
            /// value either fails or lands on another date.
            /// </summary>
            public const string cMsgDuplicateVouchersThread = "DUPV";
            public const string cMsgDuplicateAppvouchersreportcode = "REPORTCODE = 'DUPA'";
            public const string cMsgDuplicateappVouchersTable = "DuplicateappVouchers";
            public const string cMsgDuplicateappVouchersThread = "DUPA";
            public const string cMsgNoauditDocsreportcode = "REPORTCODE = 'NADC'";
            public const string cMsgNoAuditDocsTable = "NoAuditDocs";
            public const string cMsgNoAuditDocsThread = "NADC";
            public const string cMsgNoauditrvouchreportcode = "REPORTCODE = 'NADV'";
            public const string cMsgNoAuditDocsvouvTable = "NoAuditDocsvouv";
            public const string cMsgNoAuditDocsvouvThread = "NADV";
            public const string cMsgDivertedbanktransactionsreportcode = "REPORTCODE = 'DBTR'";
            public const string cMsgDivertedbanktransactionsTable = "Divertedbanktransactions";
            public const string cMsgDivertedbanktransactionsThread = "DBTR";
            public const string cMsgAlertMeritreportcode = "REPORTCODE = 'ALMR'";
            public const string cMsgAlertMeritTable = "AlertMerit";
            public const string cMsgAlertMeritThread = "ALMR";
            public const string cMsgDuplicateDocnoreportcode = "REPORTCODE = 'DUPD'";
            public const string cMsgDuplciateDocnoTable = "DuplicateDocno";
            public const string cMsgDuplicateDocnoThread = "DUPD";
            public const string cMsgUnaudavconozerosreportcode = "REPORTCODE = 'UAVZ'";
            public const string cMsgUnauditdavconozerosTable = "Unauditdavconozeros";
            public const string cMsgUnauditdavconozerosThread = "UAVZ";
            public const string cMsgBSANotinBSApplicationreportcode = "REPORTCODE = 'BSNA'";
            public const string cMsgBSANotinBSApplicationTable = "BSANotinBSApplication";
            public const string cMsgBSANotinBSApplicationThread = "BSNA";
            public const string cMsgPVouchersnotinbsareportcode = "REPORTCODE = 'PVNB'";
            public const string cMsgPVouchersnotinbsaTable = "PVouchersnotinbsa";
            public const string cMsgPVouchersnotinbsaThread = "PVNB";
            public const string cMsgRVouchersnotinbsareportcode = "REPORTCODE = 'RVNB'";
            public const string cMsgRVouchersnotinbsaTable = "RVouchersnotinbsa";
            public const string cMsgRVouchersnotinbsaThread = "RVNB";
            public const string cMsgJVouchersnotinbsareportcode = "REPORTCODE = 'JVNB'";
            public const string cMsgJVouchersnotinbsaTable = "JVouchersnotinbsa";
            public const string cMsgJVouchersnotinbsaThread = "JVNB";
            public const string cMsgBVouchersnotinbsareportcode = "REPORTCODE = 'BVNB'";
            public const string cMsgBVouchersnotinbsaTable = "BVouchersnotinbsa";
            public const string cMsgBVouchersnotinbsaThread = "BVNB";
            // what a worker inserts after cMsgBminsertinto + its report code
            public const string cMsgErrorlogvalues = " (CREPORTCODE, CDESCRIPTION, CREFNUMBER, DACTDATE) VALUES (:code, :description, :refnumber, TO_DATE(:actdate, 'DD/MM/YYYY'))";

            // the five branch-mismatch reports
            public const string cMsgBranchmismatchreportcodes = "REPORTCODE IN ('BM01', 'BM02', 'BM03', 'BM04', 'BM05')";
            /// <summary>
            /// The IN list names all five BM codes at once, so a single filter takes every
            /// branch-mismatch row into the one Branchmismatch table, unlike the thirteen reports
            /// above, which each get their own table.
            /// </summary>
            public const string cMsgBranchmismatchTable = "Branchmismatch";
            /// <summary>
            /// BM01 to BM05 feed TBM_BM01 to TBM_BM05, which the last five DELETEs below empty.
            /// </summary>
            public const string cMsgBmcode1 = "BM01";
            public const string cMsgBmcode2 = "BM02";
            public const string cMsgBmcode3 = "BM03";
            public const string cMsgBmcode4 = "BM04";
            public const string cMsgBmcode5 = "BM05";

            // clearing the result tables
            public const string cMsgBranchdelete01 = "DELETE FROM TBM_DUPV";
            /// <summary>
            /// Each DELETE has no WHERE, so every row goes. The first thirteen follow the report
            /// order above and the last five follow the BM codes, 18 tables in all, matching the
            /// tables the inserts write to.
            /// </summary>
            public const string cMsgBranchdelete02 = "DELETE FROM TBM_DUPA";
            public const string cMsgBranchdelete03 = "DELETE FROM TBM_NADC";
            public const string cMsgBranchdelete04 = "DELETE FROM TBM_NADV";
            public const string cMsgBranchdelete05 = "DELETE FROM TBM_DBTR";
            public const string cMsgBranchdelete06 = "DELETE FROM TBM_ALMR";
            public const string cMsgBranchdelete07 = "DELETE FROM TBM_DUPD";
            public const string cMsgBranchdelete08 = "DELETE FROM TBM_UAVZ";
            public const string cMsgBranchdelete09 = "DELETE FROM TBM_BSNA";
            public const string cMsgBranchdelete10 = "DELETE FROM TBM_PVNB";
            public const string cMsgBranchdelete11 = "DELETE FROM TBM_RVNB";
            public const string cMsgBranchdelete12 = "DELETE FROM TBM_JVNB";
            public const string cMsgBranchdelete13 = "DELETE FROM TBM_BVNB";
            public const string cMsgBranchdelete14 = "DELETE FROM TBM_BM01";
            public const string cMsgBranchdelete15 = "DELETE FROM TBM_BM02";
            public const string cMsgBranchdelete16 = "DELETE FROM TBM_BM03";
            public const string cMsgBranchdelete17 = "DELETE FROM TBM_BM04";
            public const string cMsgBranchdelete18 = "DELETE FROM TBM_BM05";

            // INSERT ... SELECT into TBM_<report code>; the code is the alias of the table read
            public const string cMsgBminsertinto = "INSERT INTO TBM_";
            /// <summary>
            /// The pieces fit together as cMsgBminsertinto + code + columns + cMsgBmselect + code +
            /// cMsgBmfrom + code + cMsgBmwhere + cMsgBmand + code + condition. For BM01 this gives
            /// INSERT INTO TBM_BM01 (...) SELECT CAST(:code AS VARCHAR(4)), CAST(:description AS
            /// VARCHAR(4)), BM01.CVOUCHERNO, CSLNO, CBRANCHCODE, DVOUDATE FROM TVOUCHER BM01 WHERE
            /// CVOUCHERNO = :refnumber AND BM01.DVOUDATE = TO_DATE(:actdate, 'DD/MM/YYYY') AND
            /// CDRCR = 'D' AND CBRANCHCODE &lt;&gt; :description.
            /// </summary>
            public const string cMsgBmcode1columns = " (CREPORTCODE, CDESCRIPTION, CREFNUMBER, CSLNO, CBRANCHCODE, DACTDATE)";
            /// <summary>
            /// The four column lists are identical text, so each SELECT has to yield the same six
            /// values in this order.
            /// </summary>
            public const string cMsgBmcode2columns = " (CREPORTCODE, CDESCRIPTION, CREFNUMBER, CSLNO, CBRANCHCODE, DACTDATE)";
            public const string cMsgBmcode3columns = " (CREPORTCODE, CDESCRIPTION, CREFNUMBER, CSLNO, CBRANCHCODE, DACTDATE)";
            public const string cMsgBmalertcolumns = " (CREPORTCODE, CDESCRIPTION, CREFNUMBER, CSLNO, CBRANCHCODE, DACTDATE)";
            /// <summary>
            /// The description bind holds the file's branch: it is written to CDESCRIPTION and
            /// compared with CBRANCHCODE in the conditions. The final updates read CDESCRIPTION
            /// back as the branch to set, so it has to keep the branch code.
            /// </summary>
            public const string cMsgBmselect = " SELECT CAST(:code AS VARCHAR(4)), CAST(:description AS VARCHAR(4)), ";
            public const string cMsgBmfrom = ".CVOUCHERNO, CSLNO, CBRANCHCODE, DVOUDATE FROM TVOUCHER ";
            public const string cMsgBmwhere = " WHERE CVOUCHERNO = :refnumber";
            public const string cMsgBmand = " AND ";
            // code1: debit lines of the voucher on another branch than the file's; code2: credit lines
            public const string cMsgBmcode1condition = ".DVOUDATE = TO_DATE(:actdate, 'DD/MM/YYYY') AND CDRCR = 'D' AND CBRANCHCODE <> :description";
            /// <summary>
            /// The two conditions are the same text except for 'D' and 'C', so a change to one
            /// belongs in both.
            /// </summary>
            public const string cMsgBmcode2condition = ".DVOUDATE = TO_DATE(:actdate, 'DD/MM/YYYY') AND CDRCR = 'C' AND CBRANCHCODE <> :description";
            // code3: the voucher's lines that are on the file's branch
            public const string cMsgBmcode3from = ".CVOUCHERNO, CSLNO, CBRANCHCODE, DVOUDATE FROM TVOUCHER ";
            public const string cMsgBmcode3where = " WHERE CVOUCHERNO = :refnumber";
            public const string cMsgBmcode3condition = ".DVOUDATE = TO_DATE(:actdate, 'DD/MM/YYYY') AND CBRANCHCODE = :description";
            // code3: a branch the voucher has besides the file's
            public const string cMsgBmcode3bind1 = "INSERT INTO TBM_BM03 (CREPORTCODE, CREFNUMBER, CBRANCHCODE, DACTDATE)";
            public const string cMsgBmcode3bind2 = " VALUES ('BM03', :type, :value,";
            public const string cMsgBmcode3bind3 = " TO_DATE(:meta,";
            public const string cMsgBmcode3bind4 = " 'DD/MM/YYYY'))";
            public const string cMsgBmcode3bindfinal1 = "INSERT INTO TBM_BM03 (CREPORTCODE, CREFNUMBER, CBRANCHCODE, DACTDATE)";
            public const string cMsgBmcode3bindfinal2 = " VALUES ('BM03', :type, :value, TO_DATE(:meta, 'DD/MM/YYYY'))";
            // code4: the document lines (TDOCVOU) of the slno on another branch; code5: the voucher lines
            public const string cMsgBmalertfrom = ".CVOUCHERNO, CSLNO, CBRANCHCODE, DVOUDATE FROM TDOCVOU BM04 WHERE CVOUCHERNO = :refnumber";
            public const string cMsgBmcode5where = " WHERE CVOUCHERNO = :refnumber AND CBRANCHCODE <> :description";
            public const string cMsgBmalertwhere = ".CSLNO = :slno";
            public const string cMsgBmalertcondition = ".CBRANCHCODE <> :description";
            /// <summary>
            /// The financial year follows this piece as literal text rather than as a bind.
            /// </summary>
            public const string cMsgBmalertyear = ".NFINANCIALYEAR = ";
            // then into TBM_JVNB the voucher lines on another branch, into TBM_BVNB those whose document line is on another branch
            public const string cMsgBmalertjoin = " AND ";
            /// <summary>
            /// The two date conditions are the same text, each placed after an alias, as in
            /// BM05.DVOUDATE = TO_DATE(:actdate, 'DD/MM/YYYY').
            /// </summary>
            public const string cMsgBmalertjoincondition = ".DVOUDATE = TO_DATE(:actdate, 'DD/MM/YYYY')";
            public const string cMsgBmcode5joincondition = ".DVOUDATE = TO_DATE(:actdate, 'DD/MM/YYYY')";
            public const string cMsgBmalertvouchercondition = " AND CBRANCHCODE <> :description";
            public const string cMsgBmalertdocvoucondition = " AND EXISTS (SELECT 1 FROM TDOCVOU D WHERE D.CSLNO = :slno AND D.CBRANCHCODE <> :description)";
            /// <summary>
            /// These are four identical pieces for the year, and each is followed by the year as
            /// text.
            /// </summary>
            public const string cMsgBmalertvoucheryear = " AND NFINANCIALYEAR = ";
            public const string cMsgBmcode5voucheryear = " AND NFINANCIALYEAR = ";
            public const string cMsgBmalertdocvouyear = " AND NFINANCIALYEAR = ";
            public const string cMsgBmcode5docvouyear = " AND NFINANCIALYEAR = ";
            /// <summary>
            /// This closes a quoted literal opened by a piece ending in a quote: cMsgBmcode3qry5 +
            /// V1 + cMsgBmvalueend gives AND V.CVOUCHERNO = 'V1'.
            /// </summary>
            public const string cMsgBmvalueend = "'";

            // code3 lookup: the branches, other than the file's, that the voucher has on that date
            public const string cMsgBmcode3qry1 = "SELECT DISTINCT V.CBRANCHCODE AS VALUE";
            public const string cMsgBmcode3qry2 = " FROM TVOUCHER V";
            public const string cMsgBmcode3qry3 = " WHERE V.CBRANCHCODE IS NOT NULL";
            public const string cMsgBmcode3qry4 = "";
            public const string cMsgBmcode3qry5 = " AND V.CVOUCHERNO = '";
            /// <summary>
            /// The date is compared as text after TO_CHAR, which writes leading zeros, so a value
            /// with a one-digit day or month matches no row.
            /// </summary>
            public const string cMsgBmcode3qry6 = " AND TO_CHAR(V.DVOUDATE, 'DD/MM/YYYY') = '";
            public const string cMsgBmcode3qry7 = " AND V.CBRANCHCODE <> '";
            // code4 lookup: the document lines of the date whose voucher line is on another branch, and how many lines the date has
            public const string cMsgBmcode4qry01 = "SELECT D.CSLNO AS SLNO,";
            public const string cMsgBmcode4qry02 = " D.NCOUNT AS COUNT";
            public const string cMsgBmcode4qry03 = "";
            public const string cMsgBmcode4qry04 = "";
            public const string cMsgBmcode4qry05 = "";
            public const string cMsgBmcode4qry06 = "";
            public const string cMsgBmcode4qry07 = "";
            public const string cMsgBmcode4qry08 = " FROM (SELECT X.CSLNO, X.CBRANCHCODE,";
            /// <summary>
            /// COUNT(*) OVER () is taken inside the inner select, before the outer EXISTS filters
            /// anything, so it counts all document lines of the firm, year and date. With 5 such
            /// lines, of which 2 mismatch, 2 rows come back, each with COUNT 5; with no mismatch,
            /// no row comes back at all.
            /// </summary>
            public const string cMsgBmcode4qry09 = " COUNT(*) OVER () AS NCOUNT";
            public const string cMsgBmcode4qry10 = " FROM TDOCVOU X";
            public const string cMsgBmcode4qry11 = "";
            public const string cMsgBmcode4qry12 = "";
            public const string cMsgBmcode4qry13 = "";
            public const string cMsgBmcode4qry14 = "";
            public const string cMsgBmcode4qry15 = "";
            public const string cMsgBmcode4qry16 = "";
            public const string cMsgBmcode4qry17 = "";
            public const string cMsgBmcode4qry18 = " WHERE";
            public const string cMsgBmcode4qry19 = "";
            public const string cMsgBmcode4qry20 = "";
            public const string cMsgBmcode4qry21 = "";
            public const string cMsgBmcode4qry22 = "";
            public const string cMsgBmcode4qry23 = "";
            public const string cMsgBmcode4qry24 = "";
            public const string cMsgBmcode4qry25 = " X.CFIRMNUMBER = '";
            public const string cMsgBmcode4qry26 = "";
            public const string cMsgBmcode4qry27 = "";
            public const string cMsgBmcode4qry28 = "";
            public const string cMsgBmcode4qry29 = "";
            public const string cMsgBmcode4qry30 = "";
            public const string cMsgBmcode4qry31 = "";
            public const string cMsgBmcode4qry32 = "";
            public const string cMsgBmcode4qry33 = "";
            public const string cMsgBmcode4qry34 = "";
            public const string cMsgBmcode4qry35 = "";
            public const string cMsgBmcode4qry36 = "";
            public const string cMsgBmcode4qry37 = "";
            public const string cMsgBmcode4qry38 = "";
            public const string cMsgBmcode4qry39 = " AND X.NFINANCIALYEAR = ";
            public const string cMsgBmcode4qry40 = " AND X.DVOUDATE = TO_DATE('";
            public const string cMsgBmcode4qry41 = "', 'DD/MM/YYYY')) D";
            public const string cMsgBmcode4qry42 = "";
            public const string cMsgBmcode4qry43 = " WHERE EXISTS (SELECT 1";
            public const string cMsgBmcode4qry44 = "";
            public const string cMsgBmcode4qry45 = " FROM TVOUCHER V";
            public const string cMsgBmcode4qry46 = "";
            public const string cMsgBmcode4qry47 = "";
            public const string cMsgBmcode4qry48 = " WHERE V.CFIRMNUMBER = '";
            public const string cMsgBmcode4qry49 = " AND V.NFINANCIALYEAR = ";
            /// <summary>
            /// EXISTS keeps a document line when some voucher line of the given firm and year with
            /// the same slno sits on a different branch; several such voucher lines still yield the
            /// document line once.
            /// </summary>
            public const string cMsgBmcode4qry50 = " AND V.CSLNO = D.CSLNO";
            public const string cMsgBmcode4qry51 = " AND V.CBRANCHCODE <> D.CBRANCHCODE)";
            public const string cMsgBmcode4qry52 = "";
            public const string cMsgBmcode4qry53 = "";
            public const string cMsgBmcode4qry54 = "";
            public const string cMsgBmcode4qry55 = "";
            public const string cMsgBmcode4qry56 = "";
            public const string cMsgBmcode4qry57 = "";
            public const string cMsgBmcode4qry58 = "";
            public const string cMsgBmcode4qry59 = "";
            public const string cMsgBmcode4qry60 = "";
            public const string cMsgBmcode4qry61 = "";
            public const string cMsgBmcode4qry62 = "";
            public const string cMsgBmcode4qry63 = "";
            public const string cMsgBmcode4qry64 = "";
            public const string cMsgBmcode4qry65 = "";
            public const string cMsgBmcode4qry66 = "";
            public const string cMsgBmcode4qry67 = "";
            public const string cMsgBmcode4qry68 = "";
            public const string cMsgBmcode4qry69 = "";
            public const string cMsgBmcode4qry70 = "";
            public const string cMsgBmcode4qry71 = "";
            public const string cMsgBmcode4qry72 = "";
            public const string cMsgBmcode4qry73 = "";
            public const string cMsgBmcode4qry74 = "";
            public const string cMsgBmcode4qry75 = "";
            public const string cMsgBmcode4qry76 = "";
            public const string cMsgBmcode4qry77 = "";
            public const string cMsgBmcode4qry78 = "";
            public const string cMsgBmcode4qry79 = "";
            public const string cMsgBmcode4qry80 = "";
            public const string cMsgBmcode4qry81 = " ORDER BY D.CSLNO";
            // code5 lookup: the voucher lines of the date, how many have a document line on another branch, and the debit/credit lines of each voucher
            public const string cMsgBmcode5qry01 = "SELECT V.CSLNO AS SLNO,";
            /// <summary>
            /// COUNT(D.CSLNO) skips the nulls the outer join leaves, so it counts only rows that
            /// found a document line on another branch. It counts over the whole result, so every
            /// row carries the same number.
            /// </summary>
            public const string cMsgBmcode5qry02 = " COUNT(D.CSLNO) OVER () AS COUNT,";
            public const string cMsgBmcode5qry03 = "";
            public const string cMsgBmcode5qry04 = "";
            public const string cMsgBmcode5qry05 = "";
            /// <summary>
            /// Both sums are per voucher: a voucher with two debit lines and one credit line gives
            /// DRCOUNT 2 and CRCOUNT 1 on each of its rows. A voucher line joined to two document
            /// lines appears twice and is summed twice.
            /// </summary>
            public const string cMsgBmcode5qry06 = " SUM(CASE WHEN V.CDRCR = 'D' THEN 1 ELSE 0 END) OVER (PARTITION BY V.CVOUCHERNO) AS DRCOUNT,";
            public const string cMsgBmcode5qry07 = "";
            public const string cMsgBmcode5qry08 = " SUM(CASE WHEN V.CDRCR = 'C' THEN 1 ELSE 0 END) OVER (PARTITION BY V.CVOUCHERNO) AS CRCOUNT";
            public const string cMsgBmcode5qry09 = "";
            public const string cMsgBmcode5qry10 = " FROM (SELECT X.CSLNO, X.CVOUCHERNO, X.CDRCR, X.CBRANCHCODE";
            public const string cMsgBmcode5qry11 = " FROM TVOUCHER X";
            public const string cMsgBmcode5qry12 = "";
            public const string cMsgBmcode5qry13 = "";
            public const string cMsgBmcode5qry14 = "";
            public const string cMsgBmcode5qry15 = "";
            public const string cMsgBmcode5qry16 = "";
            public const string cMsgBmcode5qry17 = "";
            public const string cMsgBmcode5qry18 = " WHERE";
            public const string cMsgBmcode5qry19 = "";
            public const string cMsgBmcode5qry20 = "";
            public const string cMsgBmcode5qry21 = "";
            public const string cMsgBmcode5qry22 = "";
            public const string cMsgBmcode5qry23 = "";
            public const string cMsgBmcode5qry24 = " X.CFIRMNUMBER = '";
            public const string cMsgBmcode5qry25 = " AND X.NFINANCIALYEAR = ";
            public const string cMsgBmcode5qry26 = "";
            public const string cMsgBmcode5qry27 = "";
            public const string cMsgBmcode5qry28 = "";
            public const string cMsgBmcode5qry29 = "";
            public const string cMsgBmcode5qry30 = "";
            public const string cMsgBmcode5qry31 = "";
            public const string cMsgBmcode5qry32 = "";
            public const string cMsgBmcode5qry33 = "";
            public const string cMsgBmcode5qry34 = "";
            public const string cMsgBmcode5qry35 = "";
            public const string cMsgBmcode5qry36 = "";
            public const string cMsgBmcode5qry37 = "";
            public const string cMsgBmcode5qry38 = "";
            public const string cMsgBmcode5qry39 = " AND X.DVOUDATE = TO_DATE('";
            public const string cMsgBmcode5qry40 = "', 'DD/MM/YYYY')) V";
            /// <summary>
            /// The outer join keeps voucher lines that have no such document line, with their D
            /// columns null, so every voucher line of the date appears at least once.
            /// </summary>
            public const string cMsgBmcode5qry41 = " LEFT OUTER JOIN TDOCVOU D";
            public const string cMsgBmcode5qry42 = " ON D.CSLNO = V.CSLNO";
            public const string cMsgBmcode5qry43 = " AND D.CBRANCHCODE <> V.CBRANCHCODE";
            /// <summary>
            /// The year appended after this piece is followed only by the ORDER BY, so it is the
            /// last condition of the ON clause.
            /// </summary>
            public const string cMsgBmcode5qry44 = " AND D.NFINANCIALYEAR = ";
            public const string cMsgBmcode5qry45 = "";
            public const string cMsgBmcode5qry46 = "";
            public const string cMsgBmcode5qry47 = "";
            public const string cMsgBmcode5qry48 = "";
            public const string cMsgBmcode5qry49 = "";
            public const string cMsgBmcode5qry50 = "";
            public const string cMsgBmcode5qry51 = "";
            public const string cMsgBmcode5qry52 = "";
            public const string cMsgBmcode5qry53 = "";
            public const string cMsgBmcode5qry54 = "";
            public const string cMsgBmcode5qry55 = "";
            public const string cMsgBmcode5qry56 = "";
            public const string cMsgBmcode5qry57 = "";
            public const string cMsgBmcode5qry58 = "";
            public const string cMsgBmcode5qry59 = "";
            public const string cMsgBmcode5qry60 = "";
            public const string cMsgBmcode5qry61 = "";
            public const string cMsgBmcode5qry62 = "";
            public const string cMsgBmcode5qry63 = "";
            public const string cMsgBmcode5qry64 = "";
            public const string cMsgBmcode5qry65 = "";
            public const string cMsgBmcode5qry66 = "";
            public const string cMsgBmcode5qry67 = "";
            public const string cMsgBmcode5qry68 = "";
            public const string cMsgBmcode5qry69 = "";
            public const string cMsgBmcode5qry70 = "";
            public const string cMsgBmcode5qry71 = "";
            public const string cMsgBmcode5qry72 = "";
            public const string cMsgBmcode5qry73 = "";
            public const string cMsgBmcode5qry74 = "";
            public const string cMsgBmcode5qry75 = "";
            public const string cMsgBmcode5qry76 = "";
            public const string cMsgBmcode5qry77 = "";
            public const string cMsgBmcode5qry78 = "";
            public const string cMsgBmcode5qry79 = "";
            public const string cMsgBmcode5qry80 = "";
            public const string cMsgBmcode5qry81 = "";
            public const string cMsgBmcode5qry82 = "";
            public const string cMsgBmcode5qry83 = " ORDER BY V.CSLNO";

            // finals: with the voucher trigger off, the missing document lines, the file's branch on the mismatched lines, the report code on the vouchers
            public const string cMsgDisableTrigger = "ALTER TABLE TVOUCHER DISABLE ALL TRIGGERS";
            /// <summary>
            /// This copies from TVOUCHER the lines of vouchers listed in TBM_NADV whose slno has no
            /// TDOCVOU line yet, taking firm, year, voucher, date, slno and branch from the voucher
            /// line. NOT EXISTS matches on slno alone, so a second run adds nothing.
            /// </summary>
            public const string cMsgnsertdocvou = "INSERT INTO TDOCVOU (CFIRMNUMBER, NFINANCIALYEAR, CVOUCHERNO, DVOUDATE, CSLNO, CBRANCHCODE) SELECT V.CFIRMNUMBER, V.NFINANCIALYEAR, V.CVOUCHERNO, V.DVOUDATE, V.CSLNO, V.CBRANCHCODE FROM TVOUCHER V WHERE V.CVOUCHERNO IN (SELECT CREFNUMBER FROM TBM_NADV) AND NOT EXISTS (SELECT 1 FROM TDOCVOU D WHERE D.CSLNO = V.CSLNO)";
            /// <summary>
            /// The WHERE IN limits the update to slnos found in TBM_BM01 or TBM_BM02, so the
            /// subquery finds at least one row for each updated line. MAX picks one value when an
            /// slno has several: B1 and B2 give B2.
            /// </summary>
            public const string cMsgBranchfinal03 = "UPDATE TVOUCHER V SET CBRANCHCODE = (SELECT MAX(B.CDESCRIPTION) FROM (SELECT CSLNO, CDESCRIPTION FROM TBM_BM01 UNION ALL SELECT CSLNO, CDESCRIPTION FROM TBM_BM02) B WHERE B.CSLNO = V.CSLNO) WHERE V.CSLNO IN (SELECT CSLNO FROM TBM_BM01 UNION ALL SELECT CSLNO FROM TBM_BM02)";
            /// <summary>
            /// These updates have the same form as the BM01/BM02 update, each reading a single
            /// table: BM05, then JVNB and BVNB, and finally TDOCVOU from BM04.
            /// </summary>
            public const string cMsgBranchfinal04 = "UPDATE TVOUCHER V SET CBRANCHCODE = (SELECT MAX(B.CDESCRIPTION) FROM TBM_BM05 B WHERE B.CSLNO = V.CSLNO) WHERE V.CSLNO IN (SELECT CSLNO FROM TBM_BM05)";
            public const string cMsgBranchfinal05 = "UPDATE TVOUCHER V SET CBRANCHCODE = (SELECT MAX(B.CDESCRIPTION) FROM TBM_JVNB B WHERE B.CSLNO = V.CSLNO) WHERE V.CSLNO IN (SELECT CSLNO FROM TBM_JVNB)";
            public const string cMsgBranchfinal06 = "UPDATE TVOUCHER V SET CBRANCHCODE = (SELECT MAX(B.CDESCRIPTION) FROM TBM_BVNB B WHERE B.CSLNO = V.CSLNO) WHERE V.CSLNO IN (SELECT CSLNO FROM TBM_BVNB)";
            public const string cMsgBranchfinal07 = "UPDATE TDOCVOU D SET CBRANCHCODE = (SELECT MAX(B.CDESCRIPTION) FROM TBM_BM04 B WHERE B.CSLNO = D.CSLNO) WHERE D.CSLNO IN (SELECT CSLNO FROM TBM_BM04)";
            /// <summary>
            /// Each of these ten updates marks the vouchers listed in one result table, and a
            /// voucher listed in several keeps the code of whichever update runs last. NADV, JVNB,
            /// BVNB and the BM tables set no CAUDITCODE here.
            /// </summary>
            public const string cMsgBranchfinal08 = "UPDATE TVOUCHER SET CAUDITCODE = 'DUPV' WHERE CVOUCHERNO IN (SELECT CREFNUMBER FROM TBM_DUPV)";
            public const string cMsgBranchfinal09 = "UPDATE TVOUCHER SET CAUDITCODE = 'DUPA' WHERE CVOUCHERNO IN (SELECT CREFNUMBER FROM TBM_DUPA)";
            public const string cMsgBranchfinal10 = "UPDATE TVOUCHER SET CAUDITCODE = 'NADC' WHERE CVOUCHERNO IN (SELECT CREFNUMBER FROM TBM_NADC)";
            public const string cMsgBranchfinal11 = "UPDATE TVOUCHER SET CAUDITCODE = 'DBTR' WHERE CVOUCHERNO IN (SELECT CREFNUMBER FROM TBM_DBTR)";
            public const string cMsgBranchfinal12 = "UPDATE TVOUCHER SET CAUDITCODE = 'ALMR' WHERE CVOUCHERNO IN (SELECT CREFNUMBER FROM TBM_ALMR)";
            public const string cMsgBranchfinal13 = "UPDATE TVOUCHER SET CAUDITCODE = 'DUPD' WHERE CVOUCHERNO IN (SELECT CREFNUMBER FROM TBM_DUPD)";
            public const string cMsgBranchfinal14 = "UPDATE TVOUCHER SET CAUDITCODE = 'UAVZ' WHERE CVOUCHERNO IN (SELECT CREFNUMBER FROM TBM_UAVZ)";
            public const string cMsgBranchfinal15 = "UPDATE TVOUCHER SET CAUDITCODE = 'BSNA' WHERE CVOUCHERNO IN (SELECT CREFNUMBER FROM TBM_BSNA)";
            public const string cMsgBranchfinal16 = "UPDATE TVOUCHER SET CAUDITCODE = 'PVNB' WHERE CVOUCHERNO IN (SELECT CREFNUMBER FROM TBM_PVNB)";
            public const string cMsgBranchfinal17 = "UPDATE TVOUCHER SET CAUDITCODE = 'RVNB' WHERE CVOUCHERNO IN (SELECT CREFNUMBER FROM TBM_RVNB)";
            /// <summary>
            /// The table's triggers stay off until this runs, and it is the only statement in Msg
            /// that turns them back on.
            /// </summary>
            public const string cMsgEnabelTrigger = "ALTER TABLE TVOUCHER ENABLE ALL TRIGGERS";
        }
    }
}
