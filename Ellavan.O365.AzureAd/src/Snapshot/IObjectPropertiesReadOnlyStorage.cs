/*
 * Disposable read side of a store of property contexts, looked up by object Guid.
 */
using System;

namespace Ellavan.O365.AzureAd.Snapshot
{
    public interface IObjectPropertiesReadOnlyStorage : IDisposable
    {
        IObjectPropertiesContext GetObjectProperties(Guid objectGuid);

        bool Contains(Guid objectId);
    }
}
