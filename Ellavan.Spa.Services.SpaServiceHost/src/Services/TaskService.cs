/*
 * Runs a container's default data collection across its hosts. Each host's remote task service is
 * asked to schedule collection, then the hosts are polled until none reports Running. After that a
 * change summary report is emailed, and the log levels it covered are returned. Service providers
 * are built from host configurations that belong to this container and appear in the managed
 * object's host list, and they are disposed only by the instance that built them. Status and
 * log-level queries use the same providers: connection failures are written to the host's health
 * data and become a null status or an Error level, while ping failures become
 * OperationCanceledException. A license check and the autodiscovery setting gate the work, and
 * report sending marks levels as reported up front, restoring them if sending throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Common.Logging;
using Ellavan.AuditCore;
using Ellavan.Common.DataPathResolver;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Configurations;
using Ellavan.Spa.Common.ContextProvider;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Reports;
using Ellavan.Spa.Common.Core.Reports.Email;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Helpers;
using Ellavan.Spa.Common.Services;
using Ellavan.Spa.Common.Storage;
using Ellavan.Spa.Core;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Core.Reports;
using Ellavan.Spa.Core.Reports.Email;
using Ellavan.Spa.Core.Services;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.Spa.Services.SpaServiceHost.Clients;
using Ellavan.Spa.Services.SpaServiceHost.Configurations;
using ConfigurationHelper = Ellavan.Spa.Common.Core.Configurations.ConfigurationHelper;
using IManagedObjectNode = Ellavan.Spa.Common.Core.Configurations.Nodes.IManagedObjectNode;
using IServiceProvider = Ellavan.Spa.Services.SpaServiceHost.Clients.IServiceProvider;
using LogEventLevel = Ellavan.Spa.Common.Core.Logging.LogEventLevel;
using ServiceLogEventLevel = Ellavan.Spa.Services.Interfaces.LogEventLevel;
using TaskStatus = Ellavan.Spa.Services.Interfaces.TaskStatus;

namespace Ellavan.Spa.Services.SpaServiceHost.Services
{
	internal sealed partial class TaskService : IDisposable
	{
		/// <summary>
		/// Every LogEventLevel value, handed whole to SetReportedLogLevels so each health provider
		/// marks all levels at once.
		/// </summary>
		private static readonly HashSet<LogEventLevel> AllEventLevels = EnumExtensions.GetValues<LogEventLevel>().ToHashSet();

		private readonly string _containerId;
		private readonly IManagedObjectNode _managedObjectNode;
		private readonly ILicenseManager _licenseManager;
		private readonly IHealthDataProvider _healthDataProvider;
		private readonly IStorage<LogEventLevel> _applicationLogStorage;
		private readonly IContextProvider<string, LogEventLevel> _applicationLogStorageCtxProvider;
		private readonly IContextProvider<string, Dictionary<HostItemKey, LogEventLevel>> _logStorageCtxProvider;
		private readonly CancellationToken _cancellationToken;
		private readonly Func<HostItemKey, IHealthDataProvider> _healthDataWriterFactory;
		private readonly Func<Dictionary<HostItemKey, HashSet<LogEventLevel>>> _collectHostsLogLevels;
		/// <summary>
		/// Shared set of container ids; while it holds this container's id, GetContainerTaskStatus
		/// reports Running without asking any host.
		/// </summary>
		private readonly ConcurrentSet<string> _defaultTasksContainerIds;
		/// <summary>
		/// Shared set that BeginDefaultDataCollection fills with this container's host keys;
		/// GetCollectingTaskStatus reports Running for any key in it without contacting the host.
		/// </summary>
		private readonly ConcurrentSet<HostItemKey> _defaultDataCollectionTaskCompletedItems;
		/// <summary>
		/// Assigned in Initialize rather than declared readonly, because both constructors set it
		/// through that method.
		/// </summary>
		private IDictionary<HostItemKey, IServiceProvider> _serviceProviders;
		/// <summary>
		/// True only when this instance built the providers itself; Dispose disposes provider
		/// objects only in that case.
		/// </summary>
		private bool _isOwnerObject;
		private readonly RepositoryConfiguration _repositoryConfiguration;
		private readonly HostLogEventFactory _logEventFactory;
		private readonly IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> _hostConfigurationManager;

		public event EventHandler OnDefaultDataCollectionStarted;

		public TaskService(string containerId
			, IManagedObjectNode managedObjectNode
			, IDataPathResolver dataPathResolver
			, IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> hostConfigurationManager
			, ConfigurationManager configurationManager
			, ILicenseManager licenseManager
			, IHealthDataProvider healthDataProvider
			, IStorage<LogEventLevel> applicationLogStorage
			, IContextProvider<string, LogEventLevel> applicationLogStorageCtxProvider
			, IContextProvider<string, Dictionary<HostItemKey, LogEventLevel>> logStorageCtxProvider
			, Func<Dictionary<HostItemKey, HashSet<LogEventLevel>>> collectHostsLogLevels
			, Func<HostItemKey, IHealthDataProvider> healthDataWriterFactory
			, ConcurrentSet<string> defaultTasksContainerIds
			, ConcurrentSet<HostItemKey> defaultDataCollectionTaskCompletedItems
			, ICreationPolicy<ITimerTaskScheduler> pingTaskScheduler
			, IThreadingModel threadingModel
			, CancellationToken cancellationToken
			, IServicePingConfiguration pingConfiguration = null)
		{
			_containerId = containerId;
			_managedObjectNode = managedObjectNode;
			_licenseManager = licenseManager;
			_healthDataProvider = healthDataProvider;
			_applicationLogStorage = applicationLogStorage;
			_applicationLogStorageCtxProvider = applicationLogStorageCtxProvider;
			_logStorageCtxProvider = logStorageCtxProvider;
			_cancellationToken = cancellationToken;
			_hostConfigurationManager = hostConfigurationManager;
			_healthDataWriterFactory = healthDataWriterFactory;
			_collectHostsLogLevels = collectHostsLogLevels;
			_defaultTasksContainerIds = defaultTasksContainerIds;
			_defaultDataCollectionTaskCompletedItems = defaultDataCollectionTaskCompletedItems;
			_repositoryConfiguration = CommonConfigurationHelper.GetRepositoryConfiguration(dataPathResolver);
			_logEventFactory = new HostLogEventFactory();

			// Runs last because CreateServiceProviders reads _managedObjectNode, _containerId and
			// _cancellationToken, which must already be assigned.
			Initialize(CreateServiceProviders(hostConfigurationManager, configurationManager, pingConfiguration), true);
		}

		/// <summary>
		/// Takes ready-made providers without owning them; every other field keeps its default
		/// value.
		/// </summary>
		public TaskService(IDictionary<HostItemKey, IServiceProvider> serviceProviders)
		{
			if (serviceProviders == null) throw new ArgumentNullException(nameof(serviceProviders));

			// Copies the dictionary so the Clear in Dispose empties only this copy and not the
			// caller's.
			Initialize(new Dictionary<HostItemKey, IServiceProvider>(serviceProviders), false);
		}

		private void Initialize(IDictionary<HostItemKey, IServiceProvider> serviceProviders, bool isOwnerObject)
		{
			if (serviceProviders == null) throw new ArgumentNullException(nameof(serviceProviders));

			_serviceProviders = serviceProviders;
			_isOwnerObject = isOwnerObject;
		}

		private static readonly ILog log = LogManager.GetCurrentClassLogger();

		public DefaultDataCollectionTaskResult ExecuteDefaultDataCollectionTask(bool force)
		{
			return Execute(force);
		}

		/// <summary>
		/// A result built with false carries the reported levels; OperationCanceledException yields
		/// a result built with true and no levels; any other exception is written to health data
		/// and rethrown.
		/// </summary>
		public DefaultDataCollectionTaskResult Execute(bool force)
		{
			try
			{
				// A zero delay is passed on unchanged to each host's
				// ScheduleDefaultDataCollectionTask.
				var duration = TimeSpan.Zero;

				// Returns an empty set when the license check stops the run, so the result then
				// carries no levels.
				var changeSummaryParameters = BeginDefaultDataCollection(duration, force);

				var result = new DefaultDataCollectionTaskResult(false);

				result.ReportedLogLevels.Assign(changeSummaryParameters);

				return result;
			}
			catch (OperationCanceledException)
			{
				LogUtils.LogOperationCanceled(log);

				return new DefaultDataCollectionTaskResult(true);
			}
			catch (Exception exception)
			{
				HostLogUtils.LogUnexpectedError(_healthDataProvider, exception);
				throw;
			}
		}

		/// <summary>
		/// The order matters: hosts are marked, the event is raised, the configuration and license
		/// are checked, every host is started, the loop waits for them, and the report is sent in
		/// finally.
		/// </summary>
		private HashSet<LogEventLevel> BeginDefaultDataCollection(TimeSpan delayInterval, bool force)
		{
			// Marking happens first, before the license check, so GetItemsTaskStatus shows every
			// host as Running for the whole run even if nothing is started.
			MarkCompletedDataCollectionTask(_serviceProviders.Keys);

			OnDefaultDataCollectionStarted?.Invoke(this, EventArgs.Empty);

			var reportConfiguration = LoadReportConfiguration();

			var recipients = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

			// Only enabled recipients are kept, and duplicates are dropped case-insensitively, so
			// "A@x" and "a@x" end up as one address.
			recipients.Assign(reportConfiguration.Recipients.Where(x => x.Value.Enabled).Select(x => x.Value.Email));

			var tempFolder = GetTempDataFolder(_repositoryConfiguration.Path, _containerId);

			if (!CanStartTask(recipients, tempFolder))
			{
				return new HashSet<LogEventLevel>();
			}

			// Read before collection starts, so the report uses the setting as it was at the
			// start.
			var collectWorkstations = IsCollectRequired();

			var changeSummaryParameters = new Dictionary<HostItemKey, ChangeSummaryReportParameters>();

			HashSet<LogEventLevel> reportedLogLevels;

			try
			{
				log.DebugFormat("Default data collection started. Container [{0}].", _containerId);

				// The Select builds one deferred action per host; each one, when run, stores that
				// host's parameters under its key, and a host whose scheduling failed stores null.
				ExceptionHelper.ExecuteWithCollectAllException<Exception>(_serviceProviders.Select(x =>
					BeginDataCollection(x, delayInterval, force, changeSummaryParameters)), "Default Data Collection");

				log.DebugFormat("Waiting finish tasks {0}", _containerId);

				// Blocks until every host has stopped reporting Running or cancellation is
				// requested.
				WaitWhileTasksCompleted(_serviceProviders);
			}

			finally
			{
				// In finally, so it runs even if starting or waiting threw; a cancellation throws
				// here and skips the report, otherwise the report is sent with whatever parameters
				// were gathered.
				_cancellationToken.ThrowIfCancellationRequested();

				log.DebugFormat("Default data collection finished. Container [{0}].", _containerId);

				reportedLogLevels = SendSummaryReport(changeSummaryParameters, reportConfiguration.EmailReportType, recipients, collectWorkstations, tempFolder);
			}

			return reportedLogLevels;
		}

		private void MarkCompletedDataCollectionTask(IEnumerable<HostItemKey> hostsKey)
		{
			foreach (var hostKey in hostsKey)
			{
				_defaultDataCollectionTaskCompletedItems.Add(hostKey);
			}
		}

		private bool IsCollectRequired()
		{
			bool result;

			// The collector node wrapper is disposed as soon as the workstation flag has been
			// read.
			using (var collectorNode = new CollectorNode2(_managedObjectNode.GetSpaCollectorNode(), true))
			{
				result = ConfigurationHelper.CollectWorkstation(collectorNode, true, false);
			}

			return result;
		}

		/// <summary>
		/// Sends nothing when autodiscovery is disabled; send failures are logged through
		/// LogUnexpectedExceptionToAppLog, and an empty set stands in when no levels were produced.
		/// </summary>
		private HashSet<LogEventLevel> SendSummaryReport(IDictionary<HostItemKey, ChangeSummaryReportParameters> changeSummaryParameters, EmailReportType emailReportType, HashSet<string> recipients,
			bool collectWorkstations, string tempFolder)
		{
			HashSet<LogEventLevel> reportedLogLevels = null;

			if (IsAutodiscoveryEnabled())
			{
				ActionHelper.ExecuteNoThrowAction(() =>
					{
						// The report data of the hosts is read here and released after the send.
						var reportDataContainers = GetChangeSummaryData(changeSummaryParameters);
						try
						{
							reportedLogLevels = SendDefaultDataCollectionReports(reportDataContainers, collectWorkstations, recipients, emailReportType, tempFolder);
						}
						finally
						{
							// The containers own per-host health providers and report data, so
							// they are released whether the send succeeded or threw.
							Utils.Dispose(reportDataContainers, false);
						}
						return;
					}, ex => LogUnexpectedExceptionToAppLog(ex, "Can't send change summary report")
					, typeof(OperationCanceledException));
			}

			return reportedLogLevels ?? new HashSet<LogEventLevel>();
		}

		/// <summary>
		/// Builds one container per host that has non-null parameters; if any step throws, the
		/// containers built so far are disposed and the exception is rethrown.
		/// </summary>
		private ICollection<ReportDataContainer> GetChangeSummaryData(IDictionary<HostItemKey, ChangeSummaryReportParameters> changeSummaryParameters)
		{
			var reportDataContainers = new List<ReportDataContainer>();

			try
			{
				foreach (var changeSummaryParameter in changeSummaryParameters.Where(x => x.Value != null))
				{
					// Opens the host's own health store at the HealthDataPath from that host's
					// parameters, single-threaded and with a null writer.
					var healthLogDataProvider = HealthDataProviderFactory.GetDefault(HealthDataProviderFactory.GetDefaultStorageAccessor(changeSummaryParameter.Value.HealthDataPath),
						new SingleThreadedModel(), new NullDataSetWriter<LogEventInfo>());
					var wrapper = WrappersHelper.CreateResourceWrapper<IHealthDataProvider>(healthLogDataProvider);

					try
					{
						// The report is built against this service's _healthDataProvider, not the
						// per-host provider opened above.
						var reportData = RepositoryReportBuilder.GetReport(changeSummaryParameter.Value, _healthDataProvider, _logEventFactory, true);

						var itemKey = new HostItemKey(changeSummaryParameter.Key);

						// Detach passes the per-host provider to the container, which disposes it
						// in its own Dispose.
						reportDataContainers.Add(new ReportDataContainer(GetItemDisplayName(itemKey), itemKey, wrapper.Detach(), reportData));
					}
					finally
					{
						// Runs whether or not the container was built, so a provider opened for a
						// host whose report failed is still released.
						wrapper?.Dispose();
					}
				}

				return reportDataContainers;
			}
			catch
			{
				reportDataContainers.Dispose(false);
				throw;
			}
		}

		private void WaitWhileTasksCompleted(IDictionary<HostItemKey, IServiceProvider> serviceProviders)
		{
			// Polls a copy so the caller's dictionary is never changed.
			var remaining = serviceProviders.ToDictionary(x => x.Key, x => x.Value);
			var waitPeriod = TimeSpan.FromSeconds(1);

			while (remaining.Any())
			{
				// Waits up to one second, returning early if cancellation is signalled, and the
				// next line then throws.
				_cancellationToken.WaitHandle.WaitOne(waitPeriod);
				_cancellationToken.ThrowIfCancellationRequested();

				// Each round queries every host still pending; for example, with three hosts of
				// which one finishes in the first second, only two are queried in the next round.
				remaining.RemoveWhere(x => TaskHasBeenCompleted(remaining[x], x));
			}
		}

		private bool TaskHasBeenCompleted(IServiceProvider serviceProvider, HostItemKey itemKey)
		{
			var taskStatus = GetTaskStatus(serviceProvider, itemKey);

			// A null status, which also comes from a connection failure, counts as completed, so
			// an unreachable host cannot keep the loop waiting.
			return taskStatus == null || taskStatus != TaskStatus.Running;
		}

		private bool CanStartTask(HashSet<string> recipients, string tempFolder)
		{
			// On an invalid license no host is started; the expired license notice goes out only
			// when autodiscovery is enabled, and a failure to send it is logged, not thrown.
			if (!IsLicenseValid())
			{
				log.InfoFormat("License is invalid. Container [{0}].", _containerId);

				if (IsAutodiscoveryEnabled())
				{
					ActionHelper.ExecuteNoThrowAction(() => SendExpiredLicenseReport(recipients, tempFolder), ex => LogUnexpectedExceptionToAppLog(ex, "Can't send expired license report"));
				}

				return false;
			}

			return true;
		}

		private bool IsLicenseValid()
		{
			// The license counts as valid only when it is neither expired nor unavailable;
			// GetLicense is called once for each test.
			return !_licenseManager.GetLicense().IsExpired && !_licenseManager.GetLicense().IsUnavailable;
		}

		private bool IsAutodiscoveryEnabled()
		{
			// Reloaded from the managed object node on every call, so the license path and the
			// report path each read the current setting.
			var autodiscoveryConfiguration = new Ellavan.Spa.Core.Configurations.Interfaces.Configuration(string.Empty);
			var configurationHelper = new Ellavan.Spa.Core.Common.Configurations.ConfigurationHelper();

			configurationHelper.Load(_managedObjectNode, autodiscoveryConfiguration, string.Empty, false);

			return autodiscoveryConfiguration.Enabled;
		}

		private void SendExpiredLicenseReport(HashSet<string> recipients, string tempFolder)
		{
			log.Info("Sending Expired License notification");

			var emailReportHelper = CreateEmailReportHelper(recipients, tempFolder);

			var sendEmailHandler = new SendEmailHandler(_logEventFactory, _healthDataProvider);

			try
			{
				// The handler is attached only for this send and detached in finally, so later
				// sends from the helper do not reach it.
				emailReportHelper.EmailSended += sendEmailHandler.OnEmailSended;
				emailReportHelper.SendExpiredLicenseReport();
				log.Info("Finished sending Expired License notification");
			}
			finally
			{
				emailReportHelper.EmailSended -= sendEmailHandler.OnEmailSended;
			}
		}

		private EmailReportHelper CreateEmailReportHelper(HashSet<string> recipients, string tempFolder)
		{
			var currentComputerName = NetworkHelper.GetCurrentComputerName();

			return new EmailReportHelper(recipients, _containerId, currentComputerName, tempFolder, _licenseManager, ProductInfo.Get(),
				LocalConstants.FunctionalityIsNotAvailable, _cancellationToken);
		}

		private ReportConfiguration LoadReportConfiguration()
		{
			return Ellavan.Spa.Common.Core.Configurations.HostConfigurationHelper.GetReportConfiguration(_managedObjectNode);
		}

		private static string GetTempDataFolder(string repoPath, string containerId)
		{
			// The container id is inserted into the repository pattern with invariant culture; the
			// result is then nested as managed object data path for the sub-product, its temp
			// folder, and the email folder beneath that.
			var containerRepoPath = string.Format(CultureInfo.InvariantCulture, RepositoryConstants.MANAGED_OBJECT_CONTAINER_PATTERN, containerId);

			return CommonConfigurationHelper.GetEmailDataFolder(CommonConfigurationHelper.GetTempDataFolder(CommonConfigurationHelper.GetManagedObjectDataPath(repoPath,
				containerRepoPath, ProductInfo.Get().SubProductName)));
		}

		/// <summary>
		/// Running if the shared set holds this container, otherwise Finished if the local health
		/// data marks the daily task done, otherwise null.
		/// </summary>
		public TaskStatus? GetContainerTaskStatus()
		{
			if (_defaultTasksContainerIds.Contains(_containerId))
			{
				return TaskStatus.Running;
			}

			if (_healthDataProvider.IsDailyTaskHasBeenCompleted())
			{
				return TaskStatus.Finished;
			}

			return null;
		}

		public HashSet<LogEventLevel> GetContainerLevels()
		{
			var hostLevels = GetHostLevels();

			// Joins the host levels that have entries with the stored application level, which
			// ToEnumerable expands into a sequence.
			var applicationLevels = hostLevels.Concat(ApplicationLevels.ToEnumerable()).ToHashSet();

			return applicationLevels;
		}

		private HashSet<LogEventLevel> GetHostLevels()
		{
			var levels = _healthDataProvider.GetLogEventsSummary();

			// Levels with a zero count are dropped; for example {Error: 0, Warning: 3} becomes
			// {Warning}.
			return new HashSet<LogEventLevel>(levels.Where(x => x.Value != 0u).Select(x => x.Key));
		}

		/// <summary>
		/// Read from the context provider under this container's id on every access.
		/// </summary>
		private LogEventLevel ApplicationLevels => _applicationLogStorageCtxProvider.Get(_containerId);
		/// <summary>
		/// Queries each host's remote health service; a host that cannot be reached contributes
		/// Error.
		/// </summary>
		public Dictionary<HostItemKey, HashSet<LogEventLevel>> GetItemsLevels()
		{
			return _serviceProviders.ToDictionary(x => x.Key, x => GetLogItemLevels(x.Value, x.Key));
		}

		public Dictionary<HostItemKey, TaskStatus?> GetItemsTaskStatus()
		{
			return _serviceProviders.ToDictionary(x => x.Key, x => GetCollectingTaskStatus(x.Value, x.Key));
		}

		/// <summary>
		/// Hosts already marked in the shared completed set are reported Running without a remote
		/// call; otherwise Running and Finished pass through and any other status, or a failed
		/// call, gives null.
		/// </summary>
		private TaskStatus? GetCollectingTaskStatus(IServiceProvider serviceProvider, HostItemKey itemKey)
		{
			if (!_defaultDataCollectionTaskCompletedItems.Contains(itemKey))
			{
				var taskStatus = GetTaskStatus(serviceProvider, itemKey);

				if (taskStatus == TaskStatus.Running)
				{
					return TaskStatus.Running;
				}

				if (taskStatus == TaskStatus.Finished)
				{
					return TaskStatus.Finished;
				}

				return null;
			}

			return TaskStatus.Running;
		}

		private HashSet<LogEventLevel> GetLogItemLevels(IServiceProvider serviceProvider, HostItemKey itemKey)
		{
			// Combines the remote levels, converted to the local enum, with the level stored
			// locally for this host.
			var levels = new HashSet<LogEventLevel>(GetHostItemLevels(serviceProvider, itemKey).Concat(GetHostLogItemLevels(itemKey).ToEnumerable()));

			return levels;
		}

		private HashSet<LogEventLevel> GetHostItemLevels(IServiceProvider serviceProvider, HostItemKey itemKey)
		{
			var levels = new HashSet<LogEventLevel>(GetHostItemLogEventLevels(serviceProvider, itemKey).Select(TypeConverter.Convert));

			return levels;
		}

		private LogEventLevel GetHostLogItemLevels(HostItemKey key)
		{
			var levels = _logStorageCtxProvider.Get(key.ContainerId);
			// A host with no stored entry yields default(LogEventLevel).
			var result = levels.TryGetValue(key, default(LogEventLevel));

			return result;
		}

		/// <summary>
		/// Provider objects are disposed only when this instance built them, but the dictionary is
		/// always cleared.
		/// </summary>
		public void Dispose()
		{
			if (_isOwnerObject)
			{
				_serviceProviders.Values.Dispose(false);
			}

			_serviceProviders.Clear();
		}

		private Action BeginDataCollection(KeyValuePair<HostItemKey, IServiceProvider> item, TimeSpan delayInterval, bool force, IDictionary<HostItemKey, ChangeSummaryReportParameters> dictionary)
		{
			// Deferred so the collector runs it; keys come from a dictionary, so each Add uses a
			// distinct key.
			return () => dictionary.Add(item.Key, DefaultDataCollectionTaskHasBeenExecuted(item.Value, delayInterval, force, item.Key));
		}

		/// <summary>
		/// Connection failures are logged to the application log and to the host's health data, and
		/// null is returned; OperationCanceledException, including a converted ping failure, is
		/// rethrown and ends the whole run.
		/// </summary>
		private ChangeSummaryReportParameters DefaultDataCollectionTaskHasBeenExecuted(IServiceProvider serviceProvider, TimeSpan delayInterval, bool force, HostItemKey itemKey)
		{
			ChangeSummaryReportParameters changeSummaryReportParameters = null;

			try
			{
				using (var wrapper = ConnectToTaskService(serviceProvider))
				{
					changeSummaryReportParameters = wrapper.Get().ScheduleDefaultDataCollectionTask(delayInterval, force);
				}
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception exception)
			{
				log.Error(string.Format("Can't connect to service. HostKey: {0}. Error Message: {1}.", itemKey, exception));

				_healthDataWriterFactory(itemKey).AppendRecord(HostEventsHelper.GetConnectItemError(itemKey.ItemValue, exception.Message));
			}

			return changeSummaryReportParameters;
		}

		/// <summary>
		/// Same handling as the other remote calls, with false as the fallback after a connection
		/// failure.
		/// </summary>
		private bool IsAgentDeploying(IServiceProvider serviceProvider, HostItemKey itemKey)
		{
			bool result;

			try
			{
				using (var wrapper = ConnectToTaskService(serviceProvider))
				{
					result = wrapper.Get().IsAgentDeploying();
				}
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception exception)
			{
				log.Error(string.Format("Can't connect to service. HostKey: {0}. Error Message: {1}.", itemKey, exception));

				_healthDataWriterFactory(itemKey).AppendRecord(HostEventsHelper.GetConnectItemError(itemKey.ItemValue, exception.Message));

				result = false;
			}

			return result;
		}

		/// <summary>
		/// Null after a connection failure, which the wait loop treats as completed and
		/// GetCollectingTaskStatus reports as null.
		/// </summary>
		private TaskStatus? GetTaskStatus(IServiceProvider serviceProvider, HostItemKey itemKey)
		{
			TaskStatus? result;

			try
			{
				using (var wrapper = ConnectToTaskService(serviceProvider))
				{
					result = wrapper.Get().GetDefaultDataCollectionTaskStatus();
				}
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception exception)
			{
				log.Error(string.Format("Can't connect to service. HostKey: {0}. Error Message: {1}.", itemKey, exception));

				_healthDataWriterFactory(itemKey).AppendRecord(HostEventsHelper.GetConnectItemError(itemKey.ItemValue, exception.Message));

				result = null;
			}

			return result;
		}

		/// <summary>
		/// Same handling as GetTaskStatus, but it reads the synchronization task status instead.
		/// </summary>
		private TaskStatus? GetSynchronizationTaskStatus(IServiceProvider serviceProvider, HostItemKey itemKey)
		{
			TaskStatus? result;

			try
			{
				using (var wrapper = ConnectToTaskService(serviceProvider))
				{
					result = wrapper.Get().GetSynchronizationTaskStatus();
				}
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception exception)
			{
				log.Error(string.Format("Can't connect to service. HostKey: {0}. Error Message: {1}.", itemKey, exception));

				_healthDataWriterFactory(itemKey).AppendRecord(HostEventsHelper.GetConnectItemError(itemKey.ItemValue, exception.Message));

				result = null;
			}

			return result;
		}

		private HashSet<ServiceLogEventLevel> GetHostItemLogEventLevels(IServiceProvider serviceProvider, HostItemKey itemKey)
		{
			try
			{
				using (var wrapper = ConnectToHealthService(serviceProvider))
				{
					var levels = wrapper.Get().GetLogEventsSummary();

					// Keeps only the levels with a nonzero count, in the service's enum.
					var hasEntriesLevels = levels.Where(x => x.Value != 0u).Select(x => x.Key).ToHashSet();

					return hasEntriesLevels;
				}
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception exception)
			{
				log.Error(string.Format("Can't connect to service. HostKey: {0}. Error Message: {1}.", itemKey, exception));

				_healthDataWriterFactory(itemKey).AppendRecord(HostEventsHelper.GetConnectItemError(itemKey.ItemValue, exception.Message));

				// An unreachable host is reported as having Error entries, so the failure shows up
				// in its levels.
				return new HashSet<ServiceLogEventLevel> { ServiceLogEventLevel.Error };
			}
		}

		/// <summary>
		/// Marks every level as reported on the service's provider and on each host provider before
		/// sending, so the returned sets can be restored if the send fails; the last parameter is
		/// passed to the email helper as its temp folder.
		/// </summary>
		private HashSet<LogEventLevel> SendDefaultDataCollectionReports(ICollection<ReportDataContainer> reportDataContainers, bool collectWorkStations, HashSet<string> recipients, EmailReportType emailReportType,
			string plainTextResourceKey)
		{
			log.Info("Generating Change Summary Report");

			var emailReportHelper = CreateEmailReportHelper(recipients, plainTextResourceKey);

			var sendEmailHandler = new SendEmailHandler(_logEventFactory, _healthDataProvider);
			var currentHostsAndAppLevels = new HashSet<LogEventLevel>(AllEventLevels);
			var tempHostsAndAppLevels = _healthDataProvider.SetReportedLogLevels(AllEventLevels);
			var logLevelsForHostsUsedInReport = reportDataContainers.ToDictionary(x => x.HostKey(), x => x.HealthDataProvider().SetReportedLogLevels(AllEventLevels));
			var tempHostsLevels = _collectHostsLogLevels();
			// Combines the levels returned from the hosts' SetReportedLogLevels calls with the
			// levels collected from all hosts.
			var usedHostsLevels = logLevelsForHostsUsedInReport.SelectMany(x => x.Value).Union(tempHostsLevels.SelectMany(x => x.Value));
			// Loaded before sending so the same value can be saved back if sending throws.
			var tempServicesLevels = _applicationLogStorage.Load();
			// The returned set is the union of the host, service-provider and stored application
			// levels, and it is returned even when no report is sent.
			var tempLevels = usedHostsLevels.Union(tempHostsAndAppLevels).Union(tempServicesLevels.ToEnumerable()).ToHashSet();

			try
			{
				emailReportHelper.EmailSended += sendEmailHandler.OnEmailSended;

				// The email items are produced only when the helper enumerates them.
				var emailChangeItems = new CreationPolicyAdapter<IEnumerable<IACNode>>(() => GetEmailChangeItems(reportDataContainers));

				reportDataContainers.ToDictionary(x => x.HostKey().ItemId, x => x.HealthDataProvider());

				// A report goes out only when some host produced report data or some host has
				// collected levels.
				if (logLevelsForHostsUsedInReport.Any() || tempHostsLevels.Any())
				{
					emailReportHelper.SendReport(emailChangeItems, collectWorkStations, emailReportType, tempLevels);
					log.Info("Finished generating Change Summary Report");
				}
				else
				{
					//log no records
					log.Info("No records in Change Summary Report");
				}

				return tempLevels;
			}
			catch
			{
				// Restores the not-reported state on the service provider and on each host
				// provider with the sets captured earlier, and saves the stored application levels
				// back before rethrowing.
				_healthDataProvider.SetNotReportedLogLevels(tempHostsAndAppLevels);

				foreach (var reportDataContainer in reportDataContainers)
				{
					reportDataContainer.HealthDataProvider().SetNotReportedLogLevels(logLevelsForHostsUsedInReport[reportDataContainer.HostKey()]);
				}

				_applicationLogStorage.Save(tempServicesLevels);

				throw;
			}
			finally
			{
				emailReportHelper.EmailSended -= sendEmailHandler.OnEmailSended;
			}
		}
		/// <summary>
		/// An iterator: nothing runs until it is enumerated, the managed object is looked up at the
		/// first step, and cancellation is checked before every yielded node.
		/// </summary>
		private IEnumerable<IACNode> GetEmailChangeItems(IEnumerable<ReportDataContainer> reportDataContainers)
		{
			IManagedObject managedObject = new Ellavan.Spa.Core.Common.Configurations.ConfigurationHelper().GetManagedObject(_managedObjectNode);

			foreach (var reportDataContainer in reportDataContainers)
			{
				// Builds the nodes for one host from its report data, the collector id parsed as a
				// Guid, the host's display name and invariant culture.
				IEnumerable<IACNode> emailChangeNodes = new EmailChangeItemsFactory<string, long>(reportDataContainer.ReportData().Get(), new Guid(ProductInfo.Get().CollectorId), managedObject, reportDataContainer.ItemDisplayName(), _healthDataProvider,
					CultureInfo.InvariantCulture, _logEventFactory)
					.Create();

				foreach (var node in emailChangeNodes)
				{
					_cancellationToken.ThrowIfCancellationRequested();

					yield return node;
				}
			}
		}

		/// <summary>
		/// Keeps only this container's configurations, and of those only hosts listed in the
		/// managed object; the rest are logged at debug level and skipped.
		/// </summary>
		private IDictionary<HostItemKey, IServiceProvider> CreateServiceProviders(IHostConfigurationManager<HostItemKey, SpaServiceConfiguration> hostConfigurationManager
			, ConfigurationManager configurationManager
			, IServicePingConfiguration pingConfiguration)
		{
			var serviceProviders = new Dictionary<HostItemKey, IServiceProvider>();

			try
			{
				var configurations = hostConfigurationManager.GetItems().Where(NeededToReportConfiguration).ToList();
				var hosts = Ellavan.Spa.Services.SpaServiceHost.Configurations.HostConfigurationHelper.GetItems(_managedObjectNode);

				foreach (var configuration in configurations)
				{
					if (hosts.Contains(configuration.Key))
					{
						var spServiceProvider = Factory.GetServiceProvider(configurationManager.GetItemConfiguration(_managedObjectNode, configuration, new NoLockPolicy(), true).ProviderConfigFile,
							pingConfiguration, _cancellationToken);

						serviceProviders.Add(configuration.Key, spServiceProvider);
					}
					else
					{
						log.DebugFormat(CultureInfo.InvariantCulture, "Host '{0}' not exists in current collector", configuration);
					}
				}

				return serviceProviders;
			}
			catch
			{
				// Providers created before the failure are disposed so none are left open, and the
				// exception is rethrown.
				serviceProviders.Values.Dispose(false);
				throw;
			}
		}

		private bool NeededToReportConfiguration(SpaServiceConfiguration x)
		{
			// Selects configurations whose key belongs to this container.
			return x.Key.ContainerId == _containerId;
		}

		/// <summary>
		/// Writes the exception to the class log and also records a send-email error event in the
		/// health data.
		/// </summary>
		private void LogUnexpectedExceptionToAppLog(Exception ex, string msgToLog)
		{
			ExceptionHelper.LogException<Exception>(log, ex, msgToLog);

			LogUtils.LogEvent(_healthDataProvider, _logEventFactory.GetSendEmailUnexpectedError(ex.Message));
		}

		private string GetItemDisplayName(HostItemKey key)
		{
			var item = _hostConfigurationManager.TryGetItemByKey(key);

			var itemDisplayName = item?.DisplayName;

			// Falls back to the key's ItemValue when no configuration is found or its DisplayName
			// is null.
			return itemDisplayName ?? key.ItemValue;
		}

		/// <summary>
		/// A ping failure is rethrown as OperationCanceledException, so callers that rethrow
		/// cancellation let it escape instead of logging it as a per-host connection error.
		/// </summary>
		private static CustomResourceWrapper<ITaskService> ConnectToTaskService(IServiceProvider serviceProvider)
		{
			CustomResourceWrapper<ITaskService> remoteConnection;

			try
			{
				remoteConnection = serviceProvider.GetTaskService();
			}
			catch (PingServiceFailedException exception)
			{
				throw new OperationCanceledException(ResourceStrings.PingServiceFailedError, exception);
			}

			return remoteConnection;
		}

		/// <summary>
		/// Same ping-failure conversion as ConnectToTaskService, applied to the health service
		/// connection.
		/// </summary>
		private static CustomResourceWrapper<IHealthService> ConnectToHealthService(IServiceProvider serviceProvider)
		{
			CustomResourceWrapper<IHealthService> remoteConnection;

			try
			{
				remoteConnection = serviceProvider.GetHealthService();
			}
			catch (PingServiceFailedException exception)
			{
				throw new OperationCanceledException(ResourceStrings.PingServiceFailedError, exception);
			}

			return remoteConnection;
		}

		/// <summary>
		/// Holds one host's display name, key, health provider and report data, and owns the
		/// provider and the report data.
		/// </summary>
		private sealed class ReportDataContainer : IDisposable
		{
			private readonly string _itemDisplayName;
			private readonly HostItemKey _hostKey;
			private readonly IHealthDataProvider _healthDataProvider;
			private readonly CustomResourceWrapper<IReportData<string, long>> _reportData;

			public ReportDataContainer(string itemDisplayName, HostItemKey hostKey, IHealthDataProvider healthDataProvider, CustomResourceWrapper<IReportData<string, long>> reportData)
			{
				_itemDisplayName = itemDisplayName;
				_hostKey = hostKey;
				_healthDataProvider = healthDataProvider;
				_reportData = reportData;
			}

			public string ItemDisplayName()
			{
				return _itemDisplayName;
			}

			public HostItemKey HostKey()
			{
				return _hostKey;
			}

			public IHealthDataProvider HealthDataProvider()
			{
				return _healthDataProvider;
			}

			public CustomResourceWrapper<IReportData<string, long>> ReportData()
			{
				return _reportData;
			}

			/// <summary>
			/// Casts the provider to IDisposable and disposes it, then disposes the report data
			/// wrapper.
			/// </summary>
			public void Dispose()
			{
				((IDisposable)HealthDataProvider()).Dispose();
				ReportData().Dispose();
			}
		}
	}
}
