/*
 * Navigates from the configuration root to the IACNodes for common settings, managed objects,
 * collector meta information, collector settings and usage statistics. Managed objects are
 * reachable through their root node, as a collection, or one at a time by id. Collector meta
 * information is reachable through its parent node, by collector id, or through an overload that
 * takes no id.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.AuditCore.Common;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public interface IConfigurationRootNode : IDisposable
    {
        IACNode GetCommonSettingsNode();

        IACNode GetManagedObjectNode(string managedObjectId);
        IACNode GetManagedObjectRootNode();
        ICollection<IACNode> GetManagedObjectNodes();

        IACNode GetCollectorsMetaInformationNode();
        IACNode GetCollectorMetaInformationNode(string collectorId);
        IACNode GetCollectorMetaInformationNode();

        IACNode GetCommonCollectorSettingsNode();
        IACNode GetCollectorSettingsNode(string collectorId);

        IACNode GetUsageStatisticsSettingsNode();
    }
}
