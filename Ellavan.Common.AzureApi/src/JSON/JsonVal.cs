// Written from its callers (049 Ellavan.Common.MicrosoftGraph, 101, 102): one JSON value, as read
// by JsonDeserializer.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Ellavan.Common.AzureApi.JSON
{
    /// <summary>
    /// A JSON value: nothing (null), a simple value kept as its text, an object (JsonNode) or an
    /// array of values.
    /// </summary>
    public class JsonVal
    {
        private readonly string _value;
        private readonly bool _isString;
        private readonly JsonNode _node;
        private readonly List<JsonVal> _values;

        public JsonVal()
        {
            Type = JsonValueType.ValueTypeInvalid;
        }

        /// <summary>
        /// A simple value; isString tells a JSON string from a number or boolean literal.
        /// </summary>
        internal JsonVal(string value, bool isString)
        {
            Type = JsonValueType.ValueTypeSimple;
            _value = value;
            _isString = isString;
        }

        public JsonVal(JsonNode node)
        {
            Type = JsonValueType.ValueTypeObject;
            _node = node;
        }

        internal JsonVal(List<JsonVal> values)
        {
            Type = JsonValueType.ValueTypeArray;
            _values = values;
        }

        public JsonValueType Type { get; }

        /// <summary>
        /// The text of a simple value (a string unescaped, a number or boolean as written); the
        /// JSON text of an object or array; null for a JSON null.
        /// </summary>
        public string GetValue()
        {
            switch (Type)
            {
                case JsonValueType.ValueTypeSimple:
                    return _value;
                case JsonValueType.ValueTypeInvalid:
                    return null;
                default:
                    return ToString();
            }
        }

        /// <summary>
        /// The elements of an array; null for any other kind.
        /// </summary>
        public ICollection<JsonVal> GetValues()
        {
            return _values;
        }

        /// <summary>
        /// The object; null for any other kind.
        /// </summary>
        public JsonNode GetNodeValue()
        {
            return _node;
        }

        /// <summary>
        /// The value written back as JSON text.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        internal void Write(StringBuilder sb)
        {
            switch (Type)
            {
                case JsonValueType.ValueTypeSimple:
                    if (_isString)
                        WriteString(sb, _value);
                    else
                        sb.Append(_value);
                    break;
                case JsonValueType.ValueTypeObject:
                    _node.Write(sb);
                    break;
                case JsonValueType.ValueTypeArray:
                    sb.Append('[');
                    for (int i = 0; i < _values.Count; i++)
                    {
                        if (i > 0)
                            sb.Append(',');
                        _values[i].Write(sb);
                    }
                    sb.Append(']');
                    break;
                default:
                    sb.Append("null");
                    break;
            }
        }

        internal static void WriteString(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (var c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    case '\b': sb.Append("\\b"); break;
                    case '\f': sb.Append("\\f"); break;
                    default:
                        if (c < ' ')
                            sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        else
                            sb.Append(c);
                        break;
                }
            }
            sb.Append('"');
        }
    }
}
