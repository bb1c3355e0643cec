// Written from its callers (049 Ellavan.Common.MicrosoftGraph, 101, 102): a JSON object, as read
// by JsonDeserializer.
using System.Collections.Generic;
using System.Text;

namespace Ellavan.Common.AzureApi.JSON
{
    /// <summary>
    /// A JSON object: its members by name (case-sensitive, as sent; a repeated name keeps the last
    /// value).
    /// </summary>
    public class JsonNode
    {
        public JsonNode()
        {
            Properties = new Dictionary<string, JsonVal>();
        }

        public Dictionary<string, JsonVal> Properties { get; }

        /// <summary>
        /// True when the member is there and holds a simple value (string, number or boolean); the
        /// value is its text.
        /// </summary>
        public bool TryGetProperty(string name, out string value)
        {
            if (Properties.TryGetValue(name, out var val) && val.Type == JsonValueType.ValueTypeSimple)
            {
                value = val.GetValue();
                return true;
            }
            value = null;
            return false;
        }

        /// <summary>
        /// The same as TryGetProperty (the name BatcherPolicy reads a header under).
        /// </summary>
        public bool TryGetValue(string name, out string value)
        {
            return TryGetProperty(name, out value);
        }

        /// <summary>
        /// True when the member is there and holds an object.
        /// </summary>
        public bool TryGetJsonNode(string name, out JsonNode node)
        {
            if (Properties.TryGetValue(name, out var val) && val.Type == JsonValueType.ValueTypeObject)
            {
                node = val.GetNodeValue();
                return true;
            }
            node = null;
            return false;
        }

        /// <summary>
        /// True when the member is there and holds an array (which may be empty).
        /// </summary>
        public bool TryGetJsonNodes(string name, out ICollection<JsonVal> values)
        {
            if (Properties.TryGetValue(name, out var val) && val.Type == JsonValueType.ValueTypeArray)
            {
                values = val.GetValues();
                return true;
            }
            values = null;
            return false;
        }

        /// <summary>
        /// The object written back as JSON text.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            Write(sb);
            return sb.ToString();
        }

        internal void Write(StringBuilder sb)
        {
            sb.Append('{');
            bool first = true;
            foreach (var property in Properties)
            {
                if (!first)
                    sb.Append(',');
                first = false;
                JsonVal.WriteString(sb, property.Key);
                sb.Append(':');
                property.Value.Write(sb);
            }
            sb.Append('}');
        }
    }
}
