/*
 * Converts values to and from the text used in snapshot CSV files. CsvWriter applies FormatValue
 * to every cell: strings are quoted only when they contain a comma, quote or line break, and
 * arrays become one bracketed, quoted cell. CsvStringToArray turns such a cell back into strings,
 * and it expects the cell with its outer quotes already removed, as CsvStreamReader returns it.
 * Split, TrimString and the bracket check throw on input that lacks the expected shape.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Ellavan.O365.Teams.Common.Logging;
using Ellavan.O365.Teams.Common.Utils.Extensions;
using Ellavan.O365.Teams.Snapshots.Properties;

namespace Ellavan.O365.Teams.Snapshots
{
    public static partial class CsvHelper
    {
        /// <summary>
        /// Fixed pattern for DateTime cells; seconds are the finest unit kept, so fractions of a
        /// second are dropped.
        /// </summary>
        public const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// Placed between items inside an array cell and used again by CsvStringToArray to cut them
        /// apart, so both sides must agree on it.
        /// </summary>
        public const string ArraySeparator = ", ";

        /// <summary>
        /// A string containing any of these must be quoted, or a reader would take it as a
        /// separator, a quote or a row end.
        /// </summary>
        public static readonly char[] ServiceChars = {',', '"', '\r', '\n'};

        /// <summary>
        /// The checks run in this order for a reason: a string is also IEnumerable, so testing it
        /// first keeps it from being written as an array of characters. Example: the text say "hi"
        /// becomes "say ""hi""", while plain text stays bare.
        /// </summary>
        public static string FormatValue(object o)
        {
            var s = o as string;
            if (s != null)
            {
                return NeedQuote(s) ? Quote(Escape(s, '"'), '"') : s;
            }

            if (o is DateTime dt)
            {
                return dt.ToString(DateTimeFormat);
            }

            if (o is Enum)
            {
                // Enums are written as their underlying number through Convert.ToInt32, not as
                // their name.
                return Convert.ToInt32(o).ToString();
            }

            if (o is IEnumerable array)
            {
                return ArrayToCsvString(array);
            }

            // Null becomes an empty cell.
            return (o == null ? null : o.ToString()) ?? string.Empty;
        }

        /// <summary>
        /// Wraps each item in single quotes and joins the items with ArraySeparator. Items 1 and 2
        /// give ['1', '2'], which is then quoted as one cell: "['1', '2']". An empty sequence gives
        /// "[]".
        /// </summary>
        public static string ArrayToCsvString(IEnumerable array)
        {
            var sb = new StringBuilder();
            sb.Append('[');
            if (!array.IsEmpty())
            {
                foreach (var item in array)
                {
                    sb.Append('\'');
                    sb.Append(item);
                    sb.Append('\'');
                    sb.Append(ArraySeparator);
                }

                // Drops the separator appended after the last item.
                sb.Remove(sb.Length - ArraySeparator.Length, ArraySeparator.Length);
            }

            sb.Append(']');

            return Quote(Escape(sb.ToString(), '"'), '"');
        }

        /// <summary>
        /// The input must begin with [ and end with ]. TrimStart and TrimEnd then strip all leading
        /// and trailing brackets, the text is cut at each ", ", and single quotes are trimmed from
        /// both ends of each piece. Example: ['1', '2'] gives 1 and 2, while [] gives one empty
        /// string.
        /// </summary>
        public static string[] CsvStringToArray(string strArray)
        {
            CheckUpperLowerBrackets(strArray);

            var values = strArray
                .TrimStart('[')
                .TrimEnd(']')
                .Split(new[] { ArraySeparator }, StringSplitOptions.None);

            return values.Select(s => s.Trim('\'')).ToArray();
        }

        /// <summary>
        /// Splits a ';'-separated string and keeps empty pieces. More than expectedCount fields is
        /// allowed; fewer throws ArgumentException.
        /// </summary>
        public static string[] Split(string csvString, int expectedCount)
        {
            var fields = Split(csvString, ';', ';').ToArray();
            if (fields.Length < expectedCount)
            {
                throw new ArgumentException($"The document isn't represent valid document in csv string format. Expected at least {expectedCount} fields, but actual: {csvString}");
            }

            return fields;
        }

        /// <summary>
        /// Splits on both characters, or on one character when they are equal, as with the public
        /// Split's ';' and ';'. It then drops any piece equal to the separator.
        /// </summary>
        private static IEnumerable<string> Split(string csv, char quote, char separator)
        {
            char[] quotes = {quote};
            if (!quote.Equals(separator))
            {
                quotes = quotes.Union(new[] {separator}).ToArray();
            }
            return csv.Split(quotes).Where(p => p != separator.ToString());
        }

        /// <summary>
        /// Doubles each occurrence of symbol, which is how CSV escapes a quote inside a quoted
        /// value; null gives an empty string.
        /// </summary>
        private static string Escape(object o, char symbol)
        {
            if (o == null)
            {
                return string.Empty;
            }

            return o.ToString().Replace(symbol.ToString(), new string(symbol, 2));
        }

        private static bool NeedQuote(object o) => o != null && o.ToString().Any(s => ServiceChars.Contains(s));

        private static string Quote(string o, char symbol) => symbol + o + symbol;

        private static void CheckUpperLowerBrackets(string strArray)
        {
            var errorMessages = new List<string>();
            if (!strArray.StartsWith(@"["))
            {
                errorMessages.Add("missing upper bracket (\"[\")");
            }

            if (!strArray.EndsWith(@"]"))
            {
                errorMessages.Add("missing lower bracket (\"]\")");
            }

            if (errorMessages.Count > 0)
            {
                throw new FormatException($"Value \"{strArray}\" is not a valid CSV array. " + string.Join(", ", errorMessages) + ".");
            }
        }

        /// <summary>
        /// Removes exactly one trimChar from each end. It throws FormatException when the value is
        /// shorter than two characters or when either end lacks trimChar. Example: with '"', the
        /// quoted text "abc" gives abc, and two quotes alone give an empty string.
        /// </summary>
        internal static string TrimString(string value, char trimChar)
        {
            if (string.IsNullOrEmpty(value) || value.Length < 2)
            {
                throw new FormatException(Resources.SnapshotIsCorrupted);
            }
            // Trim qoutes on start
            if (value[0] == trimChar)
            {
                value = value.Substring(1);
            }
            else
            {
                throw new FormatException("String is null, empty or does not start with given charecter");
            }
            // Trim qoutes on end
            if (value[value.Length - 1] == trimChar)
            {
                value = value.Substring(0, value.Length - 1);
            }
            else
            {
                throw new FormatException("String is null, empty or does not start with given charecter");
            }
            return value;
        }
    }
}
