/*
 * Presents several snapshot storages as one, asking each in the order of the constructor's
 * sequence; lookups stop at the first storage that finds a match, while listing and enumeration
 * chain all results lazily without removing duplicates.
 */
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd.Snapshot
{
    public class CompositeSnapshotStorage<T> : SnapshotStorage<T>
    {
        private readonly IEnumerable<SnapshotStorage<T>> _internalStorages = new List<SnapshotStorage<T>>();

        public CompositeSnapshotStorage(IEnumerable<SnapshotStorage<T>> internalStorages)
        {
            _internalStorages = internalStorages;
        }

        /// <summary>
        /// Returns the first non-null result; if no storage finds one, returns default, which is
        /// null for reference types.
        /// </summary>
        public override T FindOne(SearchRequest request)
        {
            foreach (var storage in _internalStorages)
            {
                var result = storage.FindOne(request);
                if (result != null)
                {
                    return result;
                }
            }

            return default;
        }

        public override IEnumerable<T> FindAll(SearchRequest request)
        {
            foreach (var storage in _internalStorages)
            {
                foreach (var obj in storage.FindAll(request))
                {
                    yield return obj;
                }
            }
        }

        /// <summary>
        /// Enumeration is deferred: each storage is walked only as the caller advances.
        /// </summary>
        public override IEnumerator<T> GetEnumerator()
        {
            return GetAllObjects().GetEnumerator();
        }

        private IEnumerable<T> GetAllObjects()
        {
            foreach (var storage in _internalStorages)
            {
                foreach (var obj in storage)
                {
                    yield return obj;
                }
            }
        }
    }
}
