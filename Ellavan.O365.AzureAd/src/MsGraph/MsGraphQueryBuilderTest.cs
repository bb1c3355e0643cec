using System;
using System.Globalization;
using System.Linq;

namespace Ellavan.O365.AzureAd.MsGraph
{
    internal class MsGraphQueryBuilderTest
    {
        /// <summary>
        /// Creates filter expression interval It uses between pattern for MS Graph API.
        /// </summary>
        public static string CreateFilterFromTo(DateTime from, DateTime to)
        {
            // The result starts with the "$filter=" prefix, so callers append it as a whole query
            // option.
            string filter = "$filter=";
            string timeFrom = toStringUniversalTime(from);
            string timeTo = toStringUniversalTime(to);
            // No quote is passed: MS Graph takes the timestamps unquoted, as MsGraphQueryBuilder
            // writes them.
            filter += subfilterBetweenTimestamps(timeFrom, timeTo, string.Empty);
            return filter;
        }

        /// <summary>
        /// Creates filter expression interval.
        /// </summary>        
        private static string subfilterBetweenTimestamps(string start, string end, string valQuote)
        {
            // The seven pieces are joined in this exact order with no separators, so the spacing
            // inside each literal is what keeps the operators apart.
            string[] substrings = new string[7];
            substrings[0] = valQuote;
            substrings[1] = "createdDateTime ge ";
            substrings[2] = start;
            substrings[3] = " and ";
            substrings[4] = "createdDateTime le ";
            substrings[5] = end;
            substrings[6] = valQuote;
            return string.Concat(substrings);
        }        

        private static string toStringUniversalTime(DateTime datetime)
        {
            // The round-trip "o" format with invariant culture gives a UTC ISO 8601 timestamp that
            // does not depend on the machine locale.
            return datetime.ToUniversalTime().ToString("o", CultureInfo.InvariantCulture);
        }        
    }
}
