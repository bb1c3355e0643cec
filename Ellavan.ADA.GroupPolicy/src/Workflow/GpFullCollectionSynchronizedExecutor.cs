/*
 * Assembles the Group Policy full collection as one composite workflow. CreateExecutors returns a
 * single DirSync executor, and CreateDeferredExecutors returns a second list of executors. That
 * second list depends on the AD collector settings. With lightweight reporting it holds only the
 * summary executor; otherwise an event collector and two analyzers come before it. The settings,
 * logger, archive path and collection type passed to the constructor are read only when these
 * lists are built.
 */
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.EventCollector;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Threading;
using System;
using System.Collections.Generic;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
    internal class GpFullCollectionSynchronizedExecutor : CompositeWorkflowWithDefferedExecutor
    {
        private readonly GroupPolicySettings policySettings;
        private readonly ILogger logger;
        private readonly string uploadedArchivePath;
        private readonly DataCollectionType dataCollection;
        private readonly AdCollectorSettings adCollector;

        public GpFullCollectionSynchronizedExecutor(GroupPolicySettings policySettings,
            AdCollectorSettings adCollector, ILogger logger, string uploadedArchivePath, DataCollectionType dataCollection)
            : base(policySettings.ScopeSettings.Id, UntranslatableRes.GpFullWorkflow)
        {
            this.policySettings = policySettings;
            this.adCollector = adCollector;
            this.logger = logger;
            this.uploadedArchivePath = uploadedArchivePath;
            this.dataCollection = dataCollection;
        }

        protected override IEnumerable<SynchronizedExecutor> CreateExecutors()
        {
            List<SynchronizedExecutor> executors = new List<SynchronizedExecutor>();
            // The DirSync collect settings are keyed by the fixed audit system object id from
            // DirSyncRecordsConst, parsed into a Guid.
            GpDirSyncWorkflowExecutor dirSyncExecutor = new GpDirSyncWorkflowExecutor(policySettings, new AuditSystemDirSyncCollectSettings(new Guid(DirSyncRecordsConst.AuditSystemOid)), this.logger, dataCollection);

            executors.Add(dirSyncExecutor);

            return executors;
        }

        protected override IEnumerable<SynchronizedExecutor> CreateDeferredExecutors()
        {
            List<SynchronizedExecutor> executors = new List<SynchronizedExecutor>();

            const bool disableContinuousEventsCollect = false;
            // One token source is shared by the event executor and both analyzer executors built
            // below, so cancelling through it reaches all three.
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();
            if (!adCollector.LightweightReportingCollection)
            {
                EventCollectorSettingsManager eventSettingsManager =
                new EventCollectorSettingsManager(policySettings.CommonSettings.AuditArchive.ShortTermArchivePath, policySettings.ScopeSettings.Name);

                DcOptionsContainer eventCollectorOptions =
                    new GpDcOptionsContainer(EventCollectOptionsFactory.GetSummaryCollectorOptions(policySettings.AuditSystemSettings, eventSettingsManager.GetSettings()),
                    EventCollectReportingOptionsFactory.GetSummaryCollectorOptions());

                // EventsAnalyzeContinuous goes in the argument slot where the event scope item
                // manager passes its enterOnInitialMode constant, false.
                EventWorkflowExecutor eventExecutor = new EventWorkflowExecutor(policySettings, eventCollectorOptions, logger, disableContinuousEventsCollect, adCollector.EventsAnalyzeContinuous, cancellationTokenSource);
                executors.Add(eventExecutor);

                // The backward analyzer and the second analyzer get the same settings, logger,
                // collection type, token source and archive path; only the executor class differs.
                GpBackwardAnalyzerSynchronizedExecutor analyzerExecutor = new GpBackwardAnalyzerSynchronizedExecutor(policySettings, adCollector, logger, dataCollection, cancellationTokenSource, uploadedArchivePath);
                executors.Add(analyzerExecutor);
                GpAnalyzerSynchronizedExecutor analyzer2Executor = new GpAnalyzerSynchronizedExecutor(policySettings, adCollector, logger, dataCollection, cancellationTokenSource, uploadedArchivePath);
                executors.Add(analyzer2Executor);
            }
            // The summary executor is added in every case and is always last, after any event and
            // analyzer executors.
            GpSummarySynchronizedExecutor summarySourceExecutor = new GpSummarySynchronizedExecutor(policySettings, adCollector, logger, uploadedArchivePath);
            executors.Add(summarySourceExecutor);

            return executors;
        }
    }
}
