// Part of Ellavan.SQLA.Library, missing from the tree and written from its callers (152 event filters):
// whether an event's value is matched by an omit value a user set. Omit values match whole values, ignoring
// case, with '*' standing for any run of characters; an omit value that is not set matches nothing.
using System;
using System.Text.RegularExpressions;

namespace Ellavan.SQLA.Library.Helpers
{
    public static class OmitsHelper
    {
        /// <summary>A missing event value counts as empty, so only an omit value such as "*" matches it.</summary>
        public static bool FilterNullOmitValue(string value, string omitValue)
        {
            if (string.IsNullOrEmpty(omitValue))
                return false;
            return IsMatch(value ?? string.Empty, omitValue);
        }

        /// <summary>A missing event value is never matched.</summary>
        public static bool FilterNotNullOmitValue(string value, string omitValue)
        {
            if (string.IsNullOrEmpty(value))
                return false;
            return FilterNullOmitValue(value, omitValue);
        }

        /// <summary>
        /// An account written with its domain ("DOMAIN\user") is matched against the whole login; without one,
        /// against the login's account part.
        /// </summary>
        public static bool FilterWhoValue(string login, string who)
        {
            if (string.IsNullOrEmpty(login) || string.IsNullOrEmpty(who))
                return false;
            if (who.IndexOf('\\') >= 0)
                return FilterNotNullOmitValue(login, who);
            return FilterNotNullOmitValue(login.Substring(login.LastIndexOf('\\') + 1), who);
        }

        private static bool IsMatch(string value, string omitValue)
        {
            string pattern = "^" + Regex.Escape(omitValue).Replace(@"\*", ".*") + "$";
            return Regex.IsMatch(value, pattern, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Singleline);
        }
    }
}
