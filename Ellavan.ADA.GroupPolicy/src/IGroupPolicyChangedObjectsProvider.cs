using System.Collections.Generic;

namespace Ellavan.ADA.GroupPolicy
{
    /// <summary>
    /// Provides list of changed objects and additional information about them.
    /// </summary>
    interface IGroupPolicyChangedObjectsProvider
    {
        /// <summary>
        /// Returns the objects changed since the last collection.
        /// </summary>
        IList<GroupPolicyObjectChange> GetChanges();
    }
}
