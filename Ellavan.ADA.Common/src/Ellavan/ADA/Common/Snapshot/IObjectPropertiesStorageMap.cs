using System.Collections.Generic;

namespace Ellavan.ADA.Common.Snapshot
{
    /// <summary>
    /// Represents generic map from strongly typed object ID to a ObjectPropertiesContext object.
    /// </summary>
    /// <typeparam name="T">Type of object ID the map is used for.</typeparam>
    public interface IObjectPropertiesStorageMap<in T> : IEnumerable<MapRow>
    {
        /// <summary>
        /// Queries map with major key.
        /// </summary>
        /// <param name="key">Major key to be queried.</param>
        /// <param name="query">Query information, used to directly query major key map.</param>
        /// <returns>Object information associated with the key if found, empty string otherwise.</returns>
        bool TryQueryMap(T key, out MapQuery query);
    }
}
