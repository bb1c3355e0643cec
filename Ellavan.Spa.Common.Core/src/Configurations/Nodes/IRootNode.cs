/*
 * Top-level accessor to the configuration, licenses, license usage, product license state,
 * managed-object data collection status, accounts cache, audit archive and Ddc nodes.
 */
using System;
using Ellavan.AuditCore;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public interface IRootNode : IDisposable
    {
        IACNode GetConfigurationNode();
        IACNode GetLicensesNode();
        IACNode GetLicenseUsageNode();
        IACNode GetProductLicenseStateNode();
        IACNode GetManagedObjectsDataCollectionStatusNode();

        IACNode GetAccountsCacheNode();
        IACNode GetAuditArchiveNode();
        IACNode GetDdcNode();
    }
}
