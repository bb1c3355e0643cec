/*
 * Writes rows of string fields as comma-separated lines, quoting only fields that contain a comma
 * or a double quote and doubling each quote inside them.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Ellavan.ADA.StateInTimeDataProvider.EffectivePermissions
{
    public class CsvWriter : StreamWriter
    {
        public CsvWriter(string path)
            : base(path)
        {
        }
        /// <summary>
        /// Example: fields a, b,c and x"y are written as a,"b,c","x""y"; an empty sequence writes
        /// only a line break.
        /// </summary>
        public void WriteCsvRow(IEnumerable<string> contents)
        {
            var builder = new StringBuilder();

            bool firstEntry = true;
            foreach (string entry in contents)
            {
                if (!firstEntry)
                    builder.Append(',');

                if (NeedsQuotes(entry))
                    builder.Append(Quote(Escape(entry)));
                else
                    builder.Append(entry);

                firstEntry = false;
            }

            //ред не должен содержать CR/LF, но на всякий случай добавим
            WriteLine(builder.ToString());
        }

        #region Helpers

        /// <summary>
        /// Line breaks do not cause quoting; only these two characters do.
        /// </summary>
        bool NeedsQuotes(string s)
        {
            return s.IndexOfAny(new[] { '"', ',' }) != -1;
        }

        string Quote(string s)
        {
            return string.Format("{0}{1}{0}", '"', s, '"');
        }

        string Escape(string s)
        {
            return s.Replace(string.Format("{0}", '"'), string.Format("{0}{0}", '"', '"'));
        }

        #endregion
    }
}
