using System.Text.RegularExpressions;

namespace Ellavan.Common.Services.Text
{
    /// <summary>
    /// Missing from the tree; written from its callers (029's omit and name containers).
    /// </summary>
    public static class RegExHelper
    {
        /// <summary>
        /// True when the whole text matches the pattern, '*' standing for any run of characters;
        /// case is ignored.
        /// </summary>
        public static bool IsInWildcards(string text, string pattern)
        {
            if (text == null || pattern == null)
                return false;

            string regex = "^" + Regex.Escape(pattern).Replace(@"\*", ".*") + "$";
            return Regex.IsMatch(text, regex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }
    }
}
