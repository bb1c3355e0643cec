/*
 * Runs as a WCF service that keeps audit settings in a shared managed configuration object and
 * pushes the audit part to a remote SharePoint configuration service reached through a wrapper.
 * Public setters store values or clones under a lock on that object. Applying a configuration
 * converts the farm tree to the remote shape, sends it synchronously or as a polled asynchronous
 * operation, and then writes each item's reported result and new state into a fresh clone of the
 * stored configuration. Afterwards, per-site errors, or a single connection error, go to the
 * health logger. The static lock covers only the host parameter lookup done when an instance is
 * built.
 */
namespace Ellavan.Spa.Services
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.ServiceModel;
    using System.Threading;
    using Common;
    using Interfaces;
    using Ellavan.Spa.Common.Data;
    using Ellavan.Spa.Common.Services;
    using Ellavan.Spa.Core.Audit;
    using Ellavan.Spa.Core.Configurations;
    using Ellavan.Spa.Core.Logging;
    using Ellavan.Spa.Core.Services;
    using Ellavan.SharePoint.Audit.Services.Interfaces;
    using global::Common.Logging;
    using Ellavan.Spa.Common.Core.Logging;
    using Ellavan.Spa.Common.Core.Health;
    using Ellavan.Spa.Services.SpaService;
    using AuditConfiguration = Ellavan.Spa.Services.Interfaces.AuditConfiguration;
    using AuditOperationStatus = Ellavan.Spa.Services.Interfaces.AuditOperationStatus;
    using IConfigurationService = Ellavan.Spa.Services.Interfaces.IConfigurationService;
    using LogUtils = Ellavan.Spa.Core.Logging.LogUtils;

    [ErrorHandlerBehavior(typeof(ErrorHandler<DefaultLogManager>), DefaultExceptionType = typeof(ServerRuntimeException))]
    [ServiceBehavior(ConcurrencyMode = System.ServiceModel.ConcurrencyMode.Multiple)]
    internal sealed partial class ConfigurationService : IConfigurationService, IPingService, System.IDisposable
    {
        /// <summary>
        /// Shared by all instances, so the host parameters are read by one constructor at a time,
        /// even under concurrent calls.
        /// </summary>
        private static readonly ILockPolicy _lock = new MonitorResourceLock();

        private static readonly ILog _log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Gives the remote SharePoint configuration service. Get() is called again at each use
        /// rather than cached, and Dispose releases the wrapper.
        /// </summary>
        private CustomResourceWrapper<SharePoint.Audit.Services.Interfaces.IConfigurationService>
            _wrapper;

        /// <summary>
        /// Holds every stored setting. It also serves as the lock object for each ExecuteWithLock
        /// call in this class, so all reads and writes of its members are serialized across
        /// concurrent requests.
        /// </summary>
        private IManagedObjectConfiguration _managedObjectConfiguration;

        /// <summary>
        /// Sink for health events written through LogUtils.LogEvent: provider enabled or disabled,
        /// remote set failures and per-site errors.
        /// </summary>
        private IDataSetWriter<LogEventInfo> _healthLogger;

        /// <summary>
        /// Used when WCF builds the instance, so the dependencies come from the current operation's
        /// host.
        /// </summary>
        public ConfigurationService()
        {
            this.SetParameters(OperationContext.Current);
        }

        /// <summary>
        /// Takes the dependencies directly and skips the host lookup and the static lock.
        /// </summary>
        public ConfigurationService(
            CustomResourceWrapper<SharePoint.Audit.Services.Interfaces.IConfigurationService> wrapper,
            IManagedObjectConfiguration managedObjectConfiguration,
            IDataSetWriter<LogEventInfo> healthLogger)
        {
            this.SetParameters(wrapper, managedObjectConfiguration, healthLogger);
        }

        private void SetParameters(OperationContext context)
        {
            _log.Trace("Constructor");

            // Only the host parameter read runs under the static lock. Both values are captured
            // into an anonymous object so the provider and health writer are built outside it.
            var data = Utils.ExecuteWithLock(
                _lock,
                () =>
                    {
                        var systemCOnfiguration = SpaService.CustomServiceHostBase.GetParameters(context, true);
                        return new
                        {
                            systemCOnfiguration.Configuration,
                            systemCOnfiguration.HealthDataProvider
                        };
                    });
            var provider = ServiceHelper.GetSharePointServiceProvider(data.Configuration);
            // The health data provider's Create result is cast, so a provider that creates
            // anything other than an IDataSetWriter<LogEventInfo> fails here with
            // InvalidCastException.
            this.SetParameters(provider.GetConfigurationService(), data.Configuration, (IDataSetWriter<LogEventInfo>)data.HealthDataProvider.Create());
        }

        private void SetParameters(
            CustomResourceWrapper<SharePoint.Audit.Services.Interfaces.IConfigurationService> wrapper,
            IManagedObjectConfiguration managedObjectConfiguration,
            IDataSetWriter<LogEventInfo> healthLogger)
        {
            this._wrapper = wrapper;
            this._managedObjectConfiguration = managedObjectConfiguration;
            this._healthLogger = healthLogger;
        }
        #region IConfigurationService Members

        /// <summary>
        /// Builds the returned AuditConfiguration from the stored one while the lock is held, so
        /// the caller's object is constructed from a consistent state.
        /// </summary>
        public AuditConfiguration GetAuditConfiguration()
        {
            return Utils.ExecuteWithLock(this._managedObjectConfiguration, () => new AuditConfiguration(this._managedObjectConfiguration.AuditConfiguration));
        }

        /// <summary>
        /// Re-sends the stored audit configuration and always writes the outcome back into stored
        /// state.
        /// </summary>
        public void ApplyCurrentConfiguration(bool removeAllSiteOperations)
        {
            _log.Debug("ApplyCurrentConfiguration");

            // A clone is taken, so the push works on a snapshot while other calls may replace the
            // stored configuration.
            var configuration = this.GetSavedConfiguration();

            this.SetConfiguration(configuration, removeAllSiteOperations, true);

            _log.Debug("Exit from ApplyCurrentConfiguration");
        }

        public void RemoveConfigurationFromSharePoint()
        {
            // Runs only when IsConfigurationIn is false on a clone of the stored configuration,
            // that is, when some site still has pending added operations or a removed operation
            // that reported errors.
            if (!IsConfigurationIn(Utils.ExecuteWithLock(this._managedObjectConfiguration, () => this._managedObjectConfiguration.AuditConfiguration.Clone())))
            {
                _log.Info("RemoveConfigurationFromSharePoint()");

                // The removed set comes from the stored farm. An empty configuration of the
                // current version is then sent with the remove-all flag, so the remote side is
                // asked to drop the removed items and gets nothing to add.
                var removedConfiguration = this.GetRemovedConfiguration();
                var configuration = new AuditConfiguration(AuditConfiguration.GetCurrentVersion());
                this.SetConfiguration(configuration, true, removedConfiguration, true);

                _log.Info("Exit from RemoveConfigurationFromSharePoint");
            }
        }

        private static bool IsConfigurationIn(AuditConfiguration configuration)
        {
            // True only when every site has no operations in its last added result and no error
            // messages on any operation in its last removed result. The non-short-circuit &
            // evaluates both sides. With no sites, All returns true.
            return configuration.MonitoredConfiguration.Farm.ToList().Sites.Values.All(_ => _.Status.LastUpdateResult.AddedConfiguration.Operations.Count == 0 & _.Status.LastUpdateResult.RemovedConfiguration.Operations.All(operation => operation.ErrorMessages.Count == 0));
        }

        public void SetAuditConfiguration(AuditConfiguration configuration, bool removeAll)
        {
            _log.Debug("SetAuditConfiguration");

            // The null check comes before any lock or state change, so a null argument leaves
            // stored state untouched.
            if (configuration == null)
            {
                throw new System.ArgumentNullException("configuration");
            }

            Utils.ExecuteWithLock(_managedObjectConfiguration, () =>
            {
                // Last event times are reconciled between the stored and incoming monitored
                // configurations before the stored one is replaced. Doing this after the
                // assignment would lose the old values.
                AuditHelper.UpdateLastEventTime(this._managedObjectConfiguration.AuditConfiguration.MonitoredConfiguration, configuration.MonitoredConfiguration);
                this._managedObjectConfiguration.AuditConfiguration = configuration.Clone();
                // The clone is saved and flushed inside the same lock, so no reader sees the new
                // configuration before it is flushed.
                this._managedObjectConfiguration.FlushAuditConfiguration();
            });

            // The caller's object, not the stored clone, is what gets sent, and the result is then
            // written back into stored state.
            this.SetConfiguration(configuration, removeAll, true);
        }

        /// <summary>
        /// SetConfiguration passes AutomaticAuditConfiguration as removeAll. The site and web
        /// members below are stripped from the outgoing configuration only when that flag is false.
        /// </summary>
        private static void UpdateSiteMembers(SharePoint.Audit.Services.Interfaces.AuditConfiguration configuration, bool removeAll)
        {
            if (!removeAll)
            {
                configuration.SiteConfigurations.ForEach(UpdateSiteMembers);
            }
        }

        private static void UpdateSiteMembers(SiteAuditConfiguration siteAuditConfiguration)
        {
            // Nulling these on each site, and AuditView on each web, leaves them out of what is
            // sent.
            siteAuditConfiguration.SecurityOperations = null;
            siteAuditConfiguration.AuditLogTrimmingRetention = null;
            siteAuditConfiguration.WebConfigurations.ForEach(UpdateWebSiteMembers);
        }

        private static void UpdateWebSiteMembers(WebAuditConfiguration webAuditConfiguration)
        {
            webAuditConfiguration.AuditView = null;
        }

        public CustomAuditItems GetSelectedAuditItems()
        {
            return Utils.ExecuteWithLock(this._managedObjectConfiguration, () => new CustomAuditItems(this._managedObjectConfiguration.SelectedAuditItems));
        }

        public void SetSelectedAuditItems(CustomAuditItems configuration)
        {
            Utils.ExecuteWithLock(
                _managedObjectConfiguration,
                () =>
                    {
                        // A clone is stored, so later changes to the caller's object do not reach
                        // the stored items.
                        this._managedObjectConfiguration.SelectedAuditItems = configuration.Clone();
                    });
        }

        /// <summary>
        /// The removed set is derived from the incoming farm itself.
        /// RemoveConfigurationFromSharePoint instead passes one derived from the stored farm.
        /// </summary>
        private void SetConfiguration(AuditConfiguration auditConfiguration, bool removeAllSiteOperations, bool updateRealTimeConfiguration)
        {
            var removedConfiguration = AuditConfigurationHelper.GetRemovedConfiguration(auditConfiguration.MonitoredConfiguration.Farm);
            SetConfiguration(auditConfiguration, removeAllSiteOperations, removedConfiguration, updateRealTimeConfiguration);
        }

        private void SetConfiguration(AuditConfiguration auditConfiguration, bool removeAllSiteOperations, SharePoint.Audit.Services.Interfaces.AuditConfiguration removedConfiguration, bool updateRealTimeConfiguration)
        {
            // The flag is read under the lock. Conversion and the remote call then run outside it,
            // so a slow remote call does not block other requests on the stored configuration.
            bool automaticAuditConfiguration = Utils.ExecuteWithLock(_managedObjectConfiguration, () => this._managedObjectConfiguration.CommonConfiguration.AutomaticAuditConfiguration);

            SharePoint.Audit.Services.Interfaces.AuditConfigurationUpdateResult result;

            // ConvertConfiguration works on a clone of the farm, so stripping members below does
            // not touch the caller's tree.
            SharePoint.Audit.Services.Interfaces.AuditConfiguration soapAuditConfiguration = ConvertConfiguration(auditConfiguration.MonitoredConfiguration.Farm);

            UpdateSiteMembers(soapAuditConfiguration, automaticAuditConfiguration);

            System.Exception startError = null;

            // Communication and timeout failures are absorbed: an empty result is used and the
            // error is kept, so stored state can still record the failure. Any other exception is
            // logged and rethrown before stored state is updated. That includes the
            // InvalidOperationException from the async retry loop.
            try
            {
                result = this.SetConfiguration(soapAuditConfiguration, removeAllSiteOperations, removedConfiguration);
            }
            catch (CommunicationException ex)
            {
                _log.Error(CommonConst.CannotSetConfiguration, ex);
                result = new SharePoint.Audit.Services.Interfaces.AuditConfigurationUpdateResult();
                startError = ex;
            }
            catch (TimeoutException ex)
            {
                _log.Error(CommonConst.CannotSetConfiguration, ex);
                result = new SharePoint.Audit.Services.Interfaces.AuditConfigurationUpdateResult();
                startError = ex;
            }
            catch (Exception ex)
            {
                _log.Error(CommonConst.CannotSetConfiguration, ex);
                throw;
            }

            // Every caller in this class passes true, so stored state is refreshed after each
            // push.
            if (updateRealTimeConfiguration)
            {
                Utils.ExecuteWithLock(_managedObjectConfiguration, () =>
                {
                    // The stored configuration is cloned, updated, then swapped in and flushed.
                    // Readers never see it half updated.
                    var newConfiguration = this._managedObjectConfiguration.AuditConfiguration.Clone();
                    UpdateConfiguration(newConfiguration.MonitoredConfiguration.Farm, result, startError);

                    this._managedObjectConfiguration.AuditConfiguration = newConfiguration;
                    this._managedObjectConfiguration.FlushAuditConfiguration();
                });
            }

            // On success, per-site errors from the result are reported. On a caught failure, one
            // health event carries the exception message and per-site reporting is skipped, since
            // the result is empty.
            if (startError == null)
            {
                this.UpdateLogSourceConfiguration(soapAuditConfiguration, result);
                return;
            }

            LogUtils.LogEvent(_healthLogger, EventsHelper.GetSetRemoteConfigurationError(startError.Message));
        }

        private SharePoint.Audit.Services.Interfaces.AuditConfigurationUpdateResult SetConfiguration(SharePoint.Audit.Services.Interfaces.AuditConfiguration configuration, bool removeAllSiteOperations, SharePoint.Audit.Services.Interfaces.AuditConfiguration removedConfiguration)
        {
            var result = new SharePoint.Audit.Services.Interfaces.AuditConfigurationUpdateResult();

            var asyncSetAuditConfiguration = Utils.ExecuteWithLock(_managedObjectConfiguration, () => this._managedObjectConfiguration.CommonConfiguration.AsyncSetAudit);
            var timeout = Utils.ExecuteWithLock(_managedObjectConfiguration, () => this._managedObjectConfiguration.CommonConfiguration.AsyncSetAuditTimeout);

            if (asyncSetAuditConfiguration)
            {
                // Each poll waits 60 seconds, so the configured timeout becomes a poll count by
                // integer division. For example, 300000 gives 5; 90000 gives 1; anything below
                // 60000 gives 0.
                var safetyTimeout = 60000;
                var maximumSetNumber = (timeout / safetyTimeout);
                var maximumSetNumberLimitReached = false;
                // Up to three rounds run: wait until no operation is running, start the async set,
                // wait for it to end, then fetch the result. A non-null result ends the loop and
                // sets the flag.
                for (int currSetNumber = 0; currSetNumber < 3; currSetNumber++)
                {
                    // Waiting first keeps a new set from starting while an earlier asynchronous
                    // operation is still running on the remote side.
                    WaitForState(new[] { AsyncState.Completed, AsyncState.Unknown }, safetyTimeout, maximumSetNumber);

                    _wrapper
                        .Get()
                        .SetAuditConfigurationAsync(
                            configuration,
                            removeAllSiteOperations,
                            removedConfiguration);

                    WaitForState(new[] { AsyncState.Completed, AsyncState.Unknown }, safetyTimeout, maximumSetNumber);

                    // A null result counts as a failed round and starts the next one, so the
                    // operation is resent.
                    result = _wrapper.Get().GetAsyncSetAuditOperationResult();

                    if (result != null)
                    {
                        maximumSetNumberLimitReached = true;
                        _log.Info("Successfully waiting for the end of the SPA SOAP operation");
                        break;
                    }
                }
                // Three null results in a row end in an exception, which the calling
                // SetConfiguration logs and rethrows.
                if (!maximumSetNumberLimitReached)
                {
                    _log.Error("Async waiting for the end of the SPA SOAP operation is out of max timeout");
                    throw new InvalidOperationException("Async waiting for the end of the SPA SOAP operation is out of max timeout");
                }
            }
            else
            {
                result = _wrapper
                        .Get()
                        .SetAuditConfiguration(
                            configuration,
                            removeAllSiteOperations,
                            removedConfiguration);
            }

            return result;
        }

        /// <summary>
        /// Polls the remote operation state until it matches one of the expected states. Example:
        /// with maximumSetNumber 5, polls 1 to 5 each sleep the delay after a miss, and poll 6
        /// throws, about five delays in total. With 0, a single miss throws at once.
        /// </summary>
        private void WaitForState(AsyncState[] expectedStates, int delayMilliseconds, int maximumSetNumber)
        {
            // One proxy instance is used for the whole wait.
            var soapConfigurationService = _wrapper.Get();
            var currSetNumber = 0;
            Exception lastOperationException = null;
            while (true)
            {
                try
                {
                    // The counter rises before the call, so failed polls count toward the limit
                    // just as misses do.
                    currSetNumber++;
                    var state = soapConfigurationService.GetAsyncSetAuditOpeationState();
                    if (expectedStates.Any(_ => _ == state))
                    {
                        _log.Info(string.Format("Successfully waiting for the end of the SPA SOAP operation. Current operation state: '{0}'",
                            state));
                        break;
                    }
                }
                catch (CommunicationException ex)
                {
                    // Communication and timeout failures while polling are kept and polling goes
                    // on. They are reported only if the limit is reached. Other exceptions end the
                    // wait immediately.
                    lastOperationException = ex;
                }
                catch (TimeoutException ex)
                {
                    lastOperationException = ex;
                }
                catch
                {
                    throw;
                }
                if (currSetNumber > maximumSetNumber)
                {
                    _log.Error(string.Format("The number of timeout requests of {0} for the {1} method is more than the maximum value of {2}.",
                        string.Join(", ", expectedStates.Select(_ => _.ToString()).ToArray()), delayMilliseconds, maximumSetNumber));
                    if (lastOperationException != null)
                    {
                        _log.Error(string.Format("The method GetAsyncSetAuditOpeationState raises exception {0}", lastOperationException));
                    }
                    // This TimeoutException leaves through SetConfiguration(soap) to the caller
                    // that absorbs timeouts, which then records the failure in stored state.
                    throw new TimeoutException("Out of set retry limit");
                }

                // Blocks the request thread for the whole delay between polls.
                Thread.Sleep(delayMilliseconds);
            }
        }

        private void UpdateLogSourceConfiguration(SharePoint.Audit.Services.Interfaces.AuditConfiguration configuration, SharePoint.Audit.Services.Interfaces.AuditConfigurationUpdateResult result)
        {
            // Selects sites that were sent, are missing from the added results, and are present in
            // the removed results.
            var addConfiguration = configuration.SiteConfigurations.Where(siteAuditConfiguration => !result.AddedConfiguration.SiteItems.ContainsKey(siteAuditConfiguration.Id) && result.RemovedConfiguration.SiteItems.ContainsKey(siteAuditConfiguration.Id));

            this.DisplayErrors(result.AddedConfiguration.SiteItems, EventsHelper.CannotAddSiteConfigurationEvent, EventsHelper.CannotAddSiteOperationsEvent);

            addConfiguration.ForEach(_ => EventsHelper.CannotAddSiteConfigurationEvent(_.Id, SpaService.Properties.Resources.CannotDeleteSiteCollectionConfigurationErrorMessage));

            this.DisplayErrors(result.RemovedConfiguration.SiteItems, EventsHelper.CannotRemoveSiteConfigurationEvent, EventsHelper.CannotRemoveSiteOperationsEvent);
        }

        /// <summary>
        /// Per site, an object error yields one event from siteErrorHandler. Otherwise, if any
        /// operation, security operation, view or retention status has errors, their messages are
        /// merged into one event. Sites with no errors produce no event.
        /// </summary>
        private void DisplayErrors(IEnumerable<KeyValuePair<SiteKey, MonitoredItemStatus>> items, Func<SiteKey, string, LogEventInfo> siteErrorHandler, Func<SiteKey, string, LogEventInfo> operationErrorHandler)
        {
            foreach (var keyValuePair in items)
            {
                MonitoredItemStatus statusObj = keyValuePair.Value;
                if (statusObj.IsObjectError())
                {
                    LogUtils.LogEvent(_healthLogger, siteErrorHandler(keyValuePair.Key, statusObj.ObjectError));
                }
                else
                {
                    // && binds tighter than ||, so each null check guards only its own Errors
                    // access.
                    if (!(statusObj.Operations.Any(_ => _.Value.Errors.Any()) || statusObj.SecurityOperations.Any(_ => _.Value.Errors.Any()) || statusObj.ViewOperation != null && statusObj.ViewOperation.Status.Errors.Any() || statusObj.AuditLogRetention != null && statusObj.AuditLogRetention.Status.Errors.Any()))
                    {
                        continue;
                    }
                    var aggregateOperations =
                        statusObj.Operations.Select(_ => _.Value)
                            .Concat(statusObj.SecurityOperations.Select(_ => _.Value))
                            .ToList();
                    AppendOperationStatus(statusObj.ViewOperation, aggregateOperations);
                    AppendOperationStatus(statusObj.AuditLogRetention, aggregateOperations);
                    // Messages are de-duplicated across all the site's statuses before joining. If
                    // they join to an empty string, for example a single empty message, "Unknown
                    // error" is logged instead.
                    var error = string.Join(Environment.NewLine, GetErrors(aggregateOperations));
                    LogUtils.LogEvent(this._healthLogger, operationErrorHandler(keyValuePair.Key, string.IsNullOrEmpty(error) ? "Unknown error" : error));
                }
            }
        }

        private static void AppendOperationStatus<T>(SharePoint.Audit.Services.Interfaces.SingleOperationStatus<T> operation, ICollection<SharePoint.Audit.Services.Interfaces.AuditOperationStatus> resultOperations)
        {
            // Absent view or retention statuses are skipped, so only present ones add their
            // errors.
            if (operation != null)
            {
                resultOperations.Add(operation.Status);
            }
        }

        private static string[] GetErrors(
            IEnumerable<SharePoint.Audit.Services.Interfaces.AuditOperationStatus> operations)
        {
            return operations.SelectMany(_ => _.Errors).ToHashSet().ToArray();
        }

        public DeliverySettings GetDeliverySettings()
        {
            return Utils.ExecuteWithLock(this._managedObjectConfiguration, () => new DeliverySettings(this._managedObjectConfiguration.DeliverySettings));
        }

        /// <summary>
        /// Unlike the audit and selected-item setters, the value is assigned as passed, with no
        /// Clone call.
        /// </summary>
        public void SetDeliverySettings(DeliverySettings deliverySettings)
        {
            if (deliverySettings == null)
            {
                throw new ArgumentNullException("deliverySettings");
            }

            Utils.ExecuteWithLock(_managedObjectConfiguration, () =>
            {
                this._managedObjectConfiguration.DeliverySettings = deliverySettings;
            });
        }

        /// <summary>
        /// A null farm only logs a start error, if there is one. Otherwise every item's last result
        /// is cleared, filled from the remote result, and its state advanced, and then empty items
        /// are pruned.
        /// </summary>
        private static void UpdateConfiguration(FarmAuditItem realTimeConfiguration, SharePoint.Audit.Services.Interfaces.AuditConfigurationUpdateResult result, Exception startError)
        {
            string objectError = startError != null ? Ellavan.Spa.Common.ExceptionHelper.GetMessage(startError) : null;
            if (realTimeConfiguration == null)
            {
                if (startError != null)
                {
                    _log.WarnFormat(CultureInfo.InvariantCulture, CommonConst.ErrorMessage, new[] { objectError });
                }
                return;
            }
            EraseLastStatus(realTimeConfiguration);
            if (startError != null)
            {
                // On a failed start the farm-level result is never null, even when no message is
                // available, so a failure stays distinguishable from success, where it is null.
                if (objectError == null)
                {
                    objectError = String.Empty;
                }
            }
            realTimeConfiguration.LastUpdateResult = objectError;
            UpdateConfiguration(result, realTimeConfiguration.ToList(), startError != null);
            // Removes the farm's children that match the predicate. Items of exactly WebAuditItem
            // type are excluded here because webs are pruned per site on the next line.
            realTimeConfiguration.RemoveChildIf<AuditItem>(_ => IsEmptyAndNotMonitoringRoot(_, typeof(WebAuditItem)));
            realTimeConfiguration.Traverse<SiteAuditItem>(_ => RemoveEmptyWebs(_));
        }
        private static void EraseLastStatus(FarmAuditItem realTimeConfiguration)
        {
            realTimeConfiguration.LastUpdateResult = null;
            // Each monitored item's last result is cleared first, so items the remote side does
            // not report end up with an empty result rather than an old one.
            realTimeConfiguration.Traverse<MonitoredAuditItem>(_ => _.Status.LastUpdateResult.Clear());
        }
        /// <summary>
        /// Each level of the flattened tree is matched by key against the matching dictionaries in
        /// the result. A lookup that yields null is treated by UpdateSiteConfiguration as nothing
        /// reported for that side.
        /// </summary>
        private static void UpdateConfiguration(SharePoint.Audit.Services.Interfaces.AuditConfigurationUpdateResult result, AuditConfigurationList treeToList, bool startError)
        {
            foreach (var _ in treeToList.Sites)
            {
                UpdateSiteConfiguration(_, key => result.RemovedConfiguration.SiteItems.TryGetValue(key, null), key => result.AddedConfiguration.SiteItems.TryGetValue(key, null), startError);
            }

            foreach (var _ in treeToList.WebSites)
            {
                UpdateSiteConfiguration(_, key => result.RemovedConfiguration.WebItems.TryGetValue(key, null), key => result.AddedConfiguration.WebItems.TryGetValue(key, null), startError);
            }

            foreach (var _ in treeToList.Lists)
            {
                UpdateSiteConfiguration(_, key => result.RemovedConfiguration.ListItems.TryGetValue(key, null), key => result.AddedConfiguration.ListItems.TryGetValue(key, null), startError);
            }

            foreach (var _ in treeToList.ListItems)
            {
                UpdateSiteConfiguration(_, key => result.RemovedConfiguration.ListItemItems.TryGetValue(key, null), key => result.AddedConfiguration.ListItemItems.TryGetValue(key, null), startError);
            }

            if (treeToList.Snapshot != null)
            {
                // The snapshot gets a state update with startError fixed at false, so a failed
                // start never moves it into an error state.
                UpdateObjectItemStatus(treeToList.Snapshot, false);
            }
        }

        private static void UpdateSiteConfiguration<TKey, TValue>(KeyValuePair<TKey, TValue> configuration, Func<TKey, MonitoredItemStatus> removedSelector, Func<TKey, MonitoredItemStatus> addedSelector, bool startError) where TValue : MonitoredAuditItem
        {
            TKey key = configuration.Key;
            TValue value = configuration.Value;
            MonitoredItemStatus operation = removedSelector(key);
            if (operation != null)
            {
                UpdateErrors(operation, value.Status.LastUpdateResult.RemovedConfiguration);
            }
            MonitoredItemStatus operation2 = addedSelector(key);
            if (operation2 != null)
            {
                UpdateErrors(operation2, value.Status.LastUpdateResult.AddedConfiguration);
            }
            // The state advances even when neither side reported the item. It is then driven only
            // by startError and its cleared or filled last result.
            UpdateObjectItemStatus(value, startError);
        }

        /// <summary>
        /// Copies what SharePoint reported for one object (its object error and each operation with
        /// its errors) into one side of the item's last update result.
        /// </summary>
        private static void UpdateErrors(MonitoredItemStatus status, OperationsUpdateResult result)
        {
            result.ObjectError = status.ObjectError;
            result.Operations.Assign(status.Operations.Select(_ => ConvertOperation(_.Key, _.Value)));
            // Security operation keys go through AuditOperationConverter before conversion, unlike
            // regular operation keys.
            result.SecurityOperations.Assign(status.SecurityOperations.Select(_ => ConvertOperation(AuditOperationConverter.ConvertOperation(_.Key), _.Value)));
            result.ViewOperation = status.ViewOperation != null ? ConvertOperation(status.ViewOperation.Operation, status.ViewOperation.Status) : null;
            result.AuditLogRetention = status.AuditLogRetention != null ? ConvertOperation(status.AuditLogRetention.Operation, status.AuditLogRetention.Status) : null;
        }

        /// <summary>
        /// An item that ends in Unknown loses its monitored operations, which lets the pruning in
        /// UpdateConfiguration remove it once it is empty.
        /// </summary>
        private static void UpdateObjectItemStatus(MonitoredAuditItem configuration, bool startError)
        {
            var value = GetObjectItemStatus(configuration, startError);
            if (value == AuditItemState.Unknown)
            {
                configuration.ClearMonitoredOperations();
            }
            configuration.Status.State = value;
        }

        /// <summary>
        /// Each state moves according to whether the push reported an error. With an error, Enabled
        /// or Enabling becomes Updating and Disabling becomes RemoteDisabling. Without one,
        /// Enabling or Updating becomes Enabled, and Disabling or RemoteDisabling becomes Unknown.
        /// Any other pairing keeps its state, for example Enabled without errors.
        /// </summary>
        private static AuditItemState GetObjectItemStatus(MonitoredAuditItem configuration, bool startError)
        {
            var currentState = configuration.Status.State;
            bool containsError = startError || MonitoredAuditItemHelper.IsContainsError(configuration.Status.LastUpdateResult);
            if (containsError)
            {
                switch (configuration.Status.State)
                {
                    case AuditItemState.Enabled:
                    case AuditItemState.Enabling:
                        currentState = AuditItemState.Updating;
                        break;
                    case AuditItemState.Disabling:
                        currentState = AuditItemState.RemoteDisabling;
                        break;
                }
            }
            else
            {
                switch (configuration.Status.State)
                {
                    case AuditItemState.Enabling:
                    case AuditItemState.Updating:
                        currentState = AuditItemState.Enabled;
                        break;
                    case AuditItemState.Disabling:
                    case AuditItemState.RemoteDisabling:
                        currentState = AuditItemState.Unknown;
                        break;
                }
            }
            return currentState;
        }

        private static AuditOperationStatus ConvertOperation(SharePoint.Audit.Services.Interfaces.AuditOperation operation, SharePoint.Audit.Services.Interfaces.AuditOperationStatus operationStatus)
        {
            // Builds a local status from a remote operation and status, converting the operation
            // and copying its error list.
            var result = new AuditOperationStatus(AuditOperationConverter.ConvertOperation(operation));
            result.ErrorMessages.Assign(operationStatus.Errors);
            return result;
        }

        private static OperationStatus<T> ConvertOperation<T>(T operation, SharePoint.Audit.Services.Interfaces.AuditOperationStatus operationStatus)
        {
            // Generic form used for security, view and retention entries, where the operation
            // value is already in local form.
            var result = new OperationStatus<T>(operation);
            result.ErrorMessages.Assign(operationStatus.Errors);
            return result;
        }

        private static void RemoveEmptyWebs(SiteAuditItem site)
        {
            // Webs that are some other web's parent are kept. Because the ids are gathered before
            // removal, a parent whose last child is removed here survives until a later pass.
            var siteIds = site.Webs.Select(_ => _.ParentWebId).ToHashSet();
            site.Webs.RemoveWhere(_ => !siteIds.Contains(_.Id) && IsEmptyAndNotMonitoringRoot(_));
        }

        private static bool IsEmptyAndNotMonitoringRoot(MonitoredAuditItem configuration)
        {
            return configuration.Status.State == AuditItemState.Unknown && configuration.IsEmpty;
        }

        /// <summary>
        /// A monitored item whose exact type is baseType is never removed. Other monitored items
        /// are removed only when Unknown and empty, and non-monitored items when empty. The check
        /// compares exact types, so subclasses of baseType do not match.
        /// </summary>
        private static bool IsEmptyAndNotMonitoringRoot(AuditItem configuration, Type baseType)
        {
            if (configuration is MonitoredAuditItem item)
            {
                if (item.GetType() != baseType)
                {
                    return IsEmptyAndNotMonitoringRoot(item);
                }
                return false;
            }
            return configuration.IsEmpty;
        }

        public AuditConfiguration GetRealTimeConfiguration()
        {
            return Utils.ExecuteWithLock(this._managedObjectConfiguration, () => new AuditConfiguration(this._managedObjectConfiguration.RealTimeConfiguration));
        }

        /// <summary>
        /// The event service connection is refreshed first, so a failure there stops the call
        /// before anything is stored or sent. The configuration is stored as passed and sent with
        /// the remote remove-all flag and an empty removed set. The result is not recorded.
        /// </summary>
        public void SetRealTimeConfiguration(AuditConfiguration configuration)
        {
            UpdateEventServiceConnection();
            var farm = ConvertConfiguration(configuration.MonitoredConfiguration.Farm);

            Utils.ExecuteWithLock(
                _managedObjectConfiguration,
                () =>
                    {
                        this._managedObjectConfiguration.RealTimeConfiguration = configuration;
                    });

            this._wrapper.Get().SetAuditConfiguration(farm, true, new SharePoint.Audit.Services.Interfaces.AuditConfiguration());
        }

        /// <summary>
        /// Works on a clone. Items being disabled or in Unknown lose their monitored operations,
        /// and sites among them get a trimming retention of 0. Then empty SharePoint children are
        /// removed and the rest converted. A null farm gives an empty configuration.
        /// </summary>
        public static SharePoint.Audit.Services.Interfaces.AuditConfiguration ConvertConfiguration(FarmAuditItem farm)
        {
            if (farm != null)
            {
                FarmAuditItem clone = farm.Clone();
                clone.Traverse<SharePointAuditItem>(_ => ClearStatus(_, 0));
                clone.RemoveEmptySharePointChilds();
                return new AuditConfigurationConverter(clone, IsIncludedInConversion)
                {
                    EmptyAuditLogRetention = 0
                }.Convert();
            }
            return new SharePoint.Audit.Services.Interfaces.AuditConfiguration();
        }

        private static void ClearStatus(SharePointAuditItem t, int auditLogTrimming)
        {
            if (t.Status.State == AuditItemState.RemoteDisabling || t.Status.State == AuditItemState.Disabling || t.Status.State == AuditItemState.Unknown)
            {
                t.ClearMonitoredOperations();
                var site = t as SiteAuditItem;
                if (site != null)
                {
                    site.AuditLogTrimmingRetention = auditLogTrimming;
                }
            }
        }

        /// <summary>
        /// Webs are always converted. Items in Disabling or RemoteDisabling are converted only
        /// while they still hold something. Every other item is converted.
        /// </summary>
        private static bool IsIncludedInConversion(SharePointAuditItem configuration)
        {
            if (configuration is WebAuditItem)
            {
                return true;
            }
            if (configuration.Status.State == AuditItemState.Disabling || configuration.Status.State == AuditItemState.RemoteDisabling)
            {
                return !configuration.IsEmpty;
            }
            return true;
        }

        public Ellavan.Spa.Services.Interfaces.CommonConfiguration GetCommonConfiguration()
        {
            _log.Debug("GetCommonConfiguration");

            var result = Utils.ExecuteWithLock(this._managedObjectConfiguration, () => new Ellavan.Spa.Services.Interfaces.CommonConfiguration(this._managedObjectConfiguration.CommonConfiguration));

            return result;
        }

        public void SetCommonConfiguration(Ellavan.Spa.Services.Interfaces.CommonConfiguration commonConfiguration)
        {
            _log.Debug("SetCommonConfiguration");

            // The incoming values are logged before they are stored.
            ConfigurationLogger.LogCommonConfig(commonConfiguration, _log);

            Utils.ExecuteWithLock(_managedObjectConfiguration, () =>
            {
                this._managedObjectConfiguration.CommonConfiguration = commonConfiguration;
            });
        }

        public void StartAudit()
        {
            _log.Debug("StartAudit");
            // The health event is written before the flag is stored, so it is logged even if the
            // update below fails.
            LogUtils.LogEvent(this._healthLogger, EventsHelper.GetProviderEnabledEvent());
            this.UpdateCommonConfiguration(true);
        }

        public void StopAudit()
        {
            _log.Debug("StopAudit");
            LogUtils.LogEvent(this._healthLogger, EventsHelper.GetProviderDisabledEvent());
            this.UpdateCommonConfiguration(false);
        }

        public void UpdateEventServiceConnection()
        {
            // The text of the file, not its path, is what the remote service receives. The file is
            // read while the lock is held, so a slow read blocks other requests on the stored
            // configuration.
            var configFile = Utils.ExecuteWithLock(_managedObjectConfiguration, () => this.GetEventReceiverConfigFilePath());
            _wrapper.Get().SetEventServiceConfiguration(configFile);
        }

        /// <summary>
        /// Copy, change and replace happen inside one lock, so a concurrent SetCommonConfiguration
        /// cannot interleave with this update.
        /// </summary>
        private void UpdateCommonConfiguration(bool auditEnabled)
        {
            Utils.ExecuteWithLock(_managedObjectConfiguration, () =>
            {
                var commonConfiguration = new Ellavan.Spa.Services.Interfaces.CommonConfiguration(
                    this._managedObjectConfiguration.CommonConfiguration);
                ConfigurationLogger.LogCommonConfig(commonConfiguration, _log);
                commonConfiguration.IsProviderEnabled = auditEnabled;
                this._managedObjectConfiguration.CommonConfiguration = commonConfiguration;
            });
        }

        void IPingService.Ping()
        {
            _log.Trace("Ping");
        }

        /// <summary>
        /// Only the wrapper is released. The health writer is left as it is.
        /// </summary>
        public void Dispose()
        {
            this._wrapper.Dispose();
        }

        private AuditConfiguration GetSavedConfiguration()
        {
            // A clone is returned, so callers can change it without touching stored state.
            return Utils.ExecuteWithLock(this._managedObjectConfiguration, () => this._managedObjectConfiguration.AuditConfiguration.Clone());
        }

        private SharePoint.Audit.Services.Interfaces.AuditConfiguration GetRemovedConfiguration()
        {
            // The removed set is derived under the lock from the stored farm as it is at this
            // moment.
            return Utils.ExecuteWithLock(this._managedObjectConfiguration, () => AuditConfigurationHelper.GetRemovedConfiguration(this._managedObjectConfiguration.AuditConfiguration.MonitoredConfiguration.Farm));
        }

        private string GetEventReceiverConfigFilePath()
        {
            string configPath = _managedObjectConfiguration.EventReceiverConfigFile;
            _log.DebugFormat(CultureInfo.InvariantCulture, "File path {0}", configPath);
            // File.ReadAllText throws on a missing or unreadable file. The exception leaves
            // UpdateEventServiceConnection, and SetRealTimeConfiguration then stops before storing
            // anything.
            return File.ReadAllText(configPath);
        }

        #endregion
    }
}
