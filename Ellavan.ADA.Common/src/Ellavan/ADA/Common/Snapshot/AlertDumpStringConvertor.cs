/*
 * Turns an object properties context into one line, the object id followed by "#key#value" for
 * each property, and reads such lines back into key and value pairs.
 */
using System.Collections.Generic;
using System.Text;
using Ellavan.ADA.Common.Utils;

namespace Ellavan.ADA.Common.Snapshot
{
    public static class AlertDumpStringConvertor
    {
        public static string ConvertToAlertDumpString(IObjectPropertiesContext context, bool escape = true, System.Action<StringBuilder> appendFunc = null)
        {
            var builder = new StringBuilder(512);
            // The id comes first, and appendFunc may add text right after it. Null values are
            // skipped: with escape off, id "X" and {a:"1", b:null, c:"2"} give "X#a#1#c#2".
            builder.Append(context.ObjectId);

            if (appendFunc != null)
                appendFunc(builder);

            foreach (var objproperty in context)
            {
                if (objproperty.Value == null)
                    continue;

                // The internal id property is skipped because the id already leads the line.
                if (objproperty.Key.EqualsCaseInsensitive(kObjectPropertyNames.InternalApplicationDirectoryObjectId))
                    continue;

                // With escape off, a '#' inside a key or value splits it when the line is read
                // back.
                var key = escape ? CharacterEscaper.EscapeString(objproperty.Key) : objproperty.Key;
                var value = escape ? CharacterEscaper.EscapeString(objproperty.Value) : objproperty.Value;

                builder.AppendFormat("#{0}#{1}", key, value);
            }

            return builder.ToString();
        }

        /// <summary>
        /// The properties of a string ConvertToAlertDumpString wrote: the key and value pairs after the object
        /// id, unescaped (SnapshotPropertiesStorage). A trailing key without a value is left out.
        /// </summary>
        public static IEnumerable<KeyValuePair<string, string>> ParseProperties(string dump)
        {
            string[] items = dump.Split('#');
            for (int i = 1; i + 1 < items.Length; i += 2)
                yield return new KeyValuePair<string, string>(CharacterEscaper.UnescapeString(items[i]), CharacterEscaper.UnescapeString(items[i + 1]));
        }

        /// <summary>
        /// Expects at least one '#': the text before the first one is stored under the internal id
        /// key, and each later segment is split on a tab into key and value. A repeated key
        /// overwrites the earlier one, with case ignored.
        /// </summary>
        internal static IDictionary<string, string> ConvertToObjectPropertiesDictionary(string csvstroka)
        {
            var properties = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase)
            {
                [kObjectPropertyNames.InternalApplicationDirectoryObjectId] = csvstroka.Substring(0, csvstroka.IndexOf("#", System.StringComparison.Ordinal))
            };

            string[] items = csvstroka.Split('#');
            for (int i = 1; i < items.Length; i++)
            {
                string[] arr = items[i].Split("\t".ToCharArray());
                properties[CharacterEscaper.UnescapeString(arr[0])] = CharacterEscaper.UnescapeString(arr[1]);
            }
            return properties;
        }
    }
}
