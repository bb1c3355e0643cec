/*
 * Supplies the group-policy pieces to the inherited DirSync change-analysis provider. The
 * constructor forwards every dependency unchanged to the base class. The three overrides hand back
 * the event entry handler factory, the changes processor and the event statistic manager that the
 * base class asks for. The handler factory and the processor are both driven by the current scope
 * settings, and the processor is chosen by the scope name.
 */
using Ellavan.ADA.Common.ChangeProcessors;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.DirSyncMatcher;

namespace Ellavan.ADA.GroupPolicy
{
    /// <summary>
    /// Change provider to collect group policy changes in online mode
    /// </summary>
    public class GpAdChangeAnalyzerChangeProvider : AdAnalyzerDirSyncChangeProvider
    {
        public GpAdChangeAnalyzerChangeProvider(Ellavan.ADA.Common.Settings.CollectorSettings collectorSettings, Ellavan.ADA.Common.ActiveDirectoryCommonSettings settings, Ellavan.ADA.DirSyncMatcher.AdCollectorSettings adCollectorSettings, Ellavan.ADA.Common.Repository.Repository repository, Ellavan.Auditing.Services.EllavanLogging.ILogger logger,
            Ellavan.Auditing.Services.IPocketWriter<Ellavan.ADA.Common.ADChangeElem> pocketWriter, Ellavan.Auditing.Services.IPocketWriter<Ellavan.ADA.Common.ADChangeElem> backwardPocketWriter, IAdNativeChangeProvider nativeChangeProvider, Ellavan.Common.Services.Threading.ICancellationTokenSource cancellationToken)
            : base(collectorSettings, settings, adCollectorSettings, repository, logger, pocketWriter, backwardPocketWriter, nativeChangeProvider, cancellationToken)
        {
        }

        /// <inheritdoc />
        protected override IEventEntryHandlerFactory GetEventEntryHandlerFactory()
        {
            // The handler factory and the changes processor both read settings.ScopeSettings, so
            // they work against the same scope.
            return new GpEventEntryHandlerFactory(settings.ScopeSettings, repository, adCollectorSettings);
        }

        /// <inheritdoc />
        protected override IChangesProcessor GetChangesProcessor()
        {
            return GpChangesProcessorFactory.CreateChangesProcessor(settings.ScopeSettings.Name);
        }

        /// <inheritdoc />
        protected override IAdAnalyzerEventStatisticManager GetEventStatisticManager(
            EventCollectorSettings eventCollectorSettings)
        {
            // The statistic manager is built from the same settings, collector settings and
            // repository that the other overrides use.
            return new AdAnalyzerEventStatisticManager(settings, adCollectorSettings, false, repository);
        }
    }
}
