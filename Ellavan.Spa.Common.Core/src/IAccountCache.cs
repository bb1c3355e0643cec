/*
 * Caches Account objects by container id and item value, with a Try-prefixed lookup and a remove
 * that reports success.
 */
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Configurations.Nodes.Helpers;
using Ellavan.AuditCore;

namespace Ellavan.Spa.Common.Core
{
    public interface IAccountCache
    {
        void SetAccount(string containerId, string itemValue, Account account);
        bool RemoveAccount(string containerId, string itemValue);
        Account TryGetAccount(string containerId, string itemValue);
    }
}
