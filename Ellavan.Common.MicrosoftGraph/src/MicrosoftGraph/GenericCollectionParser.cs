/*
 * Turns a JSON node shaped like a Graph collection response into a list of T. It reads the "value"
 * array, skips entries that are not objects or have no id, collects each remaining entry's scalar
 * properties except id into a dictionary, and passes the Guid parsed from the id plus that
 * dictionary to the creator given at construction. Non-conforming input yields an empty or shorter
 * list rather than an error, except for a malformed id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.AzureApi.JSON;

namespace Ellavan.Common.MicrosoftGraph
{
    public class GenericCollectionParser<T> : ICollectionParser<T>
    {
        private readonly Func<System.Guid, IDictionary<string, string>, T> _creator;

        public GenericCollectionParser(Func<System.Guid, IDictionary<string, string>, T> creator)
        {
            _creator = creator;
        }

        /// <summary>
        /// Lists only id, the one property without which an entry is skipped.
        /// </summary>
        public static readonly IEnumerable<string> MandatoryProperties = new List<string> {JsonPropertyNames.Id};

        public IEnumerable<T> Parse(JsonNode jsonNode)
        {
            JsonVal childrenValue;
            var result = new List<T>();
            // A missing or non-array "value" returns an empty list, never null.
            if (!jsonNode.Properties.TryGetValue(JsonPropertyNames.Value, out childrenValue))
            {
                return result;
            }

            if (childrenValue.Type != JsonValueType.Array)
            {
                return result;
            }

            foreach (var child in childrenValue.GetValues())
            {
                if (child.Type != JsonValueType.Node)
                {
                    continue;
                }

                var childNode = child.GetNodeValue();

                string idStr;

                // An entry without an id is dropped silently instead of failing the whole parse.
                if (!childNode.TryGetProperty(JsonPropertyNames.Id, out idStr))
                {
                    continue;
                }

                var props = new Dictionary<string, string>();

                if (childNode.Properties != null && childNode.Properties.Any())
                {
                    foreach (var prop in childNode.Properties)
                    {
                        // Only scalar values are kept, so nested objects and arrays are dropped,
                        // and id is excluded case-insensitively because it is passed separately.
                        if (prop.Value.Type == JsonValueType.Value && !(prop.Key.Equals(JsonPropertyNames.Id, StringComparison.OrdinalIgnoreCase)))
                        {
                            props.Add(prop.Key, prop.Value.GetValue());
                        }
                    }
                }

                // The Guid constructor throws on an id that is not in a GUID format, which ends
                // the whole parse with no partial result.
                var item = _creator(new System.Guid(idStr), props);

                result.Add(item);
            }

            return result;
        }
    }
}
