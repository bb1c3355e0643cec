using System;
using System.Text;
using System.Text.RegularExpressions;
using Ellavan.Common.Services.IO;

namespace Ellavan.ADA.Common
{
    /// <summary>
    /// Written from its callers in this assembly (the list containers, the LDAP value converters,
    /// the snapshot and tombstone builders): the text helpers of the directory code. Only the helpers
    /// whose behaviour the callers fix are here.
    /// </summary>
    public static partial class AD_Utils
    {
        /// <summary>
        /// True when the value matches the list pattern, ignoring case; '*' in the pattern stands
        /// for any run of characters (also none), e.g. "user*" matches "userAccountControl".
        /// </summary>
        public static bool IsInWildcards(string value, string wildcard)
        {
            if (value == null || wildcard == null)
                return false;
            if (wildcard.IndexOf(EllavanLists.EllaVanListsUtils.Wildcard) < 0)
                return string.Equals(value, wildcard, StringComparison.OrdinalIgnoreCase);
            string pattern = "^" + Regex.Escape(wildcard).Replace(@"\*", ".*") + "$";
            return Regex.IsMatch(value, pattern, RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        /// <summary>The bytes as hexadecimal digits, two a byte, in array order.</summary>
        public static string ByteToHec(byte[] bytes)
        {
            var sb = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }

        /// <summary>
        /// The GUID as the escaped octet string an LDAP filter compares binary attributes with:
        /// "\xx" for each byte of its binary (directory) layout.
        /// </summary>
        public static string Guid2OctetString(string guid)
        {
            var sb = new StringBuilder(48);
            foreach (byte b in new Guid(guid).ToByteArray())
                sb.Append('\\').Append(b.ToString("x2"));
            return sb.ToString();
        }

        /// <summary>The value with the snapshot format's reserved characters escaped.</summary>
        public static string EscapeString(string str)
        {
            return StringEscaper.EscapeString(str);
        }
    }
}
