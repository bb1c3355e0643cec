/*
 * Converts objects to a single delimited text line and back. Subclasses map an object to and from
 * an ObjectTextModel that holds named single-value and multi-value properties. Each property is
 * written as its name, the name/value delimiter and its escaped value. Properties are separated by
 * the property delimiter, with the single-value ones first. Parsing splits on the same delimiters
 * and treats any value containing the multi-value delimiter as a list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Ellavan.Common.Services.IO
{
    public abstract class BaseObjectTextConverter<T> : IObjectTextConverter<T>
    {
        protected abstract ObjectTextModel ConvertToProperties(T obj);
        protected abstract T ConvertFromProperties(ObjectTextModel model);

        public string ConvertToString(T obj)
        {
            ObjectTextModel model = ConvertToProperties(obj);
            var sb = new StringBuilder();
            List<KeyValuePair<string, string>> plainProperties = model.Properties.ToList();
            for (int i = 0; i < plainProperties.Count; i++)
            {
                AppendProperty(sb, plainProperties[i]);
                // A delimiter follows each plain property except the last, unless multi-value
                // properties come after it; two plain and no multi-value properties give two
                // entries with one delimiter between them.
                if (model.MutiValueProperties.Count > 0 || i < plainProperties.Count - 1)
                    sb.Append(StringEscaper.SNAPSHOT_PROPERTIES_DELIMITER);
            }
            List<KeyValuePair<string, IEnumerable<string>>> mvProperties = model.MutiValueProperties.ToList();
            for (int i = 0; i < mvProperties.Count; i++)
            {
                AppendMutiValueProperty(sb, mvProperties[i]);
                if (i < mvProperties.Count - 1)
                    sb.Append(StringEscaper.SNAPSHOT_PROPERTIES_DELIMITER);
            }

            return sb.ToString();
        }

        protected static void AppendProperty(StringBuilder sb, KeyValuePair<string, string> property)
        {
            sb.Append(property.Key);
            sb.Append(StringEscaper.SNAPSHOT_PROPERTIES_NAMEVALUE_DELIMITER);
            // A null value adds nothing after the name/value delimiter, so parsing sees an empty
            // value for that name.
            sb.Append(property.Value == null ? null : StringEscaper.EscapeString(property.Value));
        }

        protected static void AppendMutiValueProperty(StringBuilder sb, KeyValuePair<string, IEnumerable<string>> mvProperty)
        {
            sb.Append(mvProperty.Key);
            sb.Append(StringEscaper.SNAPSHOT_PROPERTIES_NAMEVALUE_DELIMITER);
            // Every value, including the last, is followed by the multi-value delimiter, and that
            // trailing delimiter is how ParseToModel recognizes a list, even one with a single
            // element.
            foreach (var value in mvProperty.Value)
            {
                sb.Append(value == null ? null : StringEscaper.EscapeString(value));
                sb.Append(StringEscaper.MULTIVALUE_DELIMITER);
            }
        }

        public T ConvertFromString(string str)
        {
            // Strips any trailing characters of Environment.NewLine, so a line read together with
            // its terminator still parses.
            str = str.TrimEnd(Environment.NewLine.ToCharArray());
            ObjectTextModel model = ParseToModel(str);

            return ConvertFromProperties(model);
        }

        protected static ObjectTextModel ParseToModel(string str)
        {
            var res = new ObjectTextModel();

            string[] property;
            foreach (var entry in str.Split(StringEscaper.SNAPSHOT_PROPERTIES_DELIMITER))
            {
                property = entry.Split(StringEscaper.SNAPSHOT_PROPERTIES_NAMEVALUE_DELIMITER);
                // Entries with no name/value delimiter, including the single empty entry that an
                // empty string produces, are logged and skipped. Only the first two split parts
                // are used, and a repeated name overwrites the earlier value.
                if (property.Length > 1)
                {
                    string value = property[1];
                    if (value.IndexOf(new string(StringEscaper.MULTIVALUE_DELIMITER), StringComparison.Ordinal) >= 0)
                    {
                        List<string> parsedValues = value.Split(StringEscaper.MULTIVALUE_DELIMITER).Select(v => StringEscaper.UnescapeString(v)).ToList();
                        res.MutiValueProperties[property[0]] = parsedValues;
                    }
                    else
                    {
                        res.Properties[property[0]] = StringEscaper.UnescapeString(value);
                    }
                }
                else
                {
                    System.Diagnostics.Trace.TraceWarning("Property of {0} doens't have value", property[0]);
                }
            }
            return res;
        }
    }
}
