using System;
using System.Collections.Generic;

namespace Ellavan.ADA.Common.Snapshot
{
    /// <summary>
    /// Exposes set of read-only properties to be used to access storage content.
    /// </summary>
    public interface IObjectPropertiesReadOnlyStorage<T>
    {
        /// <summary>
        /// Gets list of available writing contexts.
        /// </summary>
        IEnumerable<IObjectPropertiesContext> GetObjectProperties(T id);

        /// <summary>
        /// Gets list of storage objects.
        /// </summary>
        IEnumerable<IObjectPropertiesContext> StorageObjects { get; }

        /// <summary>
        /// Returns true if object with specified id is contained in the current storage.
        /// </summary>
        /// <param name="id">Object id.</param>
        /// <returns>true if contained, false otherwise.</returns>
        bool Contains(T id);
    }
}
