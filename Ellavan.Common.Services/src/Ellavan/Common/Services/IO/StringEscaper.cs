using System.Globalization;
using System.Text;

namespace Ellavan.Common.Services.IO
{
    /// <summary>
    /// Delimiters of the one-line snapshot text form and the escaping that keeps them out of
    /// values: each reserved character becomes '^' and its code as four hex digits (";" is "^003b").
    /// </summary>
    public static class StringEscaper
    {
        public const char SNAPSHOT_PROPERTIES_DELIMITER = ';';
        public const char SNAPSHOT_PROPERTIES_NAMEVALUE_DELIMITER = ':';
        public static readonly char[] MULTIVALUE_DELIMITER = { '~' };

        private const char EscapeSymbol = '^';
        private const string ReservedCharacters = "~^#;:\n\r";

        public static string EscapeString(string str)
        {
            var result = new StringBuilder(str.Length);
            foreach (char character in str)
            {
                if (ReservedCharacters.IndexOf(character) >= 0)
                {
                    result.Append(EscapeSymbol);
                    result.Append(((int)character).ToString("x4", CultureInfo.InvariantCulture));
                }
                else
                {
                    result.Append(character);
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Only an escape of a reserved character is turned back; any other '^' stays as it is.
        /// A null string is returned as null.
        /// </summary>
        public static string UnescapeString(string str)
        {
            if (str == null)
                return null;
            var result = new StringBuilder(str.Length);
            for (int i = 0; i < str.Length; i++)
            {
                int code;
                if (str[i] == EscapeSymbol && i + 4 < str.Length &&
                    int.TryParse(str.Substring(i + 1, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code) &&
                    ReservedCharacters.IndexOf((char)code) >= 0)
                {
                    result.Append((char)code);
                    i += 4;
                    continue;
                }
                result.Append(str[i]);
            }
            return result.ToString();
        }
    }
}
