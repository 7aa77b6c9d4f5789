// Stand-in for ODP.NET's OracleConnection: "Data Source=host[:port]/service;User Id=..;Password=.." opens a PostgreSQL (orafce) connection.
using System;
using System.Data;
using System.Data.Common;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleConnection : DbConnection
    {
        private string mcConnectionString = string.Empty;
        private string mcDataSource = string.Empty;
        private string mcUserId = string.Empty;
        private string mcPassword = string.Empty;
        internal NpgsqlConnection Npgsql;

        public OracleConnection() { }

        public OracleConnection(string connectionString)
        {
            ConnectionString = connectionString;
        }

        // As in ODP.NET, the password is left out once the connection is open.
        public override string ConnectionString
        {
            get { return State == ConnectionState.Open ? "Data Source=" + mcDataSource + ";User Id=" + mcUserId + ";" : mcConnectionString; }
            set
            {
                mcConnectionString = value ?? string.Empty;
                // Only Data Source, User Id and Password are read; keys such as Pooling or
                // Connection Timeout are ignored here, while ODP.NET applies them. A key missing
                // from a new string keeps its earlier value: setting a string without Password
                // leaves the old password in place.
                foreach (string lcPart in mcConnectionString.Split(';'))
                {
                    int lnEq = lcPart.IndexOf('=');
                    if (lnEq < 0) continue;
                    string lcKey = lcPart.Substring(0, lnEq).Trim().ToLowerInvariant();
                    string lcValue = lcPart.Substring(lnEq + 1).Trim();
                    if (lcKey == "data source") mcDataSource = lcValue;
                    else if (lcKey == "user id") mcUserId = lcValue;
                    else if (lcKey == "password") mcPassword = lcValue;
                }
            }
        }

        public override string Database => Npgsql?.Database ?? string.Empty;
        public override string DataSource => mcDataSource;
        public override string ServerVersion => Npgsql?.ServerVersion ?? string.Empty;
        public override ConnectionState State => Npgsql == null ? ConnectionState.Closed : Npgsql.State;

        // EZConnect host[:port]/service -> PostgreSQL host, port and database.
        public override void Open()
        {
            string lcHost = mcDataSource, lcDatabase = "auditdb";
            int lnSlash = lcHost.IndexOf('/');
            if (lnSlash >= 0) { lcDatabase = lcHost.Substring(lnSlash + 1); lcHost = lcHost.Substring(0, lnSlash); }
            // Without a /service part the database is auditdb, and without a port 5432 is used,
            // whereas ODP.NET's EZConnect defaults to port 1521.
            int lnPort = 5432, lnColon = lcHost.IndexOf(':');
            if (lnColon >= 0) { lnPort = int.Parse(lcHost.Substring(lnColon + 1)); lcHost = lcHost.Substring(0, lnColon); }
            var loBuilder = new NpgsqlConnectionStringBuilder { Host = lcHost, Port = lnPort, Database = lcDatabase, Username = mcUserId, Password = mcPassword };
            Npgsql?.Dispose();
            Npgsql = new NpgsqlConnection(loBuilder.ConnectionString);
            Npgsql.Open();
        }

        public override void Close() => Npgsql?.Close();

        public override void ChangeDatabase(string databaseName) => Npgsql.ChangeDatabase(databaseName);

        public new OracleTransaction BeginTransaction() => (OracleTransaction)BeginDbTransaction(IsolationLevel.ReadCommitted);

        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) => new OracleTransaction(this, Npgsql.BeginTransaction(isolationLevel));

        public new OracleCommand CreateCommand() => new OracleCommand(string.Empty, this);

        protected override DbCommand CreateDbCommand() => CreateCommand();

        protected override void Dispose(bool disposing)
        {
            if (disposing) { Npgsql?.Dispose(); Npgsql = null; }
            base.Dispose(disposing);
        }
    }

    public sealed class OracleTransaction : DbTransaction
    {
        private readonly OracleConnection moConnection;
        private readonly NpgsqlTransaction moTransaction;

        internal OracleTransaction(OracleConnection connection, NpgsqlTransaction transaction)
        {
            moConnection = connection;
            moTransaction = transaction;
        }

        public override IsolationLevel IsolationLevel => moTransaction.IsolationLevel;
        protected override DbConnection DbConnection => moConnection;
        public override void Commit() => moTransaction.Commit();
        public override void Rollback() => moTransaction.Rollback();

        protected override void Dispose(bool disposing)
        {
            if (disposing) moTransaction.Dispose();
            base.Dispose(disposing);
        }
    }
}
