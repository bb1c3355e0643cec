/*
 * Splits one line into column strings on the separator and decodes backslash escapes as it goes,
 * yielding columns lazily from one reused builder.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ellavan.O365.Teams.Snapshots
{
    public static partial class CsvHelper
    {
        internal static IEnumerable<string> SplitValues(string line, char quotedColumn, char separator)
        {
            var col = new StringBuilder();
            var hasSlash = false;

            foreach (char c in line)
            {
                // After a backslash, a second backslash gives a backslash, quotedColumn gives a
                // literal separator, and n and r give newline and carriage return. Any other
                // character is dropped. With ',' and '"', the text a\"b,c yields "a,b" and "c".
                if (hasSlash)
                {
                    if (c == '\\')
                    {
                        col.Append('\\');
                    }
                    else if (c == quotedColumn)
                    {
                        col.Append(separator);
                    }
                    else if (c == 'n')
                    {
                        col.Append('\n');
                    }
                    else if (c == 'r')
                    {
                        col.Append('\r');
                    }
                    hasSlash = false;
                    continue;
                }

                if (c == separator)
                {
                    yield return col.ToString();
                    col.Clear();
                }
                else if (c == '\\')
                {
                    hasSlash = true;
                }
                else
                {
                    col.Append(c);
                }
            }

            // The last column is always yielded, so an empty line gives one empty column and a
            // trailing separator gives an empty final column.
            yield return col.ToString();
        }
    }
}
