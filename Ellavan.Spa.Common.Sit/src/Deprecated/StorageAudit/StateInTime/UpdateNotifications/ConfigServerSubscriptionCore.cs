/*
 * Watches one configuration-server path and reports changed nodes to a derived class. Subscribe
 * gets the shared manager from ConfigSubscriptionsMgrFactory, creates a subscription covering the
 * path and its children for every modification kind, attaches OnTriggered and starts it. Each
 * batch of modifications is then filtered, and the path of each kept item goes to the abstract
 * OnTrigger. Unsubscribe and Dispose detach the handler and remove the subscription from the
 * manager. Failures while subscribing or dispatching are logged through the trace logger and never
 * rethrown.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Sit.Deprecated.Common;

namespace Ellavan.Spa.Common.Sit.Deprecated.StorageAudit.StateInTime.UpdateNotifications
{
    internal abstract class ConfigServerSubscriptionCore : IDisposable
    {
        private readonly string _path;

        private IConfigServerSubscription _subscription;

        private readonly ITraceLogger _traceLogger;
        protected ITraceLogger Trace
        {
            get { return _traceLogger; }
        }

        protected abstract void OnTrigger(string path);

        protected ConfigServerSubscriptionCore(string path, ITraceLogger traceLogger)
        {
            _path = path;
            _traceLogger = traceLogger;
        }

        public void Subscribe()
        {
            try
            {
                // The callback argument is null, so notifications arrive only through the
                // Triggered event attached on the following lines.
                var subscription = CreateSubscription(ConfigSubscriptionsMgrFactory.GetInstance(), null);
                _subscription = subscription;
                _subscription.Triggered += OnTriggered;
                _subscription.Start();
            }
            catch (Exception ex)
            {
                // If creation throws, _subscription stays null, and a later Unsubscribe returns
                // without doing anything.
                Trace.TraceError(string.Format("Subscribe to: {0}, exception: {1}", _path, ex));
            }
        }

        private void OnTriggered(IConfigServerSubscription subscription, bool isConfigCorrupted, System.Collections.Generic.IEnumerable<ISubscribeModification> modifications)
        {
            try
            {
                foreach (ISubscribeModification item in modifications)
                {
                    if (!IsTriggerRequired(subscription, isConfigCorrupted, item))
                        continue;

                    OnTrigger(item.Path);
                }
            }
            catch (Exception e)
            {
                // The try surrounds the whole loop, so an exception from one item's OnTrigger
                // skips the rest of that batch.
                Trace.TraceError("OnTriggered -> {0}", e);
            }
        }

        private bool IsTriggerRequired(IConfigServerSubscription subscription, bool isConfigCorrupted, ISubscribeModification modification)
        {
            // A corrupted-config flag applies to the whole batch, so every modification in it is
            // ignored.
            if (isConfigCorrupted)
                return false;

            return IsNodeUpdated(modification);
        }

        private static bool EnumHasFlag(Enum type, Enum value)
        {
            // Tests whether the two masks share any bit: a mask with bits 0b0110 against a value
            // 0b0010 gives 0b0010, which is nonzero, so the result is true.
            return (Convert.ToUInt32(type) & Convert.ToUInt32(value)) != 0;
        }

        private bool IsNodeUpdated(ISubscribeModification modification)
        {
            // The subscription asks for every modification kind, but only items marked Modify or
            // CreateNewExternal reach OnTrigger. Any other kind is dropped here.
            if (EnumHasFlag(modification.ModifyMask, EnumNodeModifyContent.Modify))
                return true;

            return EnumHasFlag(modification.ModifyMask, EnumNodeModifyContent.CreateNewExternal);
        }

        public void Unsubscribe()
        {
            if (_subscription == null)
                return;

            var manager = ConfigSubscriptionsMgrFactory.GetInstance();
            _subscription.Triggered -= OnTriggered;
            manager.RemoveSubscription(_subscription);
        }

        private IConfigServerSubscription CreateSubscription(IConfigSubscriptionsMgr configSubscriptionsMgr, SubscriptionCallback_t onTriggered)
        {
            return configSubscriptionsMgr.CreateSubscription(EnumSubscribeOptions.IncludeChildren, EnumNodeModifyContent.All, _path, onTriggered);
        }

        public void Dispose()
        {
            Unsubscribe();
        }
    }
}
