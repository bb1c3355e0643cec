/*
 * Decorates another collection parser. The extractor first picks a sub-node out of the incoming
 * JSON, and only that node reaches the inner parser, so a nested payload can reuse a parser
 * written for a top-level collection.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Ellavan.Common.AzureApi.JSON;

namespace Ellavan.Common.MicrosoftGraph
{
    public class CollectionParserWrapOverExtractor<T> : ICollectionParser<T>
    {
        private readonly IJsonNodeExtractor _extractor;
        private readonly ICollectionParser<T> _parser;

        public CollectionParserWrapOverExtractor(IJsonNodeExtractor jsonNodeExtractor, ICollectionParser<T> innerParser)
        {
            _extractor = jsonNodeExtractor;
            _parser = innerParser;
        }

        public IEnumerable<T> Parse(JsonNode jsonNode)
        {
            // Whatever the extractor returns is passed on as is, with no null check at this level.
            var value = _extractor.Extract(jsonNode);
            return _parser.Parse(value);
        }
    }
}
