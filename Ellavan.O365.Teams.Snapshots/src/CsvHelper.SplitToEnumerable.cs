/*
 * Splits text lazily on a delimiter and decodes backslash escapes along the way. A backslash
 * followed by another backslash gives one backslash. A backslash followed by escapedDelimiter
 * gives a literal delimiter that does not split. A backslash followed by r or n gives CR or LF.
 * With ';' as both characters, the text a\;b;c yields "a;b" and then "c".
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Ellavan.O365.Teams.Snapshots
{
    public static partial class CsvHelper
    {
        public static IEnumerable<string> SplitToEnumerable(String text, Char escapedDelimiter, Char delimiter)
        {
            // True right after a backslash, so the next character is decoded rather than read as
            // text or as a split point.
            var readingProtected = false;
            var sb = new StringBuilder();
            foreach (var symbol in text)
            {
                if (readingProtected)
                {
                    if (symbol == '\\')
                    {
                        sb.Append('\\');
                    }
                    else if (symbol == escapedDelimiter)
                    {
                        sb.Append(delimiter);
                    }
                    else
                    {
                        // Any other character after a backslash matches no case and is dropped
                        // together with the backslash; a backslash at the very end of the text is
                        // dropped too.
                        switch (symbol)
                        {
                            case 'r':
                                sb.Append('\r');
                                break;
                            case 'n':
                                sb.Append('\n');
                                break;
                        }
                    }

                    readingProtected = false;
                }
                else
                {
                    switch (symbol)
                    {
                        case '\\':
                            readingProtected = true;
                            break;
                        default:
                            // The field is yielded before the buffer is cleared, so each yielded
                            // string is complete.
                            if (symbol == delimiter)
                            {
                                yield return sb.ToString();
                                sb.Clear();
                            }
                            else
                            {
                                sb.Append(symbol);
                            }

                            break;
                    }
                }
            }

            // The last field is always yielded, so empty text gives one empty string and a
            // trailing delimiter gives a trailing empty field.
            yield return sb.ToString();
        }
    }
}
