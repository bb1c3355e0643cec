/*
 * Creates the executor for one backward analyzer scope item. It reads the AD collector settings
 * from the scope's short-term archive, and when they ask to run in a single process it returns
 * null instead of an executor. Otherwise it sends log output both to an in-memory logger and to a
 * silenced wrapper around the event logger.
 */
using System;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ActiveDirectoryModules;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services.Threading;
using Ellavan.ADA.Workflow.Common;
using Trace = System.Diagnostics.Trace;

namespace Ellavan.ADA.ActiveDirectory.Workflow
{
    public class AdBackwardAnalyzerScopeItemExecutionManager : AdCommonScopeItemExecutionManager
    {
        public AdBackwardAnalyzerScopeItemExecutionManager(Guid containerId, Guid scopeId, string errorFileName)
            : base(containerId, scopeId, errorFileName)
        {
        }

        protected override SynchronizedExecutor CreateExecutor()
        {
            var settingsManager = new AdCollectorSettingsManager(Configuration.CommonSettings.AuditArchive.ShortTermArchivePath, Configuration.ScopeSettings.Name);
            var settings = settingsManager.GetSettings();

            // When this setting is on, the caller gets null and no AdBackwardAnalyzerExecutor is
            // built.
            if (settings.RunInSingleProcess)
            {
                return null;
            }

            var fileLogger = new MemoryLogger();
            // Log records go to both loggers: the memory copy and the silenced event-log wrapper.
            var logger = new CompositeLoger(
                fileLogger,
                new SilencedLogger(EventLogger)
            );

            // DataCollectionType.All is always used here; errorFileName comes from the base class.
            var executor = new AdBackwardAnalyzerExecutor(Configuration, settings, logger, DataCollectionType.All, errorFileName);

            return executor;
        }

    }
}
