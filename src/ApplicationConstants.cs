// ApplicationConstants: the fixed strings getAuditStateDetails and getAuditBenMaster (Audit.StateBenMaster.cs) use.
namespace Auditreports
{
    public static class ApplicationConstants
    {
        public const string SPACE = " ";
        public const string BLANKSTRING = "";
        /// <summary>
        /// Unlike A.Msg.cMsgLineSmall, this has no trailing space.
        /// </summary>
        public const string IN_LINE = ":line";
    }
}
