/*
 * Subscribes to the configuration server under a per-machine commands path and turns node changes
 * into CommandReceived events. Open creates and starts the subscription. Its callback filters the
 * incoming modifications and raises the event with each modification's data. Close, or Dispose,
 * removes the subscription. _subscription is the shared state: it is read and written under a
 * monitor lock, and whether it is null tells whether the host is open.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Common.Logging;
using Ellavan.AuditCore;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Core.Health;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Core.Logging;
using Nodes = Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes;

namespace Ellavan.Spa.Services.SpaServiceHost
{
    internal sealed class TaskServiceHost : IDisposable
    {
        private static readonly ILog Logger = LogManager.GetCurrentClassLogger();
        private readonly IConfigSubscriptionsMgr _configSubscriptionsMgr;
        private IConfigServerSubscription _subscription;
        private readonly IHealthDataProvider _healthDataProvider;
        private readonly string _subscriptionPath;
        /// <summary>
        /// Guards every read and write of _subscription in Open, Close and IsSubscribed.
        /// </summary>
        private readonly ILockPolicy _lockPolicy = new MonitorResourceLock();
        #region Constructors

        public TaskServiceHost(IConfigSubscriptionsMgr configSubscriptionsMgr, IHealthDataProvider healthDataProvider, string machineName)
        {
            _configSubscriptionsMgr = configSubscriptionsMgr;
            _subscription = null;
            _healthDataProvider = healthDataProvider;
            // Because the path ends in machineName, each machine watches its own node under the
            // data collection command.
            _subscriptionPath = NodeExtensions.BuildPath(Nodes.CommandsRoot.Name, Nodes.CommandsRoot.ManagedObjectsDataCollectionCommand.Name, machineName);
        }
        #endregion

        #region Public API

        public event EventHandler<CommandEventArgs> CommandReceived;

        public void Open()
        {
            // Calling Open again while a subscription exists does nothing.
            if (IsSubscribed())
            {
                return;
            }

            // The callback drops the subscription and initial arguments and passes on only the
            // modifications.
            _lockPolicy.ExecuteWithLock(() => _subscription = Subscribe(_configSubscriptionsMgr,
                (subscription, initial, modifications) => ConfigSubscriptionCallback(modifications)));

            // Start runs after the lock is released, once _subscription has been assigned.
            _subscription.Start();
        }

        public void Close()
        {
            using (new AutoLock(_lockPolicy))
            {
                if (_subscription != null)
                {
                    UnSubscribe(_subscription);
                    // Resetting to null lets a later Open subscribe again. If UnSubscribe
                    // rethrows, this line is skipped and the field stays set.
                    _subscription = null;
                }
            }
        }

        public void Dispose()
        {
            Close();
        }
        #endregion

        #region Private Methods

        #region catching

        private void ConfigSubscriptionCallback(IEnumerable<ISubscribeModification> modifications)
        {
            // Any exception is logged and reported through the health data provider instead of
            // being thrown back to the subscription source.
            try
            {
                if (!IsSubscribed())
                {
                    Logger.InfoFormat(CultureInfo.InvariantCulture, "ConfigSubscriptionCallback => ignoring because of closed subscription!");
                }

                foreach (var modification in modifications)
                {
                    // A modification whose path equals _subscriptionPath exactly is skipped. Only
                    // other paths, such as nodes below the machine node, raise CommandReceived.
                    if (IsSubscriptionPath(modification.Path))
                    {
                        Logger.TraceFormat(CultureInfo.InvariantCulture,
                            "ConfigSubscriptionCallback => Path [{0}] modified is not meant for this running instance of task service", modification.Path);
                        continue;
                    }

                    string failCrawlMachine = modification.Path;
                    Logger.DebugFormat(CultureInfo.InvariantCulture, "ConfigSubscriptionCallback => Detected change on Path [{0}]", failCrawlMachine);
                    OnCommandReceived(new CommandEventArgs(modification.ModifiedData));
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ConfigSubscriptionCallback detected error", ex);
                LogException(ex);
            }
        }

        private bool IsSubscribed()
        {
            return _lockPolicy.ExecuteWithLock(() => _subscription != null);
        }

        private void LogException(Exception ex)
        {
            HostLogUtils.LogCommonUnexpectedError(_healthDataProvider, ex);
        }

        private void UnSubscribe(IConfigServerSubscription subscription)
        {
            try
            {
                _configSubscriptionsMgr.RemoveSubscription(subscription);
            }
            catch (Exception ex)
            {
                // Only errors from an unavailable core service are swallowed here. Every other
                // error is rethrown to the caller of Close.
                if (CoreUtils.IsCoreServiceUnavailableError(ex))
                {
                    Logger.Error("TechnologyDetectionHost.Close - core is not responding (maybe, it has been turned off)", ex);
                }
                else
                {
                    throw;
                }
            }
        }

        private IConfigServerSubscription Subscribe(IConfigSubscriptionsMgr source, SubscriptionCallback_t callback)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source");
            }

            Logger.InfoFormat(CultureInfo.InvariantCulture, "TaskServiceHost => creating subscription to path [{0}]", _subscriptionPath);

            // The subscription reports created, modified and removed nodes, and delivers only the
            // leaf node content.
            var subscription = source.CreateSubscription(EnumSubscribeOptions.CREATED_MODIFIED_REMOVED,
                EnumNodeModifyContent.JUST_LEAF_NODE, _subscriptionPath, callback);

            return subscription;
        }

        private bool IsSubscriptionPath(string path)
        {
            return path == _subscriptionPath;
        }

        #endregion

        private void OnCommandReceived(CommandEventArgs e)
        {
            // Copying the delegate to a local means a subscriber removed between the null check
            // and the call does not cause a null invocation.
            var handler = CommandReceived;
            
            if (handler == null)
            {
                return;
            }

            handler(this, e);
        }
        #endregion	
    }
}
