/*
 * Adds string helpers for equality and containment that can use ordinal, case-insensitive
 * matching.
 */
using System;
using Ellavan.Common.Services;

namespace Ellavan.ADA.Common
{
    public static class StringExtensions
    {
        /// <summary>
        /// Both arguments are checked through ThrowHelper before comparing, so a null is rejected
        /// rather than compared.
        /// </summary>
        public static bool EqualsCaseInsensitive(this string string1, string string2)
        {
            ThrowHelper.ThrowIfNull(string1, "$Argument_should_not_be_null$");
            ThrowHelper.ThrowIfNull(string2, "$Argument_should_not_be_null$");

            return string1.Equals(string2, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// IndexOf returns 0 for an empty string2, so an empty search text always counts as
        /// contained.
        /// </summary>
        public static bool Contains(this string string1, string string2, StringComparison comparisonType)
        {
            return string1.IndexOf(string2, comparisonType) > -1;
        }

        public static bool ContainsCaseInsensitive(this string string1, string string2)
        {
            return string1.Contains(string2, StringComparison.OrdinalIgnoreCase);
        }
    }
}
