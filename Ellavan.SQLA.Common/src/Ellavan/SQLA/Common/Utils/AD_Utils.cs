// Written from its caller EventOmitList (omit rules "object,target,message" with wildcards); the
// original helper was lost.
namespace Ellavan.SQLA.Common.Utils
{
    using System.Text.RegularExpressions;

    public static class AD_Utils
    {
        /// <summary>
        /// Tells whether <paramref name="value"/> matches <paramref name="pattern"/>, where '*' stands
        /// for any run of characters and '?' for one character. The match is case-insensitive and
        /// covers the whole value; a null value is taken as empty.
        /// </summary>
        public static bool IsInWildcards(string value, string pattern)
        {
            if (pattern == null)
                return false;

            string regex = "^" + Regex.Escape(pattern).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
            return Regex.IsMatch(value ?? string.Empty, regex, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        /// <summary>The text with its escapes undone (054 StringEscaper; 153's omit lists call it).</summary>
        public static string UnescapeString(string str)
        {
            return Ellavan.Common.Services.IO.StringEscaper.UnescapeString(str);
        }
    }
}
