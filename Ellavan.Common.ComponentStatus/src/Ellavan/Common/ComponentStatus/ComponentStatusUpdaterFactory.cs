/*
 * Wires a DependentStatusUpdater for one subsystem. It loads the container configuration and the
 * stored status configuration, then picks the subsystem entry by name. It builds the converter
 * with the global forwarding strategy and reports results through a CollectionStatusReporter.
 */
using System;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;

namespace Ellavan.Common.ComponentStatus
{
	public static class ComponentStatusUpdaterFactory
	{
		public static IComponentStatusUpdater CreateStatusUpdater(Guid containerId, Guid auditedSystemId, string subsystemName, IComponentStatusReader statusReader)
		{
			var configurationProvider
			   = new CommonContainerConfigurationProvider(containerId, auditedSystemId);

			var configuration = configurationProvider.GetConfiguration();

			var configStorage = new StatusConfigurationStorage();
			var statusConfiguration = configStorage.Load();
			// List.Find yields null when no entry matches subsystemName, and that null is passed
			// on to the updater.
			var subsystemConfiguration = statusConfiguration.SubsystemConfiguration.Find(x => x.SubsystemId == subsystemName);

			var converter
			   = new ComponentStatusConverter(configuration, statusConfiguration.StatusForwardingStrategy);

			var componentStatusSetter = new CollectionStatusReporter(containerId, auditedSystemId, subsystemName);

			var updater = new DependentStatusUpdater(subsystemConfiguration, converter, statusReader, componentStatusSetter);

			return updater;
		}
	}
}
