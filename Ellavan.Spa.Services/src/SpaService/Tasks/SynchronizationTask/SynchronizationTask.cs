/*
 * Provides the shared base for a task that synchronizes a monitored farm's configuration and
 * agent. A subclass does its work in ExecuteCore and uses the protected helpers for the steps.
 * These check the license and Core registration, refresh and validate configuration, deploy the
 * agent and check the farm id against other host items. Execute runs ExecuteCore and turns known
 * failures into health events. Reads and writes of the managed object configuration go through its
 * ExecuteWithLock.
 */
using System;
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Core;
using Ellavan.Spa.Core.Configurations;
using Ellavan.Spa.Core.Logging;
using Ellavan.Spa.Core.Services;
using VersionMismatchException = Ellavan.Spa.Common.VersionMismatchException;
using Ellavan.Spa.Services.Interfaces;
using Ellavan.Spa.Common.Core.Logging;
using System.Linq;

namespace Ellavan.Spa.Services.SpaService.Tasks.SynchronizationTask
{
    /// <summary>
    /// Dependencies are all supplied by the constructor and never reassigned, so one task instance
    /// stays bound to a single host item key and cancellation token.
    /// </summary>
    internal abstract class SynchronizationTask
    {
        protected readonly IManagedObject managedObject;
        protected readonly IManagedObjectConfiguration configuration;
        protected readonly ISharePointServiceProvider serviceProvider;
        protected readonly IAgentManager agentManager;
        protected readonly ILicenseManager licenseManager;
        protected readonly IHealthDataProvider healthDataProvider;
        protected readonly HostItemKey itemKey;
        protected readonly HostConfigurationManager<HostItemKey, SpaServiceConfiguration> hostConfigurationManager;
        protected readonly CancellationToken cancellationToken;

        protected static readonly ILog logger = LogManager.GetCurrentClassLogger();

        public SynchronizationTask(IManagedObject managedObject, IManagedObjectConfiguration managedObjectConfiguration,
            ISharePointServiceProvider serviceProvider, IAgentManager agentManager, ILicenseManager licenseManager,
            IHealthDataProvider healthDataProvider, HostItemKey itemKey,
            HostConfigurationManager<HostItemKey, SpaServiceConfiguration> hostConfigurationManager,
            CancellationToken cancellationToken)
        {
            this.managedObject = managedObject;
            this.configuration = managedObjectConfiguration;
            this.serviceProvider = serviceProvider;
            this.agentManager = agentManager;
            this.licenseManager = licenseManager;
            this.healthDataProvider = healthDataProvider;
            this.itemKey = itemKey;
            this.hostConfigurationManager = hostConfigurationManager;
            this.cancellationToken = cancellationToken;
        }

        /// <summary>
        /// Catch order matters: the specific handlers must precede the final Exception handler. The
        /// farm-already-audited and cancellation cases are not rethrown, so callers see a normal
        /// return for them; every other listed case is rethrown after its event is recorded.
        /// </summary>
        public void Execute()
        {
            try
            {
                ExecuteCore();
            }
            catch (AgentNotFoundException)
            {
                // The CommonConfiguration is built inside the lock, and the event below then reads
                // the central administration URL from that object outside it.
                var commonConfiguration = configuration.ExecuteWithLock(
                    () => new CommonConfiguration(configuration.CommonConfiguration));

                Ellavan.Spa.Common.Core.Logging.LogUtils.LogEvent(healthDataProvider, EventsHelper.GetAgentNotFoundEvent(commonConfiguration.CentralAdministrationUrl));
                throw;
            }
            catch (DeployAgentException e)
            {
                var commonConfiguration = configuration.ExecuteWithLock(() => new CommonConfiguration(configuration.CommonConfiguration));

                Ellavan.Spa.Common.Core.Logging.LogUtils.LogEvent(healthDataProvider, EventsHelper.GetDeployAgentEvent(e.Message, commonConfiguration.DeployConfiguration.TargetComputer, commonConfiguration.CentralAdministrationUrl));
                throw;
            }
            catch (VersionMismatchException e)
            {
                Ellavan.Spa.Common.Core.Logging.LogUtils.LogEvent(healthDataProvider, EventsHelper.GetVersionMismatchEvent(e.ExpectedVersion, e.ActualVersion));
                throw;
            }
            catch (Ellavan.SharePoint.Audit.Services.Interfaces.Exceptions.FarmAlreadyAuditingException e)
            {
                // Another host item already audits this farm; this is reported as a duplicate
                // warning rather than an error.
                Ellavan.Spa.Common.Core.Logging.LogUtils.LogEvent(healthDataProvider, HostEventsHelper.GetDuplicateItemWarning(e.AuditingFarmServer));

                logger.Warn(String.Format("Farm with the Url '{0}' is being audited in '{1}' container. FarmId: {2}",
                    e.AuditingFarmServer, e.AuditingFarmContainer, e.FarmId));
            }
            catch (OperationCanceledException)
            {
                // Cancellation is logged and treated as an ordinary end of the task.
                Ellavan.Spa.Common.Core.Logging.LogUtils.LogOperationCanceled(logger);
            }
            catch (Exception e)
            {
                // Any failure not matched above is recorded as unexpected in health data before
                // being rethrown.
                Ellavan.Spa.Core.Logging.LogUtils.LogUnexpectedError(healthDataProvider, e);
                throw;
            }
        }

        /// <summary>
        /// Refreshes configuration under the lock. A health record is added only when the error is
        /// recognized as Core Service being unavailable, but every failure is rethrown either way.
        /// </summary>
        protected void TryUpdateConfiguration()
        {
            try
            {
                configuration.ExecuteWithLock(() => configuration.UpdateConfiguration());
            }
            catch (Exception ex)
            {
                if (CoreUtils.IsCoreServiceUnavailableError(ex))
                {
                    logger.Error("Unable to get latest configuration of a monitored object from Core Service");
                    healthDataProvider.AppendRecord(EventsHelper.GetConfigurationServiceCommunicationError(ex.Message));
                }

                throw;
            }
        }

        protected void UpdateEventExcludeFilter()
        {
            ExcludeEventsFilter filter = healthDataProvider.ExcludeFilter;

            // ToHashSet drops duplicates, so configured ids 5, 5, 7 become the set {5, 7}.
            var excludedEventLogIds = this.configuration.ExecuteWithLock(() =>
                this.configuration.ExcludedEventLogIds.ToHashSet());
            filter.ExcludeEvents.Assign(excludedEventLogIds);

            // The modified filter is written back through the property setter so the provider
            // receives the new exclusions.
            healthDataProvider.ExcludeFilter = filter;
        }

        /// <summary>
        /// Returns true when synchronization may proceed. The license is checked first, and
        /// isCoreOp matters only when the license is valid. Example: valid license with isCoreOp
        /// false sets result to true, removes the SharePoint configuration and returns false.
        /// </summary>
        protected bool ExecutePreConditions(bool isCoreOp)
        {
            bool result = false;

            if (!IsLicenseValid())
            {
                logger.Debug("Skipping configuration synchronization because license is invalid");
                result = true;
            }
            else if (!isCoreOp)
            {
                logger.Debug("Skipping configuration synchronization because Core is not registered");
                result = true;
            }

            if (result)
            {
                RemoveConfigurationFromSharePoint();
            }

            return !result;
        }

        protected bool IsLicenseValid()
        {
            // The license is valid only when it is neither expired nor unavailable; GetLicense is
            // called once per check.
            if (licenseManager.GetLicense().IsExpired == false)
            {
                return !licenseManager.GetLicense().IsUnavailable;
            }
            return false;
        }

        /// <summary>
        /// The using block disposes the service even when removal fails; the failure is logged and
        /// then rethrown to the caller.
        /// </summary>
        protected void RemoveConfigurationFromSharePoint()
        {
            try
            {
                using (ConfigurationService service =
                       new ConfigurationService(serviceProvider.GetConfigurationService(), configuration,
                           healthDataProvider))
                {
                    service.RemoveConfigurationFromSharePoint();
                }
            }
            catch (Exception ex)
            {
                ExceptionHelper.LogException(logger, ex, "Error removing configuration from SharePoint");
                throw;
            }
        }

        protected void DeployAgentIfNeeded()
        {
            agentManager.DeployAgentIfNeeded(cancellationToken);
        }

        /// <summary>
        /// Passes every host item configuration through UpdateSpaSeviceConfiguration with this
        /// farm's id. A clash throws FarmAlreadyAuditingException, which Execute catches and
        /// reports as a warning.
        /// </summary>
        protected void ValidateFarmId()
        {
            var farmId = GetFarmId();
            hostConfigurationManager.UpdateItems((key, config) => UpdateSpaSeviceConfiguration(config, itemKey, farmId));
        }

        protected Guid GetFarmId()
        {
            Guid farmId;

            // The data service is disposed as soon as the farm id has been read.
            using (var dataService = serviceProvider.GetDataService())
            {
                var id = dataService.Get().GetFarm().Id;
                farmId = id;
            }

            return farmId;
        }

        /// <summary>
        /// Stores the farm id on this task's own item. Any other item already holding the same farm
        /// id causes a throw. Example: if item B's FarmId equals the id read for this item A,
        /// processing B throws with B's container and item value. Items with a different farm id
        /// are returned unchanged.
        /// </summary>
        protected static SpaServiceConfiguration UpdateSpaSeviceConfiguration(SpaServiceConfiguration config, HostItemKey itemKey, Guid farmId)
        {
            if (config.Key.Equals(itemKey))
            {
                config.FarmId = farmId;
            }
            else if (config.FarmId == farmId)
            {
                throw new global::Ellavan.SharePoint.Audit.Services.Interfaces.Exceptions.FarmAlreadyAuditingException(config.FarmId,
                    config.Key.ContainerId, config.Key.ItemValue);
            }

            return config;
        }

        protected void ValidateConfiguration()
        {
            // Validation runs under the same lock as updates so it sees a consistent
            // configuration.
            configuration.ExecuteWithLock(() => configuration.ValidateConfiguration());
        }

        /// <summary>
        /// Subclass-specific synchronization steps; exceptions thrown here are handled by Execute.
        /// </summary>
        protected abstract void ExecuteCore();
    }
}
