/*
 * Builds the event-collection executor for one Group Policy scope item, or none. CreateExecutor
 * reads the AD collector settings and the event collector settings, both found by the short-term
 * archive path and the scope name. It turns the audit system and event settings into an options
 * container and passes that to an EventWorkflowExecutor.
 */
using System;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.EventCollector;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.ADA.Workflow.Common;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
    public class GpEventScopeItemExecutionManager : GpCommonScopeItemExecutionManager
    {
        public GpEventScopeItemExecutionManager(Guid containerId, Guid scopeId, string errorFileName)
            : base(containerId, scopeId, errorFileName, null)
        {
        }

        protected override SynchronizedExecutor CreateExecutor()
        {
            AdCollectorSettings adSettings =
                new AdCollectorSettingsManager(Configuration.CommonSettings.AuditArchive.ShortTermArchivePath,
                    Configuration.ScopeSettings.Name).GetSettings();
            // In single-process mode null is returned, so no event executor is built for this
            // scope.
            if (adSettings.RunInSingleProcess)
            {
                return null;
            }

            Ellavan.ADA.Common.Settings.EventCollectorSettings eventSettings =
                new EventCollectorSettingsManager(Configuration.CommonSettings.AuditArchive.ShortTermArchivePath,
                    Configuration.ScopeSettings.Name).GetSettings();

            DcOptionsContainer options =
                new GpDcOptionsContainer(EventCollectOptionsFactory.GetOptions(Configuration.AuditSystemSettings, eventSettings),
                    EventCollectReportingOptionsFactory.GetOptions());

            ILogger memoryLogger = new MemoryLogger();
            ILogger logger = new CompositeLoger(memoryLogger, new SilencedLogger(EventLogger));
            // Both flags stay false and no cancellation source is passed, unlike the
            // full-collection executor, which shares one.
            const bool disableContinuousCollect = false;
            const bool enterOnInitialMode = false;
            return new EventWorkflowExecutor(Configuration, options, logger, disableContinuousCollect, enterOnInitialMode, null, errorFileName);
        }
    }
}
