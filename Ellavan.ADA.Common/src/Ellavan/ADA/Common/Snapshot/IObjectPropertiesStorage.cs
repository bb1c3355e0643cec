using System;

namespace Ellavan.ADA.Common.Snapshot
{
    /// <summary>
    /// Implements object property storage backed by snapshot file. Used to gather data neccessary
    /// for GroupPolicy snapshot comparison.
    /// </summary>
    public interface IObjectPropertiesStorage :
        IObjectPropertiesReadOnlyStorage<Guid>, 
        IObjectPropertiesReadOnlyStorage<string>
    {
        /// <summary>
        /// Deletion is by Guid only, although lookups accept either a Guid or a string.
        /// </summary>
        bool Delete(Guid objectId);
    }
}
