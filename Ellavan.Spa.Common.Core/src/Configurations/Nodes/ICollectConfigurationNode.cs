/*
 * Disposable accessor for a single collect-configuration IACNode; IManagedObjectSitReportingNode
 * extends it.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.AuditCore.Common;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public interface ICollectConfigurationNode : IDisposable
    {
        IACNode GetCollectConfigurationNode();
    }
}
