// The constructor HostLauncher.Run calls (without a log event factory), missing from the tree: it
// hands the full constructor the product's own host event factory (120 HostLogEventFactory).
using Ellavan.O365.Spa.App.Configurations;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Core.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Logging;

internal sealed partial class ServiceHost
{
	public ServiceHost(string instanceName, IHostConfigurationManager<HostItemKey, InstanceConfiguration> hostConfigurationManager, ICreationPolicy<IEventLogWriter> eventLogWriterCreationPolicy, ICreationPolicy<IEventLogWriter> eventLogWriterCreationPolicyForItemLevelEvents, ConfigSectionHandler configurationParameters, CancellationToken cancellationToken)
		: this(instanceName, hostConfigurationManager, eventLogWriterCreationPolicy, eventLogWriterCreationPolicyForItemLevelEvents, new HostLogEventFactory(), configurationParameters, cancellationToken)
	{
	}
}
