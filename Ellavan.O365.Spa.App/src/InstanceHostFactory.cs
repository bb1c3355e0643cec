/*
 * Builds instance hosts as ServiceHostProxy objects that share the factory's injected services,
 * differing in how the per-instance item configuration is prepared beforehand. The
 * new-configuration path has the configuration manager create an item configuration and stamps its
 * tenants' default start time with the current UTC time, while the existing-configuration path
 * fetches one instead and leaves it unchanged. Each host gets its own lock object from the
 * threading model.
 */
using System;

using Ellavan.O365.Spa.Core.Configurations;
using Ellavan.O365.Spa.Core.Configurations.Nodes;
using Ellavan.O365.Spa.Core.DataClassification;
using Ellavan.O365.Spa.Core.Instance;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.UserAgent.Interfaces;

internal sealed class InstanceHostFactory
{
	#region Fields/Constructor

	private readonly ConfigurationManager _configurationManager;
	private readonly IManagedObjectNode _objects;
	private readonly IThreadingModel _threadingModel;
	private readonly IUserAgentProcessor<string> _userAgentProcessor;

	private readonly ICreationPolicy<IEventLogWriter> _eventLoggerFactory;

	private readonly ICreationPolicy<IAuditRecordClassifier> _auditRecordClassifierFactory;
	private readonly Func<IHealthDataProvider, bool> _performanceCounterFactory;
	private readonly IOmitHolder<SpDocumentOmitList> _omitHolder;
	private readonly ISpSourceHolder _spSourceHolder;

	/// <summary>
	/// Only the configuration manager, managed object node and threading model are null-checked;
	/// the other dependencies are stored as given and handed on to every proxy.
	/// </summary>
	public InstanceHostFactory(ConfigurationManager configurationManager, IManagedObjectNode objects, IThreadingModel threadingModel,
		IUserAgentProcessor<string> userAgentProcessor, ICreationPolicy<IAuditRecordClassifier> auditRecordClassifierFactory,
		IOmitHolder<SpDocumentOmitList> omitHolder, ISpSourceHolder spSourceHolder, Func<IHealthDataProvider, bool> performanceCounterFactory, ICreationPolicy<IEventLogWriter> eventLoggerFactory)
	{
		_configurationManager = Throw.IfNullElseReturn(configurationManager, nameof(configurationManager));
		_objects = Throw.IfNullElseReturn(objects, nameof(objects));

		_threadingModel = Throw.IfNullElseReturn(threadingModel, nameof(threadingModel));

		_auditRecordClassifierFactory = auditRecordClassifierFactory;
		_performanceCounterFactory = performanceCounterFactory;
		_omitHolder = omitHolder;
		_spSourceHolder = spSourceHolder;

		_userAgentProcessor = userAgentProcessor;

		_eventLoggerFactory = eventLoggerFactory;
	}

	#endregion

	#region Methods

	public IInstanceHost CreateHostWithNewConfiguration(InstanceConfiguration instanceConfiguration, IHostConfigurationManager<HostItemKey, InstanceConfiguration> parentHostConfigurationManager,
		ILockPolicy defaultLockPolicy, ICreationPolicy<IManagedObjectNode> objectPolicy)
	{
		IManagedObjectConfiguration taskConfiguration = CreateItemConfiguration(instanceConfiguration);

		// The proxy's lock object is created here, separate from the one given to the item
		// configuration in CreateItemConfiguration.
		return new ServiceHostProxy(instanceConfiguration, parentHostConfigurationManager, _threadingModel.CreateLockObject(), defaultLockPolicy, objectPolicy, _userAgentProcessor,
			_omitHolder, _spSourceHolder, _auditRecordClassifierFactory, _performanceCounterFactory, _eventLoggerFactory);
	}


	public IInstanceHost CreateHostWithExistingConfiguration(InstanceConfiguration instanceConfiguration, IHostConfigurationManager<HostItemKey, InstanceConfiguration> parentHostConfigurationManager,
		ILockPolicy defaultLockPolicy, ICreationPolicy<IManagedObjectNode> objectPolicy)
	{
		var taskConfiguration = CreateItemConfigurationForAlerts(instanceConfiguration);

		return new ServiceHostProxy(instanceConfiguration, parentHostConfigurationManager, _threadingModel.CreateLockObject(), defaultLockPolicy, objectPolicy, _userAgentProcessor,
			_omitHolder, _spSourceHolder, _auditRecordClassifierFactory, _performanceCounterFactory, _eventLoggerFactory);
	}

	private IManagedObjectConfiguration CreateItemConfiguration(InstanceConfiguration taskConfiguration)
	{
		// A fresh lock object from the threading model goes to the new configuration, so it does
		// not share a lock with the proxy.
		IManagedObjectConfiguration result = _configurationManager.CreateItemConfiguration(_objects, taskConfiguration, _threadingModel.CreateLockObject());

		Utils.ExecuteWithLock(result, () =>
		{
			// TenantsInfo is read, changed and assigned back to the property inside
			// Utils.ExecuteWithLock on the result, rather than changed only through the local
			// copy.
			var tenantInfo = result.TenantsInfo;
			tenantInfo.DefaultStartTime = DateTime.UtcNow;

			result.TenantsInfo = tenantInfo;
		});

		return result;
	}

	private IManagedObjectConfiguration CreateItemConfigurationForAlerts(InstanceConfiguration taskConfiguration)
	{
		// Passes true as the last argument and does not set DefaultStartTime.
		return _configurationManager.GetItemConfiguration(_objects, taskConfiguration, _threadingModel.CreateLockObject(), true);
	}

	#endregion
}
