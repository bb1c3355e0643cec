/*
 * Reads a comma-separated file line by line and splits each line into fields. Inside double-quoted
 * fields commas are literal and a doubled quote stands for one quote character.
 */
using Ellavan.Common.Services.IO;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions
{
    public class CsvReader : PositionableStreamReader
    {
        /// <summary>
        /// FileMode.Open means a missing file throws here instead of creating one; other readers
        /// may still open the file.
        /// </summary>
        public CsvReader(string path)
            : base(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read), true)
        {
        }

        /// <summary>
        /// Returns an empty array at end of stream, since ReadLine then gives null, and also for a
        /// blank line.
        /// </summary>
        public string[] ReadCsvRow()
        {
            return SplitString(ReadLine());
        }

        #region Helpers

        /// <summary>
        /// Example: a,"b,""c""",d yields a, b,"c" and d, while a trailing comma as in a, yields a
        /// final empty field.
        /// </summary>
        string[] SplitString(string s)
        {
            if (string.IsNullOrEmpty(s))
                return new string[0];

            bool inQuotes = false;
            bool firstCharInField = true;
            // Set by a quote inside a quoted field: a following comma then ends the field, and a
            // following quote is appended as one literal quote.
            bool afterSplunkedQuote = false;

            List<string> parts = new List<string>();
            StringBuilder part = new StringBuilder(s.Length);
            for (int i = 0; i < s.Length; i++)
            {
                char ch = s[i];
                if (ch == ',' && (!inQuotes || afterSplunkedQuote))
                {
                    afterSplunkedQuote = false;
                    firstCharInField = true;
                    parts.Add(part.ToString());
                    part.Remove(0, part.Length);
                    continue;
                }

                if (firstCharInField)
                {
                    inQuotes = ch == '"';
                    firstCharInField = false;

                    if (inQuotes)
                        continue;
                }

                if (inQuotes)
                {
                    if (ch == '"')
                        if (i == s.Length - 1)
                            inQuotes = false;
                        else
                            if (afterSplunkedQuote)
                        {
                            part.Append(s[i]);
                            afterSplunkedQuote = false;
                        }
                        else
                            afterSplunkedQuote = true;
                    else
                        part.Append(ch);
                }
                else
                    part.Append(ch);
            }

            parts.Add(part.ToString());
            return parts.ToArray();
        }

        #endregion
    }
}
