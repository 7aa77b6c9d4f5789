// Stand-in for the maker's oResources library: oResourceManager, the message texts the reports look up by number or key.
using System.Collections.Generic;

namespace oResources
{
    public static class oResourceManager
    {
        private static readonly Dictionary<int, string> maTexts = new Dictionary<int, string>
        {
            { 1, "Database connection is not open." }
        };

        private static readonly Dictionary<string, string> maKeyTexts = new Dictionary<string, string>
        {
            { "NEEDS64", "This application needs to run as a 64-bit process on a 64-bit operating system." }
        };

        // Like System.Resources.ResourceManager.GetString: null for an id or key it does not hold.
        public static string GetString(int tnId)
        {
            string lcText;
            return maTexts.TryGetValue(tnId, out lcText) ? lcText : null;
        }

        public static string GetString(string tcKey)
        {
            string lcText;
            return tcKey != null && maKeyTexts.TryGetValue(tcKey, out lcText) ? lcText : null;
        }
    }
}
