/*
 * Empty snapshot storage: FindOne returns default(T), which is null for reference types, while
 * FindAll and enumeration yield no items at all.
 */
using System.Collections;
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd.Snapshot
{
    /// <summary>
    /// Stub back compatibility. Use for creation empty snapshot directory.
    /// </summary>
    public class SnapshotStorageStub< T > : SnapshotStorage< T >
    {
        public override T FindOne( SearchRequest request )
        {
            return default(T);
        }

        public override IEnumerable< T > FindAll( SearchRequest request )
        {
            return new List<T>();
        }

        public override IEnumerator< T > GetEnumerator()
        {
            var result = new List<T>();
            return result.GetEnumerator();
        }
    }
}
