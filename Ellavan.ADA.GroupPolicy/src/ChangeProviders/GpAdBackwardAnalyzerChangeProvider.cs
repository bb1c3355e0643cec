/*
 * Adapts the DirSync-based backward AD analyzer to Group Policy. It overrides the two factory
 * hooks so that the changes processor and the event-entry handler factory are the GP-specific
 * ones, built from the scope settings, repository and AD collector settings held by the base
 * class.
 */
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ChangeProcessors;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.DirSyncMatcher;

namespace Ellavan.ADA.GroupPolicy.ChangeProviders
{
    /// <summary>
    /// Group Policy for Active Directory backward provider
    /// </summary>
    internal class GpAdBackwardAnalyzerChangeProvider : AdBackwardAnalyzerDirSyncChangeProvider
    {
        public GpAdBackwardAnalyzerChangeProvider(Ellavan.ADA.Common.Settings.CollectorSettings collectorSettings, Ellavan.ADA.Common.ActiveDirectoryCommonSettings settings, Ellavan.ADA.DirSyncMatcher.AdCollectorSettings adCollectorSettings, Ellavan.ADA.Common.Repository.Repository repository, ILogger logger,
            NativeBackwardChangeProvider nativeChangeProvider)
            : base(collectorSettings, settings, adCollectorSettings, repository, logger, nativeChangeProvider)
        {
        }

        protected override IChangesProcessor GetChangesProcessor()
        {
            // The processor is chosen by the scope name alone.
            return GpChangesProcessorFactory.CreateChangesProcessor(settings.ScopeSettings.Name);
        }

        protected override IEventEntryHandlerFactory GetEventEntryHandlerFactory()
        {
            // Each call creates a new factory.
            return new GpEventEntryHandlerFactory(settings.ScopeSettings, repository, adCollectorSettings);
        }
    }
}
