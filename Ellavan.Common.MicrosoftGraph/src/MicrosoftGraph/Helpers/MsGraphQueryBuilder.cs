/*
 * Builds OData $filter query strings: CreateFilterFromTo turns both dates into UTC round-trip
 * text, joins them via Between into an inclusive ge/le range on one property, and adds the
 * $filter= prefix.
 */
using System;
using System.Globalization;

namespace Ellavan.Common.MicrosoftGraph.Helpers
{
    public class MsGraphQueryBuilder
    {
        public static string CreateFilterFromTo(DateTime from, DateTime to, string parameterName)
        {
            string exp = Between(FormatDateTime(from), FormatDateTime(to), parameterName);
            
            return ConstructFilterFromExpression(exp);
        }

        public static string ConstructFilterFromExpression(string expression)
        {
            string filter = "$filter=";

            return $"{filter}{expression}";
        }

        public static string Between(string from, string to, string parameterName)
        {
            return $"{parameterName} ge {from} and {parameterName} le {to}";
        }

        static string FormatDateTime(DateTime date)
        {
            // Unspecified-kind dates are treated as local before conversion, so the result always
            // ends in Z.
            return date.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture);
        }
    }
}
