/*
 * Presents an object-id-keyed file map as a SnapshotStorage. Searches pass the first criterion to
 * SnapshotStorageSearcher.SearchObjectId, and both search results and enumeration can be narrowed
 * by an optional filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Auditing.Services;
using Ellavan.Common.Services;

namespace Ellavan.O365.AzureAd.Snapshot
{
    internal class ObjectIdMapSnapshotStorage<T> : SnapshotStorage<T>
    {
        /// <summary>
        /// For enumeration, an item for which Filter returns true is left out; search results go
        /// through the filter's sequence overload instead.
        /// </summary>
        private readonly IFilter<T> _filter;
        private readonly IFileDataMap<Guid, T> _snapshotStorage;

        public ObjectIdMapSnapshotStorage(IFileDataMap<Guid, T> snapshotStorage, IFilter<T> filter = null)
        {
            this._snapshotStorage = snapshotStorage;
            _filter = filter;
        }

        public override T FindOne(SearchRequest request)
        {
            // The burst flag lets the searcher stop at the first match, and FirstOrDefault gives
            // default(T) when nothing matches.
            return this.SearchByObjectIdMap(request, true).FirstOrDefault();
        }

        public override IEnumerable<T> FindAll(SearchRequest request)
        {
            return SearchByObjectIdMap(request, false);
        }

        private IEnumerable<T> SearchByObjectIdMap(SearchRequest request, bool busrtOnFirstAccept)
        {
            // A request with no criteria returns an empty list, not the whole storage.
            if (!request.Criteria.Any())
            {
                return new List<T>();
            }

            // Only the first criterion is used; any further criteria in the request are ignored.
            var correctAccesses = SnapshotStorageSearcher.SearchObjectId(_snapshotStorage, request.Criteria.First(), burstOnFirst: busrtOnFirstAccept);

            return _filter == null ? correctAccesses : _filter.Filter(correctAccesses);
        }

        public override IEnumerator<T> GetEnumerator()
        {
            return this.GetIterator().GetEnumerator();
        }

        private IEnumerable<T> GetIterator()
        {
            // Enumeration is lazy, so each pass reads the map again and applies the filter at that
            // time.
            foreach (var val in _snapshotStorage)
            {
                if (_filter == null || !_filter.Filter(val))
                {
                    yield return val;
                }
            }
        }
    }
}
