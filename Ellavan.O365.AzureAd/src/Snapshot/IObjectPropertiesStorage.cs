/*
 * Adds writes to the read-only store: create, update and delete contexts by Guid, with a separate
 * Commit call.
 */
using System;

namespace Ellavan.O365.AzureAd.Snapshot
{
    public interface IObjectPropertiesStorage : IObjectPropertiesReadOnlyStorage
    {
        IObjectPropertiesContext Create(Guid objectId);

        void Update(IObjectPropertiesContext obj);

        void Delete(Guid objectId);
        void Commit();
    }
}
