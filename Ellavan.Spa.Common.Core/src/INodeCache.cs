/*
 * Disposable cache of IACNodes keyed by container id and item value, with set, get and remove;
 * IAccountCache uses the same two-part key for accounts.
 */
using System;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Configurations.Nodes.Helpers;
using Ellavan.AuditCore;

namespace Ellavan.Spa.Common.Core
{
    public interface INodeCache:IDisposable
    {
        void SetNode(string containerId, string itemValue, IACNode node);
        IACNode GetNode(string containerId, string itemValue);
        void RemoveNode(string containerId, string itemValue);
    }
}
