// The constants, messages and operator modes that getAuditFirmBehaviour (Audit.FirmBehaviour.cs) builds its SQL and messages from.
namespace Auditreports
{
    public static class LdConstant
    {
        public const string WHERE = "WHERE";
        public const string EQUALS = "=";
        /// <summary>
        /// GT and LT are the inclusive operators &gt;= and &lt;=, not &gt; and &lt;.
        /// </summary>
        public const string GT = ">=";
        public const string LT = "<=";
        public const string AppDTF_OracleWhere = "dd/MM/yyyy";
        /// <summary>
        /// Leading space: after a dd/MM/yyyy date it gives 'dd/MM/yyyy 00:00:00', the start of that
        /// day.
        /// </summary>
        public const string TimeFromDay = " 00:00:00";
    }

    public static class LdException
    {
        public const string NO_ACTIVE_CONNECTION = "No active Connection...";
        public const string SET64BIT = "Audit Report Designed for 64Bit Operating System Environment. Please change build property to '64Bit Environment";
    }

    public enum operators { Equals = 1 }
}
