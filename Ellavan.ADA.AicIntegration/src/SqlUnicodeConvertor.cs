/*
 * Turns text into a Unicode T-SQL literal, doubling quotes: O'Neil becomes N'O''Neil'.
 */
using System;
using System.Linq;

namespace Ellavan.ADA.AicIntegration
{
    public static class SqlUnicodeConvertor
    {
        public static string ConvertTo(string value)
        {
            if (value.Contains("'"))
            {
                value = value.Replace("'", string.Join(string.Empty, Enumerable.Repeat("'", 2).ToArray()));
            }

            return string.Concat("N'", value, "'");
        }
    }
}
