// Stand-in for ODP.NET's OracleParameter, OracleParameterCollection and OracleDbType: the members src/ calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace Oracle.ManagedDataAccess.Client
{
    /// <summary>
    /// Only four of ODP.NET's many OracleDbType members exist here.
    /// </summary>
    public enum OracleDbType { Char, Decimal, RefCursor, Varchar2 }

    public sealed class OracleParameter : DbParameter
    {
        public OracleParameter() { }

        public OracleParameter(string parameterName, object value)
        {
            ParameterName = parameterName;
            Value = value;
        }

        public OracleParameter(string parameterName, OracleDbType type)
        {
            ParameterName = parameterName;
            OracleDbType = type;
        }

        public OracleParameter(string parameterName, OracleDbType type, ParameterDirection direction)
        {
            ParameterName = parameterName;
            OracleDbType = type;
            Direction = direction;
        }

        public OracleParameter(string parameterName, OracleDbType type, object value, ParameterDirection direction)
        {
            ParameterName = parameterName;
            OracleDbType = type;
            Value = value;
            Direction = direction;
        }

        public OracleDbType OracleDbType { get; set; } = OracleDbType.Varchar2;
        public override DbType DbType { get; set; } = DbType.String;
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; } = true;
        public override string ParameterName { get; set; } = string.Empty;
        /// <summary>
        /// Stored only; nothing here reads it, while ODP.NET uses Size to size the buffers of
        /// output parameters.
        /// </summary>
        public override int Size { get; set; }
        public override string SourceColumn { get; set; } = string.Empty;
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() => DbType = DbType.String;
        /// <summary>
        /// Releases nothing here, while ODP.NET's OracleParameter frees the resources it holds on
        /// Dispose.
        /// </summary>
        public void Dispose() { }
    }

    public sealed class OracleParameterCollection : DbParameterCollection
    {
        private readonly List<OracleParameter> maItems = new List<OracleParameter>();

        public OracleParameter Add(OracleParameter parameter) { maItems.Add(parameter); return parameter; }
        public OracleParameter Add(string name, object value) => Add(new OracleParameter(name, value));
        public OracleParameter Add(string name, OracleDbType type) => Add(new OracleParameter(name, type));
        public new OracleParameter this[int index] => maItems[index];

        public override int Count => maItems.Count;
        public override object SyncRoot => maItems;
        public override int Add(object value) { maItems.Add((OracleParameter)value); return maItems.Count - 1; }
        public override void AddRange(Array values) { foreach (object loValue in values) Add(loValue); }
        public override void Clear() => maItems.Clear();
        public override bool Contains(object value) => maItems.Contains(value as OracleParameter);
        public override bool Contains(string value) => IndexOf(value) >= 0;
        public override void CopyTo(Array array, int index) => ((ICollection)maItems).CopyTo(array, index);
        public override IEnumerator GetEnumerator() => maItems.GetEnumerator();
        public override int IndexOf(object value) => maItems.IndexOf(value as OracleParameter);
        public override int IndexOf(string parameterName) => maItems.FindIndex(p => Normalize(p.ParameterName) == Normalize(parameterName));
        public override void Insert(int index, object value) => maItems.Insert(index, (OracleParameter)value);
        public override void Remove(object value) => maItems.Remove(value as OracleParameter);
        public override void RemoveAt(int index) => maItems.RemoveAt(index);
        public override void RemoveAt(string parameterName) => maItems.RemoveAt(IndexOf(parameterName));
        protected override DbParameter GetParameter(int index) => maItems[index];
        protected override DbParameter GetParameter(string parameterName) => maItems[IndexOf(parameterName)];
        protected override void SetParameter(int index, DbParameter value) => maItems[index] = (OracleParameter)value;
        protected override void SetParameter(string parameterName, DbParameter value) => maItems[IndexOf(parameterName)] = (OracleParameter)value;

        internal static string Normalize(string name) => (name ?? string.Empty).TrimStart(':').ToUpperInvariant();
    }
}
