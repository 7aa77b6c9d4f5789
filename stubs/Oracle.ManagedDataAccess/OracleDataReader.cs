// Stand-in for ODP.NET's data reader: a PostgreSQL reader whose columns are named as Oracle names them.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using Npgsql;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleDataReader : DbDataReader
    {
        private readonly NpgsqlDataReader moReader;
        private readonly NpgsqlCommand moCommand;

        internal OracleDataReader(NpgsqlDataReader reader, NpgsqlCommand command)
        {
            moReader = reader;
            moCommand = command;
        }

        // Unquoted names and aliases come back in upper case; a quoted mixed-case alias keeps its case.
        public override string GetName(int ordinal)
        {
            string lcName = moReader.GetName(ordinal);
            // PostgreSQL folds unquoted names to lower case, and this maps any all-lower-case name
            // to upper case. A quoted lower-case alias therefore also comes back in upper case,
            // while Oracle keeps its lower case.
            return lcName == lcName.ToLowerInvariant() ? lcName.ToUpperInvariant() : lcName;
        }

        public override int GetOrdinal(string name)
        {
            for (int lnField = 0; lnField < FieldCount; lnField++)
                if (string.Equals(GetName(lnField), name, StringComparison.OrdinalIgnoreCase)) return lnField;
            throw new IndexOutOfRangeException(name);
        }

        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));
        public override int Depth => moReader.Depth;
        public override int FieldCount => moReader.FieldCount;
        public override bool HasRows => moReader.HasRows;
        public override bool IsClosed => moReader.IsClosed;
        public override int RecordsAffected => moReader.RecordsAffected;
        public override bool GetBoolean(int ordinal) => moReader.GetBoolean(ordinal);
        public override byte GetByte(int ordinal) => moReader.GetByte(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => moReader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override char GetChar(int ordinal) => moReader.GetChar(ordinal);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => moReader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        /// <summary>
        /// Gives PostgreSQL type names such as numeric or text, not Oracle names such as NUMBER or
        /// VARCHAR2 as ODP.NET does.
        /// </summary>
        public override string GetDataTypeName(int ordinal) => moReader.GetDataTypeName(ordinal);
        public override DateTime GetDateTime(int ordinal) => moReader.GetDateTime(ordinal);
        public override decimal GetDecimal(int ordinal) => moReader.GetDecimal(ordinal);
        public override double GetDouble(int ordinal) => moReader.GetDouble(ordinal);
        public override Type GetFieldType(int ordinal) => moReader.GetFieldType(ordinal);
        public override float GetFloat(int ordinal) => moReader.GetFloat(ordinal);
        public override Guid GetGuid(int ordinal) => moReader.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => moReader.GetInt16(ordinal);
        public override int GetInt32(int ordinal) => moReader.GetInt32(ordinal);
        public override long GetInt64(int ordinal) => moReader.GetInt64(ordinal);
        public override string GetString(int ordinal) => moReader.GetString(ordinal);
        public override object GetValue(int ordinal) => moReader.GetValue(ordinal);
        public override int GetValues(object[] values) => moReader.GetValues(values);
        public override bool IsDBNull(int ordinal) => moReader.IsDBNull(ordinal);
        public override bool NextResult() => moReader.NextResult();
        public override bool Read() => moReader.Read();
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);

        public override void Close() => moReader.Close();

        protected override void Dispose(bool disposing)
        {
            if (disposing) { moReader.Dispose(); moCommand.Dispose(); }
            base.Dispose(disposing);
        }
    }
}
