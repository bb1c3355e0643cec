using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Ellavan.Auditing.Services.Lists
{
    /// <summary>
    /// Missing from the tree; written from its callers here and from 011's EllaVanListsUtils
    /// (ParseOmitListRow, IsValidPrefix), which does the same for the ADA parts.
    /// </summary>
    public static class ListsUtils
    {
        public const char Wildcard = '*';

        public const char ObjectPropertyDelimiter = '.';

        /// <summary>
        /// True when the text holds a '*' and something else, e.g. "user*". A lone "*" is not a
        /// pattern: such entries stay exact keys, found by the "*" fallbacks of the containers.
        /// </summary>
        public static bool HasWildcards(string data)
        {
            if (string.IsNullOrEmpty(data) || data.IndexOf(Wildcard) < 0)
                return false;

            foreach (char ch in data)
            {
                if (ch != Wildcard)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The same rule as HasWildcards, under the name the omit containers use.
        /// </summary>
        public static bool IsWildCardsSymbol(string data) => HasWildcards(data);

        /// <summary>
        /// Unless parseProp is set, "type.property" is split at the first dot (later parts are
        /// dropped); otherwise the whole trimmed row is the type.
        /// </summary>
        public static ContainerItem CreateContainerItem(string data, bool parseProp)
        {
            var item = new ContainerItem();
            string buffer = data.Trim();

            if (!parseProp && buffer.IndexOf(ObjectPropertyDelimiter) >= 0)
            {
                string[] values = buffer.Split(ObjectPropertyDelimiter);
                item.ObjectType = values[0].Trim();
                item.PropertyName = values[1].Trim();
            }
            else
            {
                item.ObjectType = buffer;
            }

            return item;
        }

        /// <summary>
        /// The list file's path beside the executing module (the program's folder), as 011's
        /// PropertyNamesProcessor.GetFilePathByExecModule builds it: a leading ".\" is dropped and a
        /// name starting with "\" is appended as it is. A rooted name comes back unchanged.
        /// </summary>
        public static string GetFilePathByExecModule(string fname)
        {
            string ret = AppDomain.CurrentDomain.BaseDirectory;
            if (ret.EndsWith("\\"))
                ret = ret.Remove(ret.LastIndexOf("\\"));
            if (fname.StartsWith(@".\"))
                fname = fname.Remove(0, 2);
            if (fname.StartsWith("\\"))
                ret += fname;
            else
                ret = Path.Combine(ret, fname);

            return ret;
        }

        /// <summary>
        /// The rows of a list file in 011's TxtFileReader format: trimmed, blank rows and rows
        /// starting with '#' skipped, "key;value" split at the first ';' (a row without one has an
        /// empty value). A missing file gives no rows.
        /// </summary>
        internal static IList<KeyValuePair<string, string>> ReadListRows(string path)
        {
            var rows = new List<KeyValuePair<string, string>>();
            if (!File.Exists(path))
                return rows;

            foreach (string line in File.ReadAllLines(path, Encoding.Default))
            {
                string row = line.Trim();
                if (row.Length == 0 || row[0] == '#')
                    continue;

                int separator = row.IndexOf(';');
                if (separator < 0)
                    rows.Add(new KeyValuePair<string, string>(row, string.Empty));
                else
                    rows.Add(new KeyValuePair<string, string>(row.Substring(0, separator).Trim(), row.Substring(separator + 1).Trim()));
            }

            return rows;
        }

        /// <summary>
        /// The rows as a map; a repeated key keeps the value of its last row.
        /// </summary>
        internal static IDictionary<string, string> ReadListData(string path)
        {
            var data = new Dictionary<string, string>();
            foreach (var row in ReadListRows(path))
                data[row.Key] = row.Value;
            return data;
        }

        internal static IEnumerable<string> ReadListKeys(string path)
        {
            return ReadListData(path).Keys;
        }
    }
}
