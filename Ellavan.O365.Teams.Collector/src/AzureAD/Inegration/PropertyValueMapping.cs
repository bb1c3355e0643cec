/*
 * Formats team property values with per-property delegates looked up case-insensitively by
 * internal name. TeamPropertyFilterCollector calls it for old values on "Update team"; for names
 * without a delegate, the value comes back unchanged.
 */
using System;
using System.Collections.Generic;
using Ellavan.O365.Teams.Common.Utils.Extensions;

namespace Ellavan.O365.Teams.Collector.AzureAD.Inegration
{
    public class PropertyValueMapping
    {
        private static readonly IReadOnlyDictionary<string, Func<string, string>> _formatValueDelegates =
            new Dictionary<string, Func<string, string>>(StringComparer.OrdinalIgnoreCase)
            {
                {"Visibility", (value) => value.ToUpperFirstLetter()}
            };

        private static IReadOnlyDictionary<string, Func<string, string>> GetFormatValueDelegates()
        {
            return _formatValueDelegates;
        }

        /// <summary>
        /// Only "Visibility" has a delegate, which passes the value to ToUpperFirstLetter; every
        /// other name returns the input as it is.
        /// </summary>
        public static string FormatTeamPropertyValue(string internalPropertyName, string value)
        {
                var formatValueDelegates = GetFormatValueDelegates();
            if (formatValueDelegates.TryGetValue(internalPropertyName, out var formatValueDelegate))
            {
                return formatValueDelegate(value);
            }
            return value;
        }
    }
}
