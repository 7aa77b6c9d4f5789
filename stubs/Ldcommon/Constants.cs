// Stand-in for the maker's Initconnect.Constants: the module user id getAuditDemat writes to the error log.
namespace Initconnect
{
    public static class Constants
    {
        public const string BSEModuleUserId = "BSE";
    }
}
