/*
 * Builds tree collectors over the group endpoint of a Graph connection. The owners and
 * transitiveMembers collectors are shortcuts for the general collector, which takes the name of
 * the group property to walk. Each collector pairs a resolver for that endpoint and property with
 * a parser, and holds an LRU cache of capacity 20000000. The resolver requests the parser's
 * mandatory properties plus any properties the caller asks for.
 */
using System.Collections.Generic;
using Ellavan.Common.AzureApi;

namespace Ellavan.Common.MicrosoftGraph
{
    public class TreeCollectorFactory
    {
        public ITreeCollector CreateGroupOwnersCollector(IGraphApiConnection msGraphApiConnection, IEnumerable<string> requestedProperties = null, bool extended = false)
        {
            return CreateGroupCollector(msGraphApiConnection, @"owners", requestedProperties, extended);
        }

        public ITreeCollector CreateGroupMembershipCollector(IGraphApiConnection msGraphApiConnection, IEnumerable<string> requestedProperties = null, bool extended = false)
        {
            return CreateGroupCollector(msGraphApiConnection, @"transitiveMembers", requestedProperties, extended);
        }

        public ITreeCollector CreateGroupCollector(IGraphApiConnection msGraphApiConnection, string treeProperty, IEnumerable<string> requestedProperties = null, bool extended = false)
        {
            // The group endpoint comes from the RelativePath of a new MsGraphGroup, and the tree
            // property is passed on as the resolver's next-link property argument.
            return CreateGroupCollector(msGraphApiConnection, new MsGraphGroup().RelativePath, treeProperty, requestedProperties, extended);
        }

        private static ITreeCollector CreateGroupCollector(IGraphApiConnection graphApiConnection,
                                                           string endpoint, string nextLinkProperty,
                                                           IEnumerable<string> requestedProperties,
                                                           bool extended)
        {
            // Always request mandatory properties
            ICollectionParser<MsGraphDirectoryObject> collectionParser = new CollectionParserToObjectNode();
            // Mandatory properties come first and caller properties are appended with no removal
            // of duplicates, so a mandatory name the caller repeats appears twice.
            var collectionOfRequestedProperties = new List<string>(CollectionParserToObjectNode.MandatoryProperties);
            // A null list means only the mandatory properties are requested.
            if (requestedProperties != null)
            {
                collectionOfRequestedProperties.AddRange(requestedProperties);
            }

            const int lruCacheCapacity = 20000000;
            var treeCollector = new TreeCollector(new DirectCollectionResolver(graphApiConnection, endpoint, nextLinkProperty, collectionOfRequestedProperties), collectionParser, extended, lruCacheCapacity);
            return treeCollector;
        }
    }
}
