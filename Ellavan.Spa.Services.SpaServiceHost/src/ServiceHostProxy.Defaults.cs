// The constructor that Program (console mode) and HostWindowsService call, missing from the tree:
// it hands the product's configuration server and subscription manager to the full constructor and
// leaves the initialization data to its default builder (null factory).
using System;
using Ellavan.AuditCore;
using Ellavan.AuditCore.ConfigServer;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Configurations;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Services.SpaServiceHost.HostManagement;

namespace Ellavan.Spa.Services.SpaServiceHost
{
    internal partial class ServiceHostProxy
    {
        internal ServiceHostProxy(IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> hostConfigurationManager,
            ICreationPolicy<IEventLogWriter> eventLogWriterCreationPolicy,
            ICreationPolicy<IEventLogWriter> eventLogWriterCreationPolicy2,
            IServicePingConfiguration taskServicePingConfiguration,
            IHostManagementCommandProvider hostManagementCommandProvider,
            TimeSpan taskServiceProxyCloseTimeout,
            CancellationToken cancellationToken)
            : this(hostConfigurationManager, ConfigServerFactory.GetInstance, ConfigSubscriptionsMgrFactory.GetInstance, null,
                eventLogWriterCreationPolicy, eventLogWriterCreationPolicy2, taskServicePingConfiguration,
                hostManagementCommandProvider, taskServiceProxyCloseTimeout, cancellationToken)
        {
        }
    }
}
