// Written from its callers (147's snapshot entities, 126's Meissa entities): the product's CSV line
// helper of Ellavan.Spa.Common.Obsolete.Meissa_9_96, missing from the tree. One record is one line:
// the fields are joined by commas; a field holding a comma, a quote or a line break is quoted, with
// its quotes doubled, so Split gives back exactly the strings Join was handed.
using System;
using System.Collections.Generic;
using System.Text;

namespace Ellavan.Spa.Common.Obsolete.Meissa_9_96
{
    public static class CsvHelper
    {
        public const char m_delimiter = ',';
        private const char Quote = '"';

        public static string Join(params string[] values)
        {
            var sb = new StringBuilder();
            for (int i = 0; i < values.Length; i++)
            {
                if (i > 0)
                    sb.Append(m_delimiter);
                string value = values[i] ?? string.Empty;
                if (value.IndexOfAny(new[] { m_delimiter, Quote, '\r', '\n' }) >= 0)
                    sb.Append(Quote).Append(value.Replace("\"", "\"\"")).Append(Quote);
                else
                    sb.Append(value);
            }
            return sb.ToString();
        }

        /// <summary>Splits one record; a line that does not hold exactly expectedCount fields throws.</summary>
        public static string[] Split(string value, int expectedCount)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if (quoted)
                {
                    if (c != Quote)
                        field.Append(c);
                    else if (i + 1 < value.Length && value[i + 1] == Quote)
                        field.Append(value[++i]);
                    else
                        quoted = false;
                }
                else if (c == Quote)
                    quoted = true;
                else if (c == m_delimiter)
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else
                    field.Append(c);
            }
            if (quoted)
                throw new FormatException("Unterminated quoted field in CSV record: " + value);
            fields.Add(field.ToString());
            if (fields.Count != expectedCount)
                throw new FormatException(string.Format("CSV record holds {0} fields, {1} expected: {2}", fields.Count, expectedCount, value));
            return fields.ToArray();
        }
    }
}
