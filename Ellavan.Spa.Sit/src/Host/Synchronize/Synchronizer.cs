/*
 * Brings the running per-container state into line with the current container configuration and
 * the license, in one pass. It stops and drops database facades and background task managers whose
 * containers are no longer configured or no longer needed, then creates facades and task managers
 * for newly needed containers. Finally it hands the state-in-time item keys to a consumer and
 * records every configured id. The dictionaries of facades and task managers are passed in by the
 * caller and changed in place, and each step's outcome per container is reported to the status
 * registrator. The four public lists collect the ids each step handled.
 */
namespace Ellavan.Spa.Sit.Host.Synchronize
{
    using global::Common.Logging;
    using Ellavan.Spa.Common;
    using Ellavan.Spa.Common.Consumer;
    using Ellavan.Spa.Common.Core;
    using Ellavan.Spa.Common.Core.Configurations;
    using Ellavan.Spa.Common.Core.License;
    using Ellavan.Spa.Common.Sit.Config;
    using Ellavan.Spa.Common.Sit.Data;
    using Ellavan.Spa.Common.Sit.Database;
    using Ellavan.Spa.Common.Sit.Task.Container;
    using Ellavan.Spa.Common.Sit.Task.Status;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    internal partial class Synchronizer
    {
        private readonly CommonConfiguration _commonConfiguration;
        /// <summary>
        /// Desired state for this pass: only ids present here may keep facades, and only these are
        /// considered for new task managers.
        /// </summary>
        private readonly Dictionary<Guid, ContainerConfiguration> _containerConfigurations;
        private readonly CancellationToken _cancellationToken;
        private readonly IStatusRegistrator _statusRegistrator;
        private readonly IEventHandler<EventArgs> _updateZeroSessionHandler;
        private readonly IConsumer<IDictionary<Guid, IEnumerable<HostItemKey>>> _dataItemsConsumer;
        /// <summary>
        /// Live facades keyed by container id; this dictionary belongs to the caller and is changed
        /// in place by the add and remove steps.
        /// </summary>
        private readonly IDictionary<Guid, IDatabaseFacade> _databaseFacades;
        private readonly IDictionary<Guid, IContainerBackgroundTaskManager> _containerBackgroundTaskManagers;
        private readonly Func<Guid, IDatabaseFacade> _getDatabaseFacade;
        /// <summary>
        /// Factory for task managers; its signature takes a facade, which is why facades are added
        /// before containers in Synchronize.
        /// </summary>
        private readonly Func<Guid, IDatabaseFacade, IContainerBackgroundTaskManager> _getContainerBackgroundTaskManager;
        private readonly ILicenseManager _licenseManager;
        private readonly Action _updateZeroSessionHandle;
        /// <summary>
        /// The four lists below only grow during a pass and are exposed as-is through the public
        /// properties for the caller to read afterwards.
        /// </summary>
        private readonly List<Guid> _allContainers = new List<Guid>();
        private readonly List<Guid> _addedContainers = new List<Guid>();
        private readonly List<Guid> _removedContainers = new List<Guid>();
        private readonly List<Guid> _validatedContainers = new List<Guid>();
        private static readonly ILog Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Every reference argument except updateZeroSessionHandle is checked for null here and
        /// throws ArgumentNullException; updateZeroSessionHandle is checked at assignment instead.
        /// </summary>
        public Synchronizer(
            CommonConfiguration commonConfiguration,
            Dictionary<Guid, ContainerConfiguration> containerConfigurations,
            ILicenseManager licenseManager,
            IConsumer<IDictionary<Guid, IEnumerable<HostItemKey>>> dataItemsConsumer,
            IDictionary<Guid, IDatabaseFacade> databaseFacades,
            IDictionary<Guid, IContainerBackgroundTaskManager> containerBackgroundTaskManagers,
            IEventHandler<EventArgs> updateZeroSessionHandler,
            Func<Guid, IDatabaseFacade> getDatabaseFacade,
            Func<Guid, IDatabaseFacade, IContainerBackgroundTaskManager> getContainerBackgroundTaskManager,
            IStatusRegistrator statusRegistrator,
            Action updateZeroSessionHandle,
            CancellationToken cancellationToken)
        {
            if (commonConfiguration == null)
            {
                throw new ArgumentNullException(nameof(commonConfiguration));
            }

            if (containerConfigurations == null)
            {
                throw new ArgumentNullException(nameof(containerConfigurations));
            }

            if (dataItemsConsumer == null)
            {
                throw new ArgumentNullException(nameof(dataItemsConsumer));
            }

            if (databaseFacades == null)
            {
                throw new ArgumentNullException(nameof(databaseFacades));
            }

            if (containerBackgroundTaskManagers == null)
            {
                throw new ArgumentNullException(nameof(containerBackgroundTaskManagers));
            }

            if (statusRegistrator == null)
            {
                throw new ArgumentNullException(nameof(statusRegistrator));
            }

            if (getDatabaseFacade == null)
            {
                throw new ArgumentNullException(nameof(getDatabaseFacade));
            }

            if (getContainerBackgroundTaskManager == null)
            {
                throw new ArgumentNullException(nameof(getContainerBackgroundTaskManager));
            }

            if (updateZeroSessionHandler == null)
            {
                throw new ArgumentNullException(nameof(updateZeroSessionHandler));
            }

            if (licenseManager == null)
            {
                throw new ArgumentNullException(nameof(licenseManager));
            }

            _commonConfiguration = commonConfiguration;
            _containerConfigurations = containerConfigurations;
            _cancellationToken = cancellationToken;
            _statusRegistrator = statusRegistrator;
            _getDatabaseFacade = getDatabaseFacade;
            _getContainerBackgroundTaskManager = getContainerBackgroundTaskManager;
            _databaseFacades = databaseFacades;
            _dataItemsConsumer = dataItemsConsumer;
            _containerBackgroundTaskManagers = containerBackgroundTaskManagers;
            _updateZeroSessionHandler = updateZeroSessionHandler;
            _licenseManager = licenseManager;
            // Throw.IfNullElseReturn rejects a null handle so the subscribe and unsubscribe in
            // AddDatabaseFacade always pair the same non-null delegate.
            _updateZeroSessionHandle = Throw.IfNullElseReturn(updateZeroSessionHandle, nameof(updateZeroSessionHandle));
        }

        /// <summary>
        /// Returns the internal list itself, not a copy, so the caller sees and can change the
        /// stored ids.
        /// </summary>
        public List<Guid> AllContainers => _allContainers;

        public List<Guid> AddedContainers => _addedContainers;

        public List<Guid> RemovedContainers => _removedContainers;

        public List<Guid> ValidatedContainers => _validatedContainers;

        /// <summary>
        /// Order matters: task managers are removed before their facades are stopped, and facades
        /// are created before task managers are added. A cancellation request throws out of this
        /// method at the next container and skips the remaining steps.
        /// </summary>
        public void Synchronize()
        {
            RemoveContainers();
            RemoveDatabaseFacades();
            ValidateContainers();
            AddDatabaseFacades();
            AddContainers();
            SendDataItems();
            SaveAllContainers();
        }

        // Remove database connections of containers that are absent from the configuration
        private void RemoveDatabaseFacades()
        {
            // The cancellation check sits outside the try, so cancellation is not logged as a
            // failed container and escapes the loop.
            foreach (var containerId in GetIdToProcess())
            {
                _cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    RemoveDatabaseFacade(containerId);
                    _statusRegistrator.AddContainerSucceeded(TaskContext.RemoveDatabaseFacade, containerId);
                }
                catch (Exception ex)
                {
                    _statusRegistrator.AddContainerFailed(TaskContext.RemoveDatabaseFacade, containerId, ex);
                }
            }
        }

        // Select the database connections whose containers are absent from the configuration
        private IEnumerable<Guid> GetIdToProcess()
        {
            // ToList snapshots the keys because RemoveDatabaseFacade removes entries from the same
            // dictionary while the loop runs.
            return _databaseFacades.Keys.Where(GetIfContainerNotExistInContainerConfiguration).ToList();
        }

        private void RemoveDatabaseFacade(Guid containerId)
        {
            // The facade is stopped before it is removed; if Stop throws, the entry stays in the
            // dictionary and the failure is reported for that id.
            _databaseFacades[containerId].Stop(_commonConfiguration.Timeouts.StopContainerTaskManagerTimeout);
            _databaseFacades.Remove(containerId);
        }

        // Remove containers that are absent from the configuration
        // Remove containers with disabled state-in-time data collection
        private void RemoveContainers()
        {
            // Each container is handled on its own: a failure is registered and the loop moves on,
            // and only successes are recorded in RemovedContainers.
            foreach (var containerId in GetContainerToRemoveWhere())
            {
                _cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    RemoveContainer(containerId);
                    RemovedContainers.Add(containerId);
                    _statusRegistrator.AddContainerSucceeded(TaskContext.Remove, containerId);
                }
                catch (Exception ex)
                {
                    _statusRegistrator.AddContainerFailed(TaskContext.Remove, containerId, ex);
                }
            }
        }

        // Select the containers which are absent in configurations file and present in database
        // Select the containers which are must be removed
        private IEnumerable<Guid> GetContainerToRemoveWhere()
        {
            // With an expired or unavailable license every existing task manager is selected for
            // removal, whatever the configuration says.
            if (!IsLicenseValid())
            {
                return _containerBackgroundTaskManagers.Keys.ToList();
            }

            // A task manager is kept only if its id is configured and either state-in-time is
            // enabled or usage statistics are enabled. Example: a configured container with
            // state-in-time off and usage statistics off is removed; if usage statistics are on,
            // it is kept.
            return _containerBackgroundTaskManagers.Keys
                .Where(bm => !_containerConfigurations.Keys.Contains(bm)
                    || (!GetCheckConfigurationContainerIsEnabled(bm) && !GetCheckConfigurationShouldBeUpdatedOrCreated()))
                .ToList();
        }

        private void ValidateContainers()
        {
            // Candidates are configured ids that already have a task manager and pass
            // GetContainerChecker.
            foreach (var containerId in GetContainerToValidateWhere())
            {
                _cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    ValidateContainer(containerId);
                    ValidatedContainers.Add(containerId);
                    _statusRegistrator.AddContainerSucceeded(TaskContext.Validate, containerId);
                }
                catch (Exception ex)
                {
                    _statusRegistrator.AddContainerFailed(TaskContext.Validate, containerId, ex);
                }
            }
        }

        private void ValidateContainer(Guid containerId)
        {
            // AddContainer is called only when no task manager is registered for the id.
            if (!_containerBackgroundTaskManagers.ContainsKey(containerId))
            {
                AddContainer(containerId);
            }
        }

        private IEnumerable<Guid> GetContainerToValidateWhere()
        {
            // ToList fixes the selection before ValidateContainer can change the dictionaries.
            return _containerConfigurations.Keys
                .Where(GetIfContainerBackgroundTaskManagerExist)
                .Where(GetContainerChecker)
                .ToList();
        }

        private void AddContainers()
        {
            foreach (var containerId in GetContainerToAddWhere())
            {
                _cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    AddContainer(containerId);
                    AddedContainers.Add(containerId);
                    _statusRegistrator.AddContainerSucceeded(TaskContext.Add, containerId);
                    // A successful add is also reported under the stop context for the same
                    // container.
                    _statusRegistrator.AddContainerSucceeded(Stop.TaskContext.Stop, containerId);
                }
                catch (Exception ex)
                {
                    _statusRegistrator.AddContainerFailed(TaskContext.Add, containerId, ex);
                }
            }
        }

        private IEnumerable<Guid> GetContainerToAddWhere()
        {
            // With an invalid license nothing is added, which, together with removal of every
            // manager, leaves no task managers running.
            if (!IsLicenseValid())
            {
                return Enumerable.Empty<Guid>();
            }

            // A configured id qualifies when it has no task manager yet and either usage
            // statistics or its own state-in-time collection is enabled.
            return _containerConfigurations.Keys
                .Where(GetIfContainerBackgroundTaskManagerNotExist)
                .Where(GetContainerCheckerwithException)
                .ToList();
        }

        private void AddDatabaseFacades()
        {
            foreach (var containerId in GetContainerSToAddDatabaseFacadeWhere())
            {
                _cancellationToken.ThrowIfCancellationRequested();

                try
                {
                    AddDatabaseFacade(containerId);
                    _statusRegistrator.AddContainerSucceeded(TaskContext.AddDatabaseFacade, containerId);
                }
                catch (Exception ex)
                {
                    _statusRegistrator.AddContainerFailed(TaskContext.AddDatabaseFacade, containerId, ex);
                }
            }
        }

        private IEnumerable<Guid> GetContainerSToAddDatabaseFacadeWhere()
        {
            // Every configured container gets a facade, whether or not state-in-time is enabled
            // and regardless of the license.
            return _containerConfigurations.Keys.Where(GetIfDatabaseFacadeNotExist).ToList();
        }

        private void AddDatabaseFacade(Guid containerId)
        {
            var databaseFacade = _getDatabaseFacade.Invoke(containerId);
            // The handler is attached before the facade is stored and started, so no zero-session
            // update after Start is missed.
            databaseFacade.UpdateZeroSessionHandler += _updateZeroSessionHandle;
            _databaseFacades.Add(containerId, databaseFacade);
            try
            {
                _databaseFacades[containerId].Start();
            }
            catch
            {
                // On a failed Start the subscription and the dictionary entry are undone before
                // rethrowing, so the id has no facade again and a later pass selects it once more.
                databaseFacade.UpdateZeroSessionHandler -= _updateZeroSessionHandle;
                _databaseFacades.Remove(containerId);
                throw;
            }
        }

        private void SendDataItems()
        {
            try
            {
                // Failures here are only logged as a warning and are not reported to the status
                // registrator.
                _dataItemsConsumer.Put(GetDataItemsMap());
            }
            catch (Exception ex)
            {
                Logger.WarnFormat($"Data items consumer put ended with error.{Environment.NewLine}{ex}");
            }
        }

        private void SaveAllContainers()
        {
            try
            {
                // Appends every configured id; the list is not cleared first, so it holds the ids
                // from each pass this instance has run.
                AllContainers.AddRange(_containerConfigurations.Keys.ToList());
                _statusRegistrator.AddCommonSucceeded(TaskContext.SetAllContainers);
            }
            catch (Exception ex)
            {
                _statusRegistrator.AddCommonFailed(TaskContext.SetAllContainers, ex);
            }
        }

        private IDictionary<Guid, IEnumerable<HostItemKey>> GetDataItemsMap()
        {
            if (!IsLicenseValid())
            {
                return new Dictionary<Guid, IEnumerable<HostItemKey>>();
            }

            // Maps each state-in-time-enabled container to a list of its item configuration keys.
            // Example: two configured containers, one enabled with three items, give a one-entry
            // map holding three keys.
            return _containerConfigurations
                .Where(IsStateInTimeEnabled)
                .ToDictionary(
                    configEntry => configEntry.Key,
                    configEntry => configEntry.Value.ItemConfigurationMap.Keys.ToList().AsEnumerable());
        }

        private bool IsLicenseValid()
        {
            var license = _licenseManager.GetLicense();
            // The license counts as valid only when it is neither expired nor unavailable; it is
            // fetched on every call, so different steps of one pass may see different results.
            return !license.IsExpired && !license.IsUnavailable;
        }

        private bool GetCheckConfigurationShouldBeUpdatedOrCreated()
        {
            // True only when the usage statistics section exists and is enabled; when true, it
            // keeps or adds every configured container regardless of its own state-in-time
            // setting.
            return _commonConfiguration?.UsageStatisticsConfiguration != null && _commonConfiguration.UsageStatisticsConfiguration.Enabled;
        }

        private bool GetCheckConfigurationContainerIsEnabled(Guid containerId)
        {
            // A missing id yields the default pair with a null value, so an unconfigured container
            // counts as not enabled.
            var container = _containerConfigurations.FirstOrDefault(c => c.Key == containerId).Value;
            return container != null && container.IsStateInTimeEnabled();
        }

        private bool GetIfContainerNotExistInContainerConfiguration(Guid containerId)
        {
            return !_containerConfigurations.Keys.Contains(containerId);
        }

        private bool GetIfDatabaseFacadeNotExist(Guid containerId)
        {
            return !_databaseFacades.Keys.Contains(containerId);
        }

        private bool GetIfContainerBackgroundTaskManagerExist(Guid containerId)
        {
            return _containerBackgroundTaskManagers.Keys.Contains(containerId);
        }

        private bool GetContainerChecker(Guid containerId)
        {
            // Used by validation; its logic matches GetContainerCheckerwithException.
            return GetCheckConfigurationShouldBeUpdatedOrCreated() || GetCheckConfigurationContainerIsEnabled(containerId);
        }

        private bool GetIfContainerBackgroundTaskManagerNotExist(Guid containerId)
        {
            return !_containerBackgroundTaskManagers.Keys.Contains(containerId);
        }

        private bool GetContainerCheckerwithException(Guid containerId)
        {
            return GetCheckConfigurationShouldBeUpdatedOrCreated() || GetCheckConfigurationContainerIsEnabled(containerId);
        }

        private bool IsStateInTimeEnabled(KeyValuePair<Guid, ContainerConfiguration> configEntry)
        {
            // Adapts the per-id check to dictionary entries so it can be used directly in the
            // Where of GetDataItemsMap.
            return GetCheckConfigurationContainerIsEnabled(configEntry.Key);
        }
    }
}
