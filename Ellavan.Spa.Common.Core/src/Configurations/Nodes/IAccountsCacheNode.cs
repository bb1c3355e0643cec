/*
 * Disposable store that saves and fetches item IACNodes keyed by a container id together with an
 * item value.
 */
using System;
using Ellavan.AuditCore;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public interface IAccountsCacheNode : IDisposable
    {
        bool StoreItemNode(string containerId, string itemValue, IACNode itemNode);
        IACNode GetItemNode(string containerId, string itemValue);
    }
}
