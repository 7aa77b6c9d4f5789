// Stand-in for the maker's Ldcommon.LDResMngValidation: the validation messages of the back office, looked up by number.
using System.Collections.Generic;

namespace Ldcommon
{
    public static class LDResMngValidation
    {
        private static readonly Dictionary<int, string> maMessages = new Dictionary<int, string>
        {
            { 1, "No active connection to the database." },
            { 205, "The application must run as a 64-bit process on a 64-bit operating system. Process will now abort!" }
        };

        public static string GetLDValidationMessageText(int tnMessageno)
        {
            return maMessages.TryGetValue(tnMessageno, out string lcMessage) ? lcMessage : "Validation message " + tnMessageno + " not found.";
        }
    }
}
