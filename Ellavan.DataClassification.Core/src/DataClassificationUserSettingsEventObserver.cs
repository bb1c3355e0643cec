/*
 * Keeps the data classification engine in step with configuration changes raised by five
 * subscriptions. It holds two configurations: the current one, which is passed in and updated in
 * place, and a backup copied from it at construction that collects incoming values. Connection
 * changes are written into the backup, and then Restart copies the whole backup into the current
 * configuration and restarts the events observer. Monitoring plan changes are compared with a
 * freshly read configuration; when they differ, only the plan section is copied through and the
 * observer is asked to update plans. Start attaches the handlers, and Dispose detaches them and
 * disposes all five subscriptions.
 */
using System;
using Ellavan.CommonAPI.Common.Extensions;
using Ellavan.CommonAPI.Interfaces;
using Ellavan.DataClassification.Configuration;
using Ellavan.DataClassification.Interfaces;

namespace Ellavan.DataClassification.Core
{
    internal class DataClassificationUserSettingsEventObserver : IDataClassificationSettingsEventsObserver, IDisposable
    {
        private readonly ConfigurationCopy copyConfiguration = new ConfigurationCopy();

        /// <summary>
        /// Holds the DatabaseCreatedSubscription built in the constructor and drives
        /// ConnectionChanged; the constructor parameter of the same name is stored in
        /// dbCreatedSubscription instead.
        /// </summary>
        private readonly IConfigurationSubscription connectionSubscription;
        private readonly IConfigurationSubscription ddcSettingsSubscription;
        /// <summary>
        /// Holds the subscription passed in by the caller; its events queue a SIT data upload
        /// rather than a restart.
        /// </summary>
        private readonly IConfigurationSubscription dbCreatedSubscription;
        private readonly IConfigurationSubscription monitoringPlanItemsSubscription;
        private readonly IConfigurationSubscription reportingConnectionSubscription;
        private readonly IDataDiscoveryConfigurationReader dataDiscoveryConfigurationReader;
        private readonly DataDiscoveryConfiguration configuration;
        /// <summary>
        /// Starts as a copy of the current configuration and receives each incoming connection and
        /// plan change before that change is applied to the current configuration.
        /// </summary>
        private readonly DataDiscoveryConfiguration additionalConfiguration;
        private readonly IDataClassificationEventsObserver dataClassificationEventsObserver;
        private readonly ILogWriter logWriter;

        public DataClassificationUserSettingsEventObserver(DataDiscoveryConfiguration configuration,
            IDataClassificationEventsObserver dataClassificationEventsObserver,
            IDataDiscoveryConfigurationReader configurationReader,
            IConfigurationSubscription connectionSubscription,
            IDdcSupportedMonitoringPlanItemTypes supportedMonitoringPlanItemTypes,
            ILogWriter logWriter)
        {
            this.dataClassificationEventsObserver = dataClassificationEventsObserver;
            this.configuration = configuration;
            this.dataDiscoveryConfigurationReader = configurationReader;
            this.additionalConfiguration = new DataDiscoveryConfiguration();
            // Copying into a separate object, rather than sharing the reference, lets handlers
            // edit the backup without touching the current configuration until Restart or a plan
            // update copies it across.
            this.copyConfiguration.Copy(configuration, this.additionalConfiguration);
            this.dbCreatedSubscription = connectionSubscription;
            this.monitoringPlanItemsSubscription = new ScopeItemsSettingsSubscription(supportedMonitoringPlanItemTypes, logWriter);
            this.reportingConnectionSubscription = new ReportingSettingsSubscription(logWriter);
            this.ddcSettingsSubscription = new DdcSettingsSubscription(logWriter);
            this.connectionSubscription = new DatabaseCreatedSubscription(logWriter);
            this.logWriter = logWriter;
        }

        private DataDiscoveryConfiguration CurrentConfiguration => this.configuration;
        private DataDiscoveryConfiguration BackupConfiguration => this.additionalConfiguration;
        private IDataClassificationEventsObserver DataClassificationEventsObserver => this.dataClassificationEventsObserver;
        private ILogWriter LogWriter => this.logWriter;

        /// <summary>
        /// Each handler is attached before Subscribe is called on its subscription, so any event
        /// raised once subscribed has a handler. There is no guard here: a second call attaches
        /// every handler again, and each event would then be handled twice.
        /// </summary>
        public void Start()
        {
            this.ddcSettingsSubscription.ConfigurationChanged += this.DdcSettingsConfigurationChanged;
            this.ddcSettingsSubscription.Subscribe();

            this.reportingConnectionSubscription.ConfigurationChanged += this.ReportingConnectionConfigurationChanged;
            this.reportingConnectionSubscription.Subscribe();

            this.connectionSubscription.ConfigurationChanged += this.ConnectionChanged;
            this.connectionSubscription.Subscribe();

            this.monitoringPlanItemsSubscription.ConfigurationChanged += this.MonitoringPlanItemsConfigurationChanged;
            this.monitoringPlanItemsSubscription.Subscribe();

            this.dbCreatedSubscription.ConfigurationChanged += this.AuditCoreConnectionConfigurationChanged;
            this.dbCreatedSubscription.Subscribe();
        }

        private void ConnectionChanged(object sender, SubscriptionEventArgs e)
        {
            this.LogWriter.TraceInformation("Connection SQLServer subscription event occurred.");
            // Passes the current configuration itself, so this restart takes no values from the
            // backup and only restarts the events observer with the settings already in place.
            this.Restart(this.CurrentConfiguration);
        }

        private void ReportingConnectionConfigurationChanged(object sender, SubscriptionEventArgs e)
        {
            this.LogWriter.TraceInformation("Reporting connection configuration changed.");
            // The new connection is parsed from the subscription's modified data and stored in the
            // backup. Restart then copies the whole backup, including changes collected there
            // earlier, into the current configuration.
            this.BackupConfiguration.UserConfiguration.EllavanAuditorSettings.Connection = AuditCoreXmlNodeConverter.ConvertToConnection(e.SubscribeModification.ModifiedData);
           
            this.Restart(this.BackupConfiguration);
        }

        private void DdcSettingsConfigurationChanged(object sender, SubscriptionEventArgs e)
        {
            this.LogWriter.TraceInformation("Data classification connection changed.");
            // Takes the same path as the reporting connection handler, but sets the data
            // classification connection.
            this.BackupConfiguration.UserConfiguration.DataClassificationSettings.Connection = AuditCoreXmlNodeConverter.ConvertToConnection(e.SubscribeModification.ModifiedData);
           
            this.Restart(this.BackupConfiguration);
        }

        private void MonitoringPlanItemsConfigurationChanged(object sender, SubscriptionEventArgs e)
        {
            this.LogWriter.TraceInformation("Monitoring plan configuration changed.");

            // NoNeedUpdate means no difference; any other upload mode goes on to update the plans.
            if (this.AreMonitoringPlanItemsChanged() == DataDiscoveryUploadMode.NoNeedUpdate)
                return;

            // Only the plan section moves into the current configuration here, and the events
            // observer is told to update plans rather than restart.
            this.CopyConfigurationAndUpdateMonitoringPlansInternal(this.BackupConfiguration);
        }

        private void AuditCoreConnectionConfigurationChanged(object sender, SubscriptionEventArgs e)
        {
            this.LogWriter.TraceVerbose("Auditor database creation event occurred.");
            // The database creation event touches neither configuration; it only asks the events
            // observer to upload SIT data.
            this.QueueUpdateSitData();
        }

        private void QueueUpdateSitData()
        {
            this.DataClassificationEventsObserver.UploadSitData();
        }

        private DataDiscoveryUploadMode AreMonitoringPlanItemsChanged()
        {
            // Reads the configuration afresh from the reader on every plan event instead of using
            // the subscription's event data.
            var dataDiscoveryConfiguration = this.dataDiscoveryConfigurationReader.ReadConfiguration();
            var isChanged = this.AreMonitoringPlanItemsEqual(dataDiscoveryConfiguration);
            if (isChanged == DataDiscoveryUploadMode.NoNeedUpdate)
                return isChanged;

            // The backup takes the fresh plans only when a change is reported, so the next event
            // compares against the plans last applied. Example: if the backup holds plans A and B,
            // the fresh read holds A, B and C, and the comparer returns a mode other than
            // NoNeedUpdate, then the backup becomes A, B and C before
            // CopyConfigurationAndUpdateMonitoringPlansInternal copies it on.
            this.copyConfiguration.Copy(dataDiscoveryConfiguration.UserConfiguration.EllavanAuditorSettings.MonitoringPlanConfiguration,
                this.BackupConfiguration.UserConfiguration.EllavanAuditorSettings.MonitoringPlanConfiguration);

            return isChanged;
        }

        /// <summary>
        /// Compares the backup's plans with the freshly read ones and returns
        /// DataDiscoveryUploadMode.NoNeedUpdate when they match.
        /// </summary>
        private DataDiscoveryUploadMode AreMonitoringPlanItemsEqual(DataDiscoveryConfiguration configuration)
        {
            var monitoringPlanItems = BackupConfiguration.UserConfiguration.EllavanAuditorSettings.MonitoringPlanConfiguration.MonitoringPlans;
            var savedMonitoringPlanItems = configuration.UserConfiguration.EllavanAuditorSettings.MonitoringPlanConfiguration.MonitoringPlans;

            var monitoringPlanItemsEqualityComparerequal = new MonitoringPlanItemsEqualityComparer(this.LogWriter);
            return monitoringPlanItemsEqualityComparerequal.Equals(monitoringPlanItems, savedMonitoringPlanItems);
        }

        public void Dispose()
        {
            // Handlers are removed first, so these events can no longer invoke this object's
            // methods once the subscriptions are being disposed.
            this.ddcSettingsSubscription.ConfigurationChanged -= this.DdcSettingsConfigurationChanged;
            this.reportingConnectionSubscription.ConfigurationChanged -= this.ReportingConnectionConfigurationChanged;
            this.connectionSubscription.ConfigurationChanged -= this.ConnectionChanged;
            this.monitoringPlanItemsSubscription.ConfigurationChanged -= this.MonitoringPlanItemsConfigurationChanged;
            this.dbCreatedSubscription.ConfigurationChanged -= this.AuditCoreConnectionConfigurationChanged;

            reportingConnectionSubscription.Dispose();
            ddcSettingsSubscription.Dispose();
            connectionSubscription.Dispose();
            monitoringPlanItemsSubscription.Dispose();
            dbCreatedSubscription.Dispose();
        }

        public void Restart(DataDiscoveryConfiguration newConfiguration)
        {
            this.LogWriter.TraceInformation("Restarting observer");
            // The values are copied into the existing current configuration object, since the
            // field is readonly and cannot be replaced. The copy happens before the observer
            // restarts so that the restart sees them.
            this.copyConfiguration.Copy(newConfiguration, this.CurrentConfiguration);
            this.DataClassificationEventsObserver.Restart();
        }

        private void CopyConfigurationAndUpdateMonitoringPlansInternal(DataDiscoveryConfiguration observedConfiguration)
        {
            this.LogWriter.TraceInformation("Updating data classification monitoring plans.");

            var modifiedConfiguration = observedConfiguration.UserConfiguration.EllavanAuditorSettings.MonitoringPlanConfiguration;
            var savedConfiguration = CurrentConfiguration.UserConfiguration.EllavanAuditorSettings.MonitoringPlanConfiguration;
            // Only MonitoringPlanConfiguration is copied; connection settings in the current
            // configuration stay as they are.
            copyConfiguration.Copy(modifiedConfiguration, savedConfiguration);

            this.DataClassificationEventsObserver.UpdateMonitoringPlans();
        }
    }
}
