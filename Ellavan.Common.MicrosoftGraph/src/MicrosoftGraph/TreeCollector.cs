/*
 * Collects the directory objects linked to an id, can walk nested groups into a tree, and caches
 * results per id in one LRU cache. Collect checks the cache first, otherwise calls CollectInternal
 * with a fresh processed map and stores any non-null result. CollectInternal resolves the id's
 * JSON and parses it into objects. In extended mode it also fills Childs for each group item,
 * taking the children from the cache, from the processed map or from a recursive call. Dispose
 * drops the cache, so Collect must not be called afterwards.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.AzureApi.JSON;

namespace Ellavan.Common.MicrosoftGraph
{
    public class TreeCollector : ITreeCollector
    {
        /// <summary>
        /// Not readonly, because Dispose sets it to null.
        /// </summary>
        private LruCache<Guid, IEnumerable<MsGraphDirectoryObject>> _cache;
        private readonly IDirectCollectionResolver _directCollectionResolver;
        private readonly ICollectionParser<MsGraphDirectoryObject> _collectionParser;
        private readonly bool _extended;

        /// <summary>
        /// cacheCapacity goes to the LRU cache unchanged.
        /// </summary>
        public TreeCollector(IDirectCollectionResolver directCollectionResolver, ICollectionParser<MsGraphDirectoryObject> collectionParser, bool extended = false, int cacheCapacity = 20000000)
        {
            _directCollectionResolver = directCollectionResolver;
            _collectionParser = collectionParser;
            _extended = extended;
            _cache = new LruCache<Guid, IEnumerable<MsGraphDirectoryObject>>(cacheCapacity);
        }

        public IEnumerable<MsGraphDirectoryObject> Collect(Guid id)
        {
            var result = _cache.Get(id);
            if (result == null)
            {
                var processed = new Dictionary<Guid, IEnumerable<MsGraphDirectoryObject>>();
                result = CollectInternal(id, processed);
                if (result != null)
                {
                    // Rechecked before adding, because the recursive walk can already have cached
                    // this id when a nested group points back to it.
                    if (_cache.Get(id) == null)
                    {
                        _cache.Add(id, result);
                    }
                }
            }

            return result;
        }

        protected IEnumerable<MsGraphDirectoryObject> CollectInternal(Guid id, IDictionary<Guid, IEnumerable<MsGraphDirectoryObject>> processed)
        {
            var result = new List<MsGraphDirectoryObject>();
            // A null node yields an empty list, which Collect still caches because the list is not
            // null.
            var jsonNode = _directCollectionResolver.Resolve(id.ToString());
            if (jsonNode == null)
            {
                return result;
            }
            
            var responce = _collectionParser.Parse(jsonNode);
            result.AddRange(responce);

            if (_extended)
            {
                // The id is recorded before recursing, so a group reached again through a cycle
                // reuses this parsed sequence instead of recursing without end.
                processed.Add(id, responce);
                foreach(var item in result)
                {
                    if (string.Equals(item.OdataType, CollectionNames.GroupOdataTypeValue, System.StringComparison.OrdinalIgnoreCase))
                    {
                        item.Childs = new List<MsGraphDirectoryObject>();

                        // Cached children are reused as they are, which skips both the processed
                        // check and any further walk below this group.
                        var cachedItems = _cache.Get(item.Id);
                        if (cachedItems != null)
                        {
                            item.Childs.AddRange(cachedItems);
                            continue;
                        }

                        // A group already reached in this walk reuses its recorded sequence;
                        // otherwise its subtree is collected recursively.
                        if (!processed.TryGetValue(item.Id, out var childs))
                        {
                            childs = CollectInternal(item.Id, processed);
                        }
                        
                        // Caching each group's children lets sibling branches and later Collect
                        // calls skip the resolver for that group.
                        if (_cache.Get(item.Id) == null)
                        {
                            _cache.Add(item.Id, childs);
                        }
                        item.Childs.AddRange(childs);
                    }
                }
            }

            return result;
        }

        public void Dispose()
        {
            _cache = null; // Help GC, to avoid gen2 collection assuming large arrays
        }
    }
}
