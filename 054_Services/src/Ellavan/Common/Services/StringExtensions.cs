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
    }
}
