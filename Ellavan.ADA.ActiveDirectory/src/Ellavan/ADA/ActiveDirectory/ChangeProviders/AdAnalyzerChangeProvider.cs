/*
 * Wires the Active Directory parts into two DirSync-based change providers, one for ongoing
 * analysis and one for full collection, by overriding the same three factory hooks of their base
 * classes. Both providers return an AdEventEntryHandlerFactory, a changes processor named after
 * the scope, and an event statistic manager, each built from the settings and repository held by
 * the provider. The factory turns a list of AD changes into a composite event handler that pairs a
 * directory service access handler with an event-based handler, and both of them are given that
 * same list. Forward handlers take their change-generation flags from the collector settings,
 * while backward handlers fix those flags to false.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ChangeProcessors;
using Ellavan.ADA.Common.EventAnalysis;
using Ellavan.ADA.Common.Registry;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.DirSyncMatcher;
using Ellavan.ADA.DirSyncMatcher.ChangeProcessors;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.ActiveDirectory.ChangeProviders
{
    /// <summary>
    /// Adds no state of its own: the constructor forwards every argument unchanged, and the
    /// overrides below only decide which AD-specific collaborators the base class gets.
    /// </summary>
    public class AdAnalyzerChangeProvider : AdAnalyzerDirSyncChangeProvider
    {
        public AdAnalyzerChangeProvider(CollectorSettings collectorSettings, ActiveDirectoryCommonSettings settings, AdCollectorSettings adCollectorSettings, Repository repository, Ellavan.Auditing.Services.EllavanLogging.ILogger logger,
            Ellavan.Auditing.Services.IPocketWriter<Ellavan.ADA.Common.ADChangeElem> pocketWriter, Ellavan.Auditing.Services.IPocketWriter<Ellavan.ADA.Common.ADChangeElem> backwardPocketWriter,
            IAdNativeChangeProvider nativeChangeProvider, Ellavan.Common.Services.Threading.ICancellationTokenSource cancellationToken)
            : base(collectorSettings, settings, adCollectorSettings, repository, logger, pocketWriter, backwardPocketWriter, nativeChangeProvider, cancellationToken)
        {
        }

        /// <summary>
        /// A new factory is built on each call, so it sees the scope settings and collector
        /// settings as they stand at that moment.
        /// </summary>
        protected override IEventEntryHandlerFactory GetEventEntryHandlerFactory()
        {
            ScopeCommonSettings scopeItemSettings = settings.ScopeSettings;
            Repository repository = this.repository;
            AdEventEntryHandlerFactory result = new AdEventEntryHandlerFactory(scopeItemSettings, repository, adCollectorSettings);
            return result;
        }

        /// <summary>
        /// The processor is chosen only by the scope name; no other setting affects it.
        /// </summary>
        protected override IChangesProcessor GetChangesProcessor()
        {
            IChangesProcessor result = ChangesProcessorFactory.CreateActiveDirectoryChangesProcessor(settings.ScopeSettings.Name);
            return result;
        }

        /// <summary>
        /// From eventCollectorSettings only CollectRootDomain is used; every other input comes from
        /// this provider's own fields.
        /// </summary>
        protected override IAdAnalyzerEventStatisticManager GetEventStatisticManager(EventCollectorSettings eventCollectorSettings)
        {
            ActiveDirectoryCommonSettings settings = this.settings;
            AdCollectorSettings adCollectorSettings = this.adCollectorSettings;
            IAdAnalyzerEventStatisticManager result = new AdAnalyzerEventStatisticManager(settings, adCollectorSettings, eventCollectorSettings.CollectRootDomain, repository);
            return result;
        }
    }

    /// <summary>
    /// Holds the scope settings, repository and collector settings, and builds a new composite
    /// handler on each request around the caller's changes list.
    /// </summary>
    public class AdEventEntryHandlerFactory : IEventEntryHandlerFactory
    {
        private readonly ScopeCommonSettings scopeItemSettings;
        private readonly Repository repository;
        private readonly AdCollectorSettings adCollectorSettings;

        public AdEventEntryHandlerFactory(ScopeCommonSettings scopeItemSettings, Repository repository, AdCollectorSettings adCollectorSettings)
        {
            this.scopeItemSettings = scopeItemSettings;
            this.repository = repository;
            this.adCollectorSettings = adCollectorSettings;
        }

        /// <summary>
        /// Both inner handlers get the same changes list, the second one through an
        /// EventBasedChangesContainer, so whatever each of them adds goes into the one list the
        /// caller passed in.
        /// </summary>
        public IEventEntryHandler GetForwardEventHandler(System.Collections.Generic.IList<ADChangeElem> changes)
        {
            IEventEntryHandler result = new EventEntryCompositeHandler(new IEventEntryHandler[]
                    {
                        new DirectoryServiceAccessEntryHandler(scopeItemSettings.Name, repository, changes),
                        new EventBasedEntryHandler(
                            new EventBasedChangesContainer(changes),
                            new DeletedObjectsSearcher(scopeItemSettings.Name),
                            adCollectorSettings.GenerateChangesFromAllSpecialEvents,
                            Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.ProcessAccountManagementMembership,
                            adCollectorSettings.GenerateChangesFromMembershipEvents,
                            adCollectorSettings.GenerateChangesFromAccountManagementEvents)
                    });

            return result;
        }

        /// <summary>
        /// Has the same shape as the forward handler, except that the three flags taken from
        /// collector settings are fixed to false; only the registry membership flag can still vary
        /// here.
        /// </summary>
        public IEventEntryHandler GetBackwardEventHandler(System.Collections.Generic.IList<ADChangeElem> changes)
        {
            IEventEntryHandler result = new EventEntryCompositeHandler(new IEventEntryHandler[]
                    {
                        new DirectoryServiceAccessEntryHandler(scopeItemSettings.Name, repository, changes),
                        new EventBasedEntryHandler(
                            new EventBasedChangesContainer(changes),
                            new DeletedObjectsSearcher(scopeItemSettings.Name),
                            false,
                            Singleton<RegistryKeysManager>.Instance.ADChangeReporterKeys.ProcessAccountManagementMembership,
                            false,
                            false)
                    });
            return result;
        }
    }

    /// <summary>
    /// Repeats the three overrides of AdAnalyzerChangeProvider for the full-collection base, and
    /// its constructor differs only by taking a concrete NativeChangeProvider, a different argument
    /// order, and no pocket writers.
    /// </summary>
    public class FullCollectionChangeProvider : AdFullCollectionDirSyncChangeProvider
    {
        public FullCollectionChangeProvider(CollectorSettings collectorSettings, ActiveDirectoryCommonSettings settings, AdCollectorSettings adCollectorSettings, Repository repository,
            NativeChangeProvider nativeChangeProvider, Ellavan.Auditing.Services.EllavanLogging.ILogger logger, Ellavan.Common.Services.Threading.ICancellationTokenSource cancellationToken)
            : base(collectorSettings, settings, adCollectorSettings, repository, nativeChangeProvider, logger, cancellationToken)
        {
        }

        protected override IEventEntryHandlerFactory GetEventEntryHandlerFactory()
        {
            ScopeCommonSettings scopeItemSettings = settings.ScopeSettings;
            Repository repository = this.repository;
            AdEventEntryHandlerFactory result = new AdEventEntryHandlerFactory(scopeItemSettings, repository, adCollectorSettings);
            return result;
        }

        protected override IChangesProcessor GetChangesProcessor()
        {
            IChangesProcessor result = ChangesProcessorFactory.CreateActiveDirectoryChangesProcessor(settings.ScopeSettings.Name);
            return result;
        }

        protected override IAdAnalyzerEventStatisticManager GetEventStatisticManager(EventCollectorSettings eventCollectorSettings)
        {
            ActiveDirectoryCommonSettings settings = this.settings;
            AdCollectorSettings adCollectorSettings = this.adCollectorSettings;
            IAdAnalyzerEventStatisticManager result = new AdAnalyzerEventStatisticManager(settings, adCollectorSettings, eventCollectorSettings.CollectRootDomain, repository);
            return result;
        }
    }
}
