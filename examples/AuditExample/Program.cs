// The short example: settings, connection, ldclasslibrary, getAuditLockTable over the dates given, then its rows and gcErrormessage.
using System;
using System.Data;
using System.Globalization;
using Oracle.ManagedDataAccess.Client;

class Program
{
    static int Main(string[] args)
    {
        // Both dates are required, while the firm and the operator list are optional; with fewer
        // than two arguments the run stops with exit code 1.
        if (args.Length < 2)
        {
            Console.WriteLine("usage: AuditExample yyyy-MM-dd yyyy-MM-dd [firm] [operator|operator...]");
            return 1;
        }
        string lcDataSource = Environment.GetEnvironmentVariable("AUDIT_DATA_SOURCE") ?? "localhost:5432/auditdb";
        string lcUser = Environment.GetEnvironmentVariable("AUDIT_USER") ?? "audit";
        string lcPassword = Environment.GetEnvironmentVariable("AUDIT_PASSWORD") ?? "audit";
        using var loConn = new OracleConnection("Data Source=" + lcDataSource + ";User Id=" + lcUser + ";Password=" + lcPassword + ";");
        loConn.Open();
        // The library object carries the already opened connection and the firm; without a third
        // argument the firm is "1".
        var loLdcommon = new Ldcommon.ldclasslibrary { gcConn = loConn, gcFirmnumber = args.Length > 2 ? args[2] : "1" };

        // ParseExact with the invariant culture accepts only the yyyy-MM-dd shape and throws
        // FormatException on anything else; without a fourth argument an empty operator list is
        // passed.
        DataTable loTable = new Auditreports.Audit().getAuditLockTable(DateTime.ParseExact(args[0], "yyyy-MM-dd", CultureInfo.InvariantCulture),
            DateTime.ParseExact(args[1], "yyyy-MM-dd", CultureInfo.InvariantCulture), args.Length > 3 ? args[3] : "", loLdcommon);
        if (loTable != null)
        {
            Console.WriteLine("CACCCODE | CACCNAME | USERNAME | LCKACC | LOCKTOOL | AUCTOOL | DMODIFIED");
            // Each row prints as its seven columns joined by " | "; a column name the table lacks
            // makes the DataRow indexer throw ArgumentException.
            foreach (DataRow loRow in loTable.Rows)
                Console.WriteLine(string.Join(" | ", loRow["CACCCODE"], loRow["CACCNAME"], loRow["USERNAME"], loRow["LCKACC"], loRow["LOCKTOOL"], loRow["AUCTOOL"], loRow["DMODIFIED"]));
        }
        // The message is printed on success and failure alike; a null table counts as failure and
        // gives exit code 1.
        Console.WriteLine(loLdcommon.gcErrormessage);
        return loTable == null ? 1 : 0;
    }
}
