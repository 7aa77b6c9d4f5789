// Stand-in for ODP.NET's OracleCommand: translates the Oracle SQL, binds by position or by name, runs it on PostgreSQL.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Npgsql;
using NpgsqlTypes;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleCommand : DbCommand
    {
        private readonly OracleParameterCollection moParameters = new OracleParameterCollection();

        public OracleCommand() { }

        public OracleCommand(string commandText, OracleConnection connection)
        {
            CommandText = commandText;
            Connection = connection;
        }

        public bool BindByName { get; set; }
        public int ArrayBindCount { get; set; }
        public override string CommandText { get; set; } = string.Empty;
        /// <summary>
        /// The value is stored but never handed to the PostgreSQL command, so it has no effect
        /// here, while ODP.NET times the command out by it and defaults it to 0, meaning no limit.
        /// </summary>
        public override int CommandTimeout { get; set; } = 30;
        public override CommandType CommandType { get; set; } = CommandType.Text;
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public new OracleConnection Connection { get; set; }
        public new OracleParameterCollection Parameters => moParameters;
        public new OracleTransaction Transaction { get; set; }
        protected override DbConnection DbConnection { get => Connection; set => Connection = (OracleConnection)value; }
        protected override DbParameterCollection DbParameterCollection => moParameters;
        protected override DbTransaction DbTransaction { get => Transaction; set => Transaction = (OracleTransaction)value; }

        /// <summary>
        /// Does nothing here, while ODP.NET tries to cancel the command running on the connection.
        /// </summary>
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() => new OracleParameter();

        // ArrayBindCount n runs the statement once per array element.
        public override int ExecuteNonQuery()
        {
            if (ArrayBindCount <= 0)
                using (NpgsqlCommand loCommand = Build(-1)) return loCommand.ExecuteNonQuery();
            int lnRows = 0;
            for (int lnRow = 0; lnRow < ArrayBindCount; lnRow++)
                using (NpgsqlCommand loCommand = Build(lnRow)) lnRows += loCommand.ExecuteNonQuery();
            return lnRows;
        }

        public override object ExecuteScalar()
        {
            using (NpgsqlCommand loCommand = Build(-1)) return loCommand.ExecuteScalar();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            List<KeyValuePair<string, string>> laCursors = OracleSqlTranslator.CursorBlock(CommandText);
            if (laCursors != null) return OpenCursors(laCursors, behavior);
            NpgsqlCommand loCommand = Build(-1);
            return new OracleDataReader(loCommand.ExecuteReader(behavior), loCommand);
        }

        // A PL/SQL block: every cursor is opened, and the reader is the one of the first RefCursor output parameter, as Fill reads it.
        private DbDataReader OpenCursors(List<KeyValuePair<string, string>> taCursors, CommandBehavior behavior)
        {
            int lnFirst = -1;
            for (int lnIndex = 0; lnIndex < moParameters.Count && lnFirst < 0; lnIndex++)
                if (moParameters[lnIndex].OracleDbType == OracleDbType.RefCursor && moParameters[lnIndex].Direction != ParameterDirection.Input) lnFirst = lnIndex;
            if (lnFirst < 0 || taCursors.Count < moParameters.Count) throw new InvalidOperationException("ORA-01008: not all variables bound");
            string lcFirst = BindByName ? taCursors.Find(c => OracleParameterCollection.Normalize(c.Key) == OracleParameterCollection.Normalize(moParameters[lnFirst].ParameterName)).Value
                : taCursors[lnFirst].Value;
            // The other cursor blocks are run and their rows dropped, and no output parameter gets
            // a value, whereas ODP.NET sets each RefCursor output parameter's Value to a cursor.
            foreach (KeyValuePair<string, string> loCursor in taCursors)
                if (loCursor.Value != lcFirst) new OracleCommand(loCursor.Value, Connection).ExecuteNonQuery();
            return new OracleCommand(lcFirst, Connection).ExecuteReader(behavior);
        }

        private NpgsqlCommand Build(int tnArrayIndex)
        {
            if (Connection == null || Connection.State != ConnectionState.Open)
                throw new InvalidOperationException("Connection must be open for this operation");
            List<string> laBinds;
            string lcSql = OracleSqlTranslator.Translate(CommandText, BindByName, out laBinds);
            var loCommand = new NpgsqlCommand(lcSql, Connection.Npgsql);
            for (int lnBind = 0; lnBind < laBinds.Count; lnBind++)
            {
                OracleParameter loParameter;
                if (BindByName)
                {
                    int lnIndex = moParameters.IndexOf(laBinds[lnBind]);
                    if (lnIndex < 0) throw new InvalidOperationException("ORA-01008: not all variables bound (" + laBinds[lnBind] + ")");
                    loParameter = moParameters[lnIndex];
                }
                else
                {
                    if (lnBind >= moParameters.Count) throw new InvalidOperationException("ORA-01008: not all variables bound (" + laBinds[lnBind] + ")");
                    loParameter = moParameters[lnBind];
                }
                loCommand.Parameters.Add(ToNpgsql(loParameter, tnArrayIndex));
            }
            return loCommand;
        }

        // String values go untyped, so that PostgreSQL converts them as Oracle does implicitly.
        private static NpgsqlParameter ToNpgsql(OracleParameter toParameter, int tnArrayIndex)
        {
            object loValue = toParameter.Value;
            if (tnArrayIndex >= 0 && loValue is Array laValues && !(loValue is byte[])) loValue = laValues.GetValue(tnArrayIndex);
            if (loValue == null || loValue == DBNull.Value || loValue is string || loValue is char)
                return new NpgsqlParameter { Value = loValue == null ? DBNull.Value : Convert.ToString(loValue), NpgsqlDbType = NpgsqlDbType.Unknown };
            // Apart from Decimal, OracleDbType plays no part in typing the value, unlike ODP.NET,
            // which binds each value as its OracleDbType.
            if (toParameter.OracleDbType == OracleDbType.Decimal) return new NpgsqlParameter { Value = Convert.ToDecimal(loValue) };
            return new NpgsqlParameter { Value = loValue };
        }
    }
}
