using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.AzureApi.JSON;

namespace Ellavan.Common.MicrosoftGraph
{
    /// <summary>
    /// The MandatoryProperties list below is reused from the generic parser, so both classes
    /// require the same properties.
    /// </summary>
    public class CollectionParserToObjectNode : ICollectionParser<MsGraphDirectoryObject>
    {
        private readonly GenericCollectionParser<MsGraphDirectoryObject> _parser;

        public CollectionParserToObjectNode()
        {
            // CreateMsGraphObject takes an IEnumerable of pairs while the generic parser's
            // callback passes an IDictionary; the method group still binds because IDictionary
            // implements that enumerable.
            _parser = new GenericCollectionParser<MsGraphDirectoryObject>(CreateMsGraphObject);
        }

        public static readonly IEnumerable<string> MandatoryProperties = GenericCollectionParser<MsGraphDirectoryObject>.MandatoryProperties;

        public IEnumerable<MsGraphDirectoryObject> Parse(JsonNode jsonNode)
        {
            return _parser.Parse(jsonNode);
        }

        /// <summary>
        /// Copies the parsed id, takes the OData type property (matched case-insensitively) into
        /// its own field, and keeps every other pair in Properties.
        /// </summary>
        private static MsGraphDirectoryObject CreateMsGraphObject(System.Guid id, IEnumerable<KeyValuePair<string, string>> properties)
        {
            var msGraphObj = new MsGraphDirectoryObject
            {
                Id = id
            };

            var props = new List<KeyValuePair<string, string>>();

            foreach (var property in properties)
            {
                if (string.Equals(JsonPropertyNames.OdataType, property.Key, System.StringComparison.OrdinalIgnoreCase))
                {
                    msGraphObj.OdataType = property.Value;
                }
                else
                {
                    props.Add(property);
                }
            }

            // When the OData type was the only property, Properties is left at whatever default
            // the model gives it rather than set to an empty dictionary.
            if (props.Any())
            {
                // The pairs come from the generic parser's Dictionary, so the keys are already
                // unique and ToDictionary cannot hit a duplicate.
                msGraphObj.Properties = props.ToDictionary(k => k.Key, k => k.Value);
            }

            return msGraphObj;
        }
    }
}
