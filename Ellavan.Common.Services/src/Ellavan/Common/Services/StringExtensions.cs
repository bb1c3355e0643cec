using System;

namespace Ellavan.Common.Services
{
    /// <summary>
    /// Missing from the tree; written from its callers (029 RepositoryScopeMapInfo and others).
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Ordinal comparison ignoring case; the string it is called on must not be null.
        /// </summary>
        public static bool EqualsOrdinalIgnoreCase(this string value, string other)
        {
            return value.Equals(other, StringComparison.OrdinalIgnoreCase);
        }

        // Added for 111 (ExchangeOnlineObjectConverter): display and property names of objects.

        /// <summary>
        /// Splits a title-case name into words: "MailboxFolder" gives "Mailbox Folder"; a capital
        /// after another capital starts no new word ("IDs" stays). With lowerFollowingWords the
        /// words after the first start in lower case.
        /// </summary>
        public static string SplitTitleCase(string value, bool lowerFollowingWords)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            var sb = new System.Text.StringBuilder(value.Length + 4);
            sb.Append(value[0]);
            for (int i = 1; i < value.Length; i++)
            {
                char c = value[i];
                if (char.IsUpper(c) && !char.IsUpper(value[i - 1]) && value[i - 1] != ' ')
                {
                    sb.Append(' ');
                    c = lowerFollowingWords ? char.ToLowerInvariant(c) : c;
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        public static string SplitCase(this string value)
        {
            return SplitTitleCase(value, false);
        }

        /// <summary>The words joined, each after the first starting in upper case, the first in lower case: "Display name" gives "displayName".</summary>
        public static string ToCamelCase(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            var words = value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            var sb = new System.Text.StringBuilder(value.Length);
            foreach (var word in words)
            {
                sb.Append(sb.Length == 0 ? char.ToLowerInvariant(word[0]) : char.ToUpperInvariant(word[0]));
                sb.Append(word.Substring(1));
            }
            return sb.ToString();
        }
    }
}
