/*
 * Adapts the inherited full-collection DirSync change provider to group policy objects. The
 * constructor forwards its arguments unchanged to the base class. The overrides return the same
 * group-policy handler factory, scope-named changes processor and statistic manager as the online
 * analyzer provider, so both collection modes handle entries the same way.
 */
using Ellavan.ADA.Common.ChangeProcessors;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.DirSyncMatcher;

namespace Ellavan.ADA.GroupPolicy
{
    /// <summary>
    /// State-In-Time change provider for group policy changes
    /// </summary>
    public class GpAdFullCollectionChangeProvider : AdFullCollectionDirSyncChangeProvider
    {
        public GpAdFullCollectionChangeProvider(Ellavan.ADA.Common.Settings.CollectorSettings collectorSettings, Ellavan.ADA.Common.ActiveDirectoryCommonSettings settings, Ellavan.ADA.DirSyncMatcher.AdCollectorSettings adCollectorSettings, Ellavan.ADA.Common.Repository.Repository repository,
            NativeChangeProvider nativeChangeProvider, Ellavan.Auditing.Services.EllavanLogging.ILogger logger, Ellavan.Common.Services.Threading.ICancellationTokenSource cancellationToken)
            : base(collectorSettings, settings, adCollectorSettings, repository, nativeChangeProvider, logger, cancellationToken)
        {
        }

        /// <inheritdoc />
        protected override IEventEntryHandlerFactory GetEventEntryHandlerFactory()
        {
            return new GpEventEntryHandlerFactory(settings.ScopeSettings, repository, adCollectorSettings);
        }

        /// <inheritdoc />
        protected override IChangesProcessor GetChangesProcessor()
        {
            // The processor is looked up by scope name through GpChangesProcessorFactory, the same
            // call the online provider makes.
            return GpChangesProcessorFactory.CreateChangesProcessor(settings.ScopeSettings.Name);
        }

        /// <inheritdoc />
        protected override IAdAnalyzerEventStatisticManager GetEventStatisticManager(
            EventCollectorSettings eventCollectorSettings)
        {
            return new AdAnalyzerEventStatisticManager(settings, adCollectorSettings, false, repository);
        }
    }
}
