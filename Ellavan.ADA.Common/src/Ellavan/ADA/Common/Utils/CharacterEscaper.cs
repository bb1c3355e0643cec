/*
 * Converts strings to and from a '^' escape form. In that form each of a small set of punctuation
 * and line-break characters becomes '^' followed by four lowercase hex digits of its code.
 * UnescapeString decodes only escapes that name a character from the display set, which is the
 * escaped set plus '\\'. It leaves any other '^' sequence as literal text.
 * UnescapeSecurityDescriptor is a separate two-character substitution for security descriptor
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Ellavan.ADA.Common.Utils
{
    public static class CharacterEscaper
    {
        /// <summary>
        /// Characters that EscapeString replaces; '^' itself is in the set, so a literal '^' in the
        /// input can never be mistaken for the start of an escape.
        /// </summary>
        private static readonly HashSet<char> EscapedCharacters;
        /// <summary>
        /// Characters that UnescapeString restores: every escaped character plus the backslash.
        /// </summary>
        private static readonly HashSet<char> DisplayedInOriginalCharacters;

        static CharacterEscaper()
        {
            EscapedCharacters = new HashSet<char>
                                    {
                                        '~', '^', '#', ';', ':', '\n', '\r'
                                    };
                                        
            DisplayedInOriginalCharacters = new HashSet<char>(EscapedCharacters)
                                                {
                                                    '\\'
                                                };
            
        }

        public static string EscapeString(string str)
        {
            var result = new StringBuilder(str.Length + 30);
            foreach (char character in str)
            {
                if (EscapedCharacters.Contains(character))
                {
                    result.Append('^');
                    // For ';' (code 0x3B) the output is "^003b"; the "x4" format already pads to
                    // four digits.
                    result.Append(String.Format("{0:x4}", (int)character).Replace(' ', '0'));
                }
                else
                {
                    result.Append(character);
                }

            }

            return result.ToString();
        }

        public static string UnescapeString(string str)
        {
            String unicodeStr;

            var result = new StringBuilder(str.Length);
            for (var index = 0; index < str.Length; index++)
            {
                int code;

                // if string contains 4 symbols after escaping symbol and could be parsed as integer value.
                if (str[index] == '^' &&
                    index + 4 < str.Length &&
                    Int32.TryParse(str.Substring(index + 1, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code))
                {
                    try
                    {                        
                        unicodeStr = Char.ConvertFromUtf32(code);
                        // A code outside the display set, such as "^0041", is not decoded; control
                        // falls through, and the '^' and its digits are copied as they are.
                        if (unicodeStr.Length == 1 && DisplayedInOriginalCharacters.Contains(unicodeStr.First()))
                        {
                            result.Append(unicodeStr);
                            // add additional 4 symbols to index
                            // Because code numbers contain for symbols
                            index += 4;
                            // Skipping four here, plus the loop's own increment, consumes all five
                            // characters of the escape; for example "a^003bb" gives "a;b".
                            continue;
                        }
                    }
                    catch (ArgumentOutOfRangeException) {}
                }

                // Reached for ordinary characters and for any '^' that did not decode, including
                // codes that ConvertFromUtf32 rejects and the empty catch swallows.
                result.Append(str[index]);                                  
            }

            return result.ToString();
        }

        public static string UnescapeSecurityDescriptor(string sddl)
        {
            // Maps '=' to ':' and '*' to ';' across the whole string; a null sddl throws.
            sddl = sddl.Replace('=', ':');
            sddl = sddl.Replace('*', ';');
            return sddl;
        }
    }
}
