/*
 * Locates the status node for one tenant and one audited system under the data collection status
 * root, as a tenant child holding an audited-system child, both named by GUID strings.
 * GetOrCreateStatusNode adds any missing level and then stores the root, while TryGetStatusNode
 * only reads. Both cache the found node in container, so later calls to either method return it
 * without querying the server again.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using static Ellavan.AuditCoreHelpers.DataCollectionStatus.DataCollectionStatusNames;

internal sealed class StatusNodeLocator
{
    private readonly IConfigServer configServer;
    private Guid tenantId;
    private Guid auditedSystemId;
    private IACNode container;

    internal StatusNodeLocator(Guid auditedSystem, Guid tenant,
        IConfigServer stParams)
    {
        tenantId = tenant;
        auditedSystemId = auditedSystem;
        configServer = stParams;
    }

    internal IACNode GetOrCreateStatusNode()
    {
        if (container == null)
        {
            IACNode dcsNode = configServer.RetrieveByPath(DataCollectionStatusRoot);
            bool store = false;
            // A lookup miss leaves tnt null, which selects the branch that creates both levels.
            dcsNode.ChildrenDict.TryGetValue(tenantId.ToString(ConfigServerNames.GUIDStringFormat),
                out var tnt);
            if (tnt == null)
            {
                tnt = dcsNode.AddChild(tenantId.ToString(ConfigServerNames.GUIDStringFormat));
                container = tnt.AddChild(auditedSystemId.ToString(ConfigServerNames.GUIDStringFormat));
                store = true;
            }
            else
            {
                tnt.ChildrenDict.TryGetValue(auditedSystemId.ToString(ConfigServerNames.GUIDStringFormat),
                    out container);
                if (container == null)
                {
                    container = tnt.AddChild(auditedSystemId.ToString(ConfigServerNames.GUIDStringFormat));
                    store = true;
                }
            }
            // Stores the whole root node only when a child was added, so an already existing pair
            // causes no write.
            if (store)
                configServer.Store(dcsNode, EnumStoreMode.Default);
        }
        return container;
    }

    internal bool TryGetStatusNode(out IACNode result)
    {
        result = null;
        if (container == null)
        {
            IACNode dcsNode = configServer.RetrieveByPath(DataCollectionStatusRoot);
            // A missing root, tenant or audited-system node returns false with result null, and
            // nothing is created.
            if (dcsNode == null) return false;
            dcsNode.ChildrenDict.TryGetValue(tenantId.ToString(ConfigServerNames.GUIDStringFormat),
                out var tnt);
            if (tnt == null) return false;
            tnt.ChildrenDict.TryGetValue(auditedSystemId.ToString(ConfigServerNames.GUIDStringFormat),
                out container);
            if (container == null) return false;
        }
        result = container;
        return true;
    }
}
