// Written from its callers (ConfigurationSyncHost.PerformDataCollection runs it through yx(),
// GetCurrentStatus through yy()); missing from the tree. One data collection pass over the
// instance hosts: the license is checked first, every host that is not open is reopened under its
// own lock, and the levels the status provider holds for each host are reported in the result.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Ellavan.Common.DataPathResolver;
using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Core.Instance;
using Ellavan.O365.Spa.Core.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.ContextFactory;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Common.Sit.StatusStorage.StatusProvider;
using Ellavan.Spa.Common.UserAgent.Interfaces;
using IManagedObjectNode = Ellavan.O365.Spa.Core.Configurations.Nodes.IManagedObjectNode;

internal sealed class CollectionJob
{
	private static readonly global::Common.Logging.ILog Logger = global::Common.Logging.LogManager.GetLogger(typeof(CollectionJob));

	private readonly IManagedObject _managedObject;
	private readonly ConcurrentDictionary<HostItemKey, IInstanceHost> _instanceHosts;
	private readonly ILicenseManager _licenseManager;
	private readonly IStatusProvider _statusProvider;
	private readonly CancellationToken _cancellationToken;

	public CollectionJob(IDataPathResolver dataPathResolver, IManagedObject managedObject, IManagedObjectNode managedObjectNode,
		ConcurrentDictionary<HostItemKey, IInstanceHost> instanceHosts, IHostConfigurationManager<HostItemKey, InstanceConfiguration> hostConfigurationManager,
		ILicenseManager licenseManager, IHealthDataProvider healthDataProvider, IContextFactory<IHealthDataProvider, HostItemKey> healthDataContextFactory,
		IStatusProvider statusProvider, IUserAgentProcessor<string> userAgentProcessor, DateTime utcNow, CancellationToken cancellationToken,
		IHostLogEventFactory logEventFactory)
	{
		_managedObject = managedObject;
		_instanceHosts = instanceHosts ?? new ConcurrentDictionary<HostItemKey, IInstanceHost>();
		_licenseManager = licenseManager;
		_statusProvider = statusProvider;
		_cancellationToken = cancellationToken;
	}

	/// <summary>Runs the collection pass.</summary>
	public DefaultDataCollectionTaskResult yx()
	{
		if (_licenseManager != null)
		{
			var license = _licenseManager.GetLicense();
			if (license == null || license.IsExpired || license.IsUnavailable)
				throw new InvalidOperationException("License is expired or unavailable");
		}

		foreach (var host in _instanceHosts)
		{
			if (_cancellationToken.IsCancellationRequested)
				return new LogLevelFilterResult(true);

			using (new AutoLock(host.Value))
			{
				if (!host.Value.IsOpened())
				{
					Logger.WarnFormat("Host [{0}] is not opened; reopening", host.Key.ItemValue);
					host.Value.Open();
				}
			}
		}

		return yy();
	}

	/// <summary>Reports the levels held for each host without running a pass.</summary>
	public LogLevelFilterResult yy()
	{
		var result = new LogLevelFilterResult(_cancellationToken.IsCancellationRequested);
		if (_statusProvider == null)
			return result;

		foreach (var host in _instanceHosts)
		{
			var levels = _statusProvider.GetItemsLevelMap(host.Key.ContainerId);
			LogEventLevel level;
			if (levels != null && levels.TryGetValue(host.Key, out level))
			{
				HashSet<LogEventLevel> set;
				if (!result.GetLevelsByHost().TryGetValue(host.Key, out set))
					result.GetLevelsByHost()[host.Key] = set = new HashSet<LogEventLevel>();
				set.Add(level);
				result.ReportedLogLevels.Add(level);
			}
		}
		return result;
	}
}
