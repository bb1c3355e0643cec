using System;

namespace Ellavan.ADA.Common.Snapshot
{
    /// <summary>
    /// Represents builder for object property maps. Inherits abilities 
    /// to create map content storage and store temporal data in system memory.
    /// </summary>
    /// <typeparam name="T">Type of object identifiers the map is used for.</typeparam>
    public interface IObjectPropertiesMapBuilder<in T> : IContentsStorage, ISnapshotMapDataStorage
    {
        /// <summary>
        /// Builds map based on previously stored contents and temporal data.
        /// </summary>
        IObjectPropertiesStorageMap<T> BuildMap();
    }
}
