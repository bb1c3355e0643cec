/*
 * Management console scope node that lists a provider's subscriptions as child nodes. At
 * construction it gets the subscription data path from the provider and builds a manager on it. It
 * then listens on the static BaseScopeNode.Notify event, so subscription and report nodes can ask
 * it to delete a subscription, reload the list, or move every subscription's start time. Each
 * expand or refresh clears the child nodes and rebuilds them from what the manager loads.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Microsoft.ManagementConsole;
using EllaVan.SnapInLib;

using EllaVan.ChangeReporterConfigurator;
using EllaVan.ChangeReporterProviderInterfaces;
using System.Windows.Forms;

using EllaVanLib;

namespace EllaVan.SQLReportViewer.Subscription
{
    /// <summary>
    /// Provider root node
    /// </summary>
    public class NodeRootSubscription : BaseScopeNode
    {
        #region properties & constructors
        private ChangeReporterConfiguration _changeReporterConfiguration;
        private ProviderReference _providerReference;
        private SubscriptionManager _subscriptionManager;

        public static string RootName
        {
            get
            {
                return LocalizedResources.LocalizedString52();
            }
        }

        public static System.Drawing.Icon RootIcon
        {
            get
            {
                return LocalizedResources.LocalizedIcon06();
            }
        }

        public static System.Drawing.Bitmap LargeImage
        {
            get
            {
                return LocalizedResources.LocalizedBitmap03();
            }
        }

        public static string FeatureDescription
        {
            get
            {
                return LocalizedResources.LocalizedString74();
            }
        }

        public NodeRootSubscription(ChangeReporterConfiguration changeReporterConfiguration, ProviderReference providerReference, string displayName, Icon icon, Type controlType, Type viewType)
            : base()
        {
            _changeReporterConfiguration = changeReporterConfiguration;
            _providerReference = providerReference;
            this.DisplayName = displayName;
            this.AddSmallIcon(icon);
            SetViewDescription(controlType, viewType);
            InitSubscriptionManager();
            // The handler is attached to a static event, so the event keeps a reference to this
            // node and it receives notifications raised by any node.
            BaseScopeNode.Notify += new NotifyEventHandler(NodeRootSubscription_Notify);
        }

        private void InitSubscriptionManager()
        {
            // get subscription data path from provider
            IChangeReporterSubscriptionProvider provider = _providerReference.SupportedInterface<IChangeReporterSubscriptionProvider>();
            // The provider reference is cast to the client proxy interface; if it does not
            // implement that interface, the cast throws during construction.
            string subscriptionDataPath = provider.GetSubscriptionDataPath((IChangeReporterProviderClientProxy)_providerReference);
            _subscriptionManager = new SubscriptionManagerEx(subscriptionDataPath);
        }
        #endregion

        protected override void OnExpand(AsyncStatus status)
        {
            InitChildCollection();
        }

        private void InitChildCollection()
        {
            // Children are cleared first, so after a reload the list shows exactly what Load
            // reads, with no stale nodes.
            Children.Clear();
            _subscriptionManager.Load();

            foreach (Subscription subscription in _subscriptionManager.Collection)
            {
                this.Children.Add(new NodeSubscription(subscription, _subscriptionManager, _providerReference, _changeReporterConfiguration));
            }
        }

        #region public methods and properties
        /// <summary>
        /// Gets the change reporter configuration.
        /// </summary>
        /// <value>The configuration.</value>
        public ChangeReporterConfiguration Configuration
        {
            get
            {
                return _changeReporterConfiguration;
            }
        }

        /// <summary>
        /// Gets the provider reference.
        /// </summary>
        /// <value>The provider reference.</value>
        public ProviderReference ProviderReference
        {
            get
            {
                return _providerReference;
            }
        }

        public SubscriptionManager Manager
        {
            get
            {
                return _subscriptionManager;
            }
        }

        public void Refresh()
        {
            InitChildCollection();
        }

        /// <summary>
        /// The three checks are independent, so one notification can match more than one. A time
        /// update saves the new times but does not rebuild the child nodes.
        /// </summary>
        private void NodeRootSubscription_Notify(object sender, NotifyEventArgs e)
        {
            if (sender is NodeSubscription && e.Action == ActionType.Deleted && e.Tag is Subscription)
            {
                this.DeleteSubscription(e.Tag as Subscription);
                this.Refresh();
            }

            if (sender is ReportNode && e.Action == ActionType.Refresh)
            {
                this.Refresh();
            }

            if (e.Tag is Double && e.Action == ActionType.UpdateTime)
            {
                UpdateTimeSubscription((double)e.Tag);
            }
        }
        public void DeleteSubscription(Subscription subcription)
        {
            // Does nothing for null or for a subscription that is not in the collection, and saves
            // only when something was removed.
            if (subcription != null && this.Manager.Collection.Contains(subcription))
            {
                this.Manager.Collection.Remove(subcription);
                this.Manager.Save();
            }
        }
        private void UpdateTimeSubscription(double timeSpan)
        {
            _subscriptionManager.Load();
            foreach (Subscription subs in _subscriptionManager.Collection)
            {
                DateTime current = subs.ScheduleInfo.StartTime;
                // The value is taken as minutes and rounded to an int. For 90 the start time
                // becomes 01:30:00 on the same date. For 1500 the whole day is dropped from the
                // TimeSpan, leaving 01:00. A negative value gives negative minutes, and the
                // DateTime constructor then throws.
                TimeSpan newTime = new TimeSpan(0, Convert.ToInt32(timeSpan), 0);
                // The date is kept but the seconds become zero, and the new DateTime does not
                // carry over the original Kind.
                subs.ScheduleInfo.StartTime = new DateTime(current.Year, subs.ScheduleInfo.StartTime.Month, subs.ScheduleInfo.StartTime.Day, 
                    newTime.Hours, newTime.Minutes, newTime.Seconds);
            }
            _subscriptionManager.Save();
        }
        #endregion
    }
}
