/*
 * Adds timeout and database configuration nodes to the collect-configuration accessor it extends,
 * so it is disposable as well.
 */
using Ellavan.AuditCore;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public interface IManagedObjectSitReportingNode : ICollectConfigurationNode
    {
        IACNode GetTimeoutConfigurationNode();
        IACNode GetDatabaseConfigurationNode();
    }
}
