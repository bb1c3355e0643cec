/*
 * Dependencies handed to a container at startup: the host configuration manager, throttling
 * period, separate Sit and AIC license managers, status provider, log writer and event factories,
 * and lock and creation policies. The first eleven properties are read-only. The last five also
 * have setters, so they can be filled in after the object is built.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Core.Logging;
using Ellavan.O365.Spa.DataClassification;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Sit.Config.Provider;
using Ellavan.Spa.Common.Sit.StatusStorage.StatusProvider;

namespace Ellavan.O365.Spa.Sit.Container {
	public interface IInitializationData {
		IHostConfigurationManager<HostItemKey, InstanceConfiguration> HostConfigurationManager {
			get;
		}
		TimeSpan ThrottlingPeriod {
			get;
		}
		ILicenseManager LicenseManager {
			get;
		}
		ILicenseManager AicLicenseManager {
			get;
		}
		IStatusProvider StatusProvider {
			get;
		}
		IConfigurationNodesHolder ConfigurationNodesHolder {
			get;
		}
		IDataSetWriter<LogEventInfo> LogWriter {
			get;
		}
		ISpoStateInTimeLogEventFactory StateInTimeLogEventFactory {
			get;
		}
		IStateInTimeLogEventFactory AicLogEventFactory {
			get;
		}
		/// <summary>
		/// One of two distinct lock policies: this one guards managed object configuration, while
		/// UpdateConfigurationNodesLockPolicy guards node updates.
		/// </summary>
		ILockPolicy ManagedObjectConfigurationLockPolicy {
			get;
		}
		IContextCreationPolicy<IManagedObjectConfiguration, IACNode, HostItemKey> ManagedObjectConfigurationCreationPolicy {
			get;
		}
		SitDcReceiverManager DcReceiverManager {
			get;
			set;
		}
		ILockPolicy UpdateConfigurationNodesLockPolicy {
			get;
			set;
		}
		ICreationPolicy<IConfigurationRootNode> ConfigurationRootNodeFactory {
			get;
			set;
		}
		ManagedObject ManagedObject {
			get;
			set;
		}
		IRootNode RootNode {
			get;
			set;
		}
	}
}
