using System.Collections;
using System.Collections.Generic;

namespace Ellavan.O365.AzureAd.Snapshot
{
    /// <summary>
    /// The data structure that encapsulate logic for search snapshot data
    /// </summary>
    public abstract class SnapshotStorage< T > : IEnumerable< T >
    {
        /// <summary>
        /// Search for the first instrance of entity . Support comparator API.
        /// </summary>
        /// <param name="request">Searched criteria</param>
        /// <returns>Null or Founded Data</returns>
        public abstract T FindOne( SearchRequest request );

        /// <summary>
        /// Search all satisfied data  in snapshot. Support comparator API.
        /// </summary>
        /// <param name="request">Searched criteria</param>
        /// <returns>Collection of found data</returns>
        public abstract IEnumerable< T > FindAll( SearchRequest request );


        /// <summary>
        /// Enumerator for all data in snapshot file
        /// </summary>
        public abstract IEnumerator< T > GetEnumerator();

        /// <summary>
        /// The non-generic enumerator hands off to the typed one.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
