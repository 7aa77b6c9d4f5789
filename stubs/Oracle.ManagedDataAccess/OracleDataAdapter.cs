// Stand-in for ODP.NET's OracleDataAdapter: DbDataAdapter over OracleCommand, so that DbDataAdapter.Fill does the filling.
using System.Data.Common;

namespace Oracle.ManagedDataAccess.Client
{
    public sealed class OracleDataAdapter : DbDataAdapter
    {
        public OracleDataAdapter(OracleCommand selectCommand)
        {
            SelectCommand = selectCommand;
        }

        public OracleDataAdapter(string selectCommandText, OracleConnection selectConnection)
            : this(new OracleCommand(selectCommandText, selectConnection)) { }

        public OracleDataAdapter(string selectCommandText, string selectConnectionString)
            : this(new OracleCommand(selectCommandText, new OracleConnection(selectConnectionString))) { }

        /// <summary>
        /// Only SelectCommand is retyped here; ODP.NET also types InsertCommand, UpdateCommand and
        /// DeleteCommand as OracleCommand.
        /// </summary>
        public new OracleCommand SelectCommand
        {
            get { return (OracleCommand)base.SelectCommand; }
            set { base.SelectCommand = value; }
        }
    }
}
