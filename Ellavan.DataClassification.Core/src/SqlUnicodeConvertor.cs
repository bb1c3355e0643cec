using System.Linq;

namespace Ellavan.DataClassification.Core
{
    public static class SqlUnicodeConvertor
    {
        /// <summary>
        /// Builds an N'...' Unicode literal, doubling each single quote, so O'Brien becomes
        /// N'O''Brien'. A null value throws.
        /// </summary>
        public static string ConvertTo(string value)
        {
            if (value.Contains("'"))
            {
                //If the origin string contains the single quote, each of them should be doubled to avoid the exception:
                //Unclosed quotation mark after the character string
                value = value.Replace("'", string.Join(string.Empty, Enumerable.Repeat("'", 2).ToArray()));
            }
            return "N'" + value + "'";
        }
    }
}
