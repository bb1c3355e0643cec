/*
 * Chooses and builds the synchronized executor for a group policy analyzer scope item according to
 * the requested data collection type. Before the choice, collector settings are read from the
 * scope's short-term archive, and every branch receives them. Real-time runs get their own logger
 * chain and cancellation source. Full data and full snapshot collection share one full-collection
 * executor, built with a logger from FullCollectionScopeItemLoggerFactory.
 */
using System;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.SyncConfiguration;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.ADA.Workflow;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
    public class GpAnalyzerScopeItemExecutionManager : GpCommonScopeItemExecutionManager
    {
        private readonly DataCollectionType _dataCollectionType;

        /// <summary>
        /// Only NoDataCollect gives the base class a service-records logger factory for the
        /// analyzer service records file; the full collection types pass null.
        /// </summary>
        public GpAnalyzerScopeItemExecutionManager(Guid containerId, Guid scopeId, string errorFileName, DataCollectionType dataCollectionType)
            : base(containerId, scopeId, errorFileName, dataCollectionType == DataCollectionType.NoDataCollect ? new ServiceRecordsLoggerFactory(UntranslatableRes.ServiceRecordsFileAdAnalyzer) : null)
        {
            _dataCollectionType = dataCollectionType;
        }

        protected override SynchronizedExecutor CreateExecutor()
        {
            SynchronizedExecutor executor = null;
            var manager = new AdCollectorSettingsManager(Configuration.CommonSettings.AuditArchive.ShortTermArchivePath, Configuration.ScopeSettings.Name);
            AdCollectorSettings collectorSettings = manager.GetSettings();

            // This logger is used only by the two full collection branches below.
            var logger = new FullCollectionScopeItemLoggerFactory(this.EventLogger, this.Configuration).GetLoger();
            // A data collection type that none of the cases matches leaves executor null, and null
            // is returned.
            switch (this._dataCollectionType)
            {
                case DataCollectionType.NoDataCollect:
                    executor = this.CreateRealtimeExecutor(collectorSettings);
                    break;
                case DataCollectionType.FullDataCollect:
                    executor = this.CreateFullCollectionExecutor(collectorSettings, logger);
                    break;
                // Full snapshot collection uses the same executor as full data collection; the
                // stored type is passed into it unchanged.
                case DataCollectionType.FullSnapshotCollect:
                    executor = this.CreateFullCollectionExecutor(collectorSettings, logger);
                    break;
            }

            return executor;
        }

        private SynchronizedExecutor CreateRealtimeExecutor(AdCollectorSettings collectorSettings)
        {
            // Records go both to an in-memory logger and, through SilencedLogger, to the event
            // logger; when an error file name is set, the workflow manager later casts the logger
            // it receives to ILoggerReader.
            ILogger memoryLogger = new MemoryLogger();
            ILogger logger = new CompositeLoger(memoryLogger, new SilencedLogger(EventLogger));
            // A new cancellation source is created for each real-time executor.
            var cancellationToken = new CancellationTokenSource();
            return new GpAnalyzerSynchronizedExecutor(this.Configuration, collectorSettings, logger, this._dataCollectionType, cancellationToken, this.errorFileName);
        }

        private SynchronizedExecutor CreateFullCollectionExecutor(AdCollectorSettings collectorSettings, ILogger logger)
        {
            return new GpFullCollectionSynchronizedExecutor(this.Configuration, collectorSettings, logger, errorFileName, this._dataCollectionType);
        }
    }
}
