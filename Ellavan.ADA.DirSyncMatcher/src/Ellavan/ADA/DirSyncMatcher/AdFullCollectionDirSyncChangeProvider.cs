/*
 * Runs one collection pass of Active Directory changes and returns them as one ADChanges list.
 * Changes come from the native provider on the first call only. Every later call works on the
 * changes that the previous call held back in temporaryStorage. Each pass splits changes by
 * forward event matching, then optionally by early backward matching, then by backward matching.
 * It adds each result group to one pocket and runs that pocket through a chain of change
 * processors. Collect may hold some matched changes back for the next call, while EndCollect sends
 * them through backward matching at once.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ChangeProcessors;
using Ellavan.ADA.Common.EventCollector;
using Ellavan.ADA.Common.IO;
using Ellavan.ADA.Common.IO.Serialization;
using Ellavan.ADA.Common.LogonEventsStorage;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Workflow;
using Ellavan.Auditing.Services.EventCollector;
using Ellavan.Auditing.Services.MapServices;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.ADA.Common.PocketDumps;
using Ellavan.ADA.DirSyncMatcher.Pockets;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Threading;

namespace Ellavan.ADA.DirSyncMatcher
{
    /// <summary>
    /// Subclasses supply the final changes processor, the event statistic manager and the event
    /// entry handler factory; the matching pipeline itself is shared.
    /// </summary>
    public abstract class AdFullCollectionDirSyncChangeProvider : IContiniousProviderChangeCollector
    {
        /// <summary>
        /// Null until the first Collect call. After that it holds the changes deferred by one call,
        /// and those changes are the whole input of the next call.
        /// </summary>
        private IList<ADChangeElem> temporaryStorage;
        /// <summary>
        /// May be null. It is cancelled only when a pass finds no changes and empty passes are not
        /// meant to be reported.
        /// </summary>
        private readonly ICancellationTokenSource cancellationTokenSource;
        private NativeChangeProvider nativeChangeProvider;
        protected readonly ActiveDirectoryCommonSettings settings;
        protected readonly AdCollectorSettings adCollectorSettings;
        protected readonly Repository repository;
        protected readonly CollectorSettings collectorSettings;
        protected readonly ILogger logger;

        /// <summary>
        /// Final pass: forward-matched changes are not deferred but go through backward matching
        /// with the rest, so this pass adds nothing to temporaryStorage.
        /// </summary>
        public IList<IChange> EndCollect()
        {
            return Collect(/*isFinal*/true);
        }

        /// <summary>
        /// Regular pass: some forward-matched changes may be held in temporaryStorage until the
        /// next call.
        /// </summary>
        public IList<IChange> Collect()
        {
            return Collect(/*isFinal*/false);
        }

        private IList<IChange> Collect(bool isFinalExecution = false)
        {
            Trace.TraceInformation("All ChangeType = ADChangeType.ObjectAdd elems taken.");

            // Captured once and passed to both splitters, so both measure against the same moment
            // of this pass.
            DateTime startTime = DateTime.Now;
            var rawChanges = new List<ADChangeElem>();
            // Loaded even on final passes, where the early splitter is not used. It is an empty
            // container unless early backward analysis works by event time.
            DomainEventStatisticContainer rawCommonEventStatisticContainer = GetRawCommonEventStatisticContainer();

            // The native provider is asked only on the first call. For example, call 1 fetches N
            // changes and defers some of them; call 2 processes only those deferred ones and gets
            // nothing new from the provider.
            if (temporaryStorage == null)
            {
                rawChanges = nativeChangeProvider.GetChanges();
                temporaryStorage = new List<ADChangeElem>();
            }
            else
            {
                rawChanges.AddRange(temporaryStorage);
                // Cleared so that changes deferred by this pass are not mixed with the ones being
                // processed now.
                temporaryStorage.Clear();
            }

            // Logon sessions are extracted from the short-term archive before matching. The same
            // setting later controls storing sessions for the change subjects.
            if (settings.AuditSystemCommonSettings.Logon)
            {
                var sessionsExtractor = new EventLogLogonProcessor(repository.ShortTermArchivePath, settings.ScopeSettings.Name, logger);
                sessionsExtractor.Process();
            }

            Trace.TraceInformation("Changes aggregated from dirsync providers, total other count = " + rawChanges.Count + "....");

            // With no changes and no request to report empty passes, only the token source is
            // cancelled. The pass still runs on and returns a possibly empty pocket.
            if (!ListExtensions2.HasItems(rawChanges))
            {
                if (!adCollectorSettings.AddInformationWhenNoChanges)
                {
                    Trace.TraceInformation("All changes is empty - return. End of collect");
                    cancellationTokenSource?.Cancel();
                }
            }

            ADChanges monitoringCommonPocket = new ADChanges();
            var rawChangesMatcher = GetRawChangesEventMatcher();
            IPocketChangesSplitter rawChangesSplitter = new ForwardPocketChangeSplitter(collectorSettings, settings, adCollectorSettings, repository,
                logger, rawChangesMatcher);
            // The forward splitter yields three groups: forward-matched changes that still need
            // checking, matched and sorted changes for backward matching, and the remaining
            // rawChanges, which go to the pocket directly.
            rawChangesSplitter.Split(startTime, rawChanges, out var forwardMatchedAndNotSeparatedChanges, out var matchedAndSortedChanges, out rawChanges);
            TraceHelper.TraceVerbose($@"Changes aggregated from dirsync splitted by permissions, other count == {rawChanges.Count}" +
                                     $@"Forward matched changes for rest with event = {forwardMatchedAndNotSeparatedChanges.Count}," +
                                     $@"matched change for rest with event = {matchedAndSortedChanges.Count}");

            monitoringCommonPocket.AddRangeWithClearSource(rawChanges);

            if (!isFinalExecution)
            {
                Trace.TraceInformation($"** Change early backward analysis type = {adCollectorSettings.EarlyBackwardAnalysisType}");
                if (adCollectorSettings.EarlyBackwardAnalysisType != EarlyBackwardAnalysisTypeEnum.Off)
                {
                    // The early matcher uses an interval derived from the collector settings, not
                    // the BackwardMatchingTime used by the backward matcher below.
                    var earlyBackwardChangesMatcher = GetBackwardEventMatcher(
                        EarlyBackwardChangesSplitter.BackwardMatchingInterval(adCollectorSettings));
                    IPocketChangesSplitter earlyBackwardChangesSplitter = new EarlyBackwardChangesSplitter(
                        collectorSettings,
                        settings,
                        adCollectorSettings,
                        repository,
                        rawCommonEventStatisticContainer,
                        logger,
                        earlyBackwardChangesMatcher);
                    earlyBackwardChangesSplitter.Split(startTime, forwardMatchedAndNotSeparatedChanges,
                                                       out var earlyNotMatchedChanges, out var earlyMatchedChanges, out rawChanges);
                    Trace.TraceInformation($@"Forward Matched and Without Event == {rawChanges.Count}" +
                                           $@"Early Matched with Event {earlyMatchedChanges.Count}, Early Not Matched with Event {earlyNotMatchedChanges.Count}");
                    Trace.TraceInformation($@"Early Matched {earlyMatchedChanges.Count}, Early  Not Matched {earlyNotMatchedChanges.Count}");

                    // Both early-matched and early-not-matched changes are deferred to the next
                    // call; only the changes without an event reach the pocket now.
                    temporaryStorage.AddRangeWithClearSource(earlyMatchedChanges);
                    temporaryStorage.AddRangeWithClearSource(earlyNotMatchedChanges);
                    monitoringCommonPocket.AddRangeWithClearSource(rawChanges);
                }
                else
                {
                    Trace.TraceInformation($@"Forward Matched changes count {forwardMatchedAndNotSeparatedChanges.Count}");
                    // With early analysis off, every forward-matched change is deferred to the
                    // next call.
                    temporaryStorage.AddRangeWithClearSource(forwardMatchedAndNotSeparatedChanges);
                }
            }
            else
            {
                Trace.TraceInformation($@"Adding temporary storage changes count {forwardMatchedAndNotSeparatedChanges.Count}");
                // On the final pass these changes join the backward matching input instead of
                // being deferred, so they are reported now.
                matchedAndSortedChanges.AddRangeWithClearSource(forwardMatchedAndNotSeparatedChanges);
            }

            // Backward matching runs on matchedAndSortedChanges in every pass, and its output is
            // the last group added before processing.
            var backwardChangesMatcher = GetBackwardEventMatcher(adCollectorSettings.BackwardMatchingTime);
            rawChanges = backwardChangesMatcher.Match(matchedAndSortedChanges);
            Trace.TraceInformation($@"Backward Matched changes count = {rawChanges.Count}");
            monitoringCommonPocket.AddRangeWithClearSource(rawChanges);
            matchedAndSortedChanges.Clear();

            // The processors run on the full pocket, which is then returned as the result of the
            // pass.
            ProcessAdChanges(monitoringCommonPocket);

            return monitoringCommonPocket;
        }

        /// <summary>
        /// Each matcher gets its own handler factory, because every matcher creation calls
        /// GetEventEntryHandlerFactory.
        /// </summary>
        private IChangeEventMatcher GetRawChangesEventMatcher()
        {
            return new ChangeForwardEventMatcher(collectorSettings, settings, adCollectorSettings,
                repository, logger, GetEventEntryHandlerFactory());
        }

        private IChangeEventMatcher GetBackwardEventMatcher(TimeSpan backwardMatchingInterval)
        {
            return new ChangeBackwardEventMatcher(
                collectorSettings,
                settings,
                adCollectorSettings,
                repository,
                logger,
                backwardMatchingInterval,
                GetEventEntryHandlerFactory());
        }

        /// <summary>
        /// The processors run in this order: the event-based filter; logon session storage for the
        /// change subjects when logon auditing is on; the subclass processor; then the unwanted
        /// changes processor, which reads the summary dumps under a read lock.
        /// </summary>
        private void ProcessAdChanges(ADChanges monitoringCommonChanges)
        {
            Trace.TraceInformation("[AD Changes Summary Collect Processors] Begin changes processing...");

            var eventBaseProcessor = new EventBasedChangesFilter();
            eventBaseProcessor.ProcessChanges(monitoringCommonChanges);

            if (this.settings.AuditSystemCommonSettings.Logon)
            {
                LogonSessionStorageHelper.Process(monitoringCommonChanges.Subjects(), repository);
            }

            var processor = GetChangesProcessor();
            processor.ProcessChanges(monitoringCommonChanges);

            var unwantedChangeProcessor = new AdUnwantedChangesProcessor(repository, settings.ScopeSettings,
                adCollectorSettings.UnwantedChangesAalMatchOffsetTime, adCollectorSettings.UserCreationRelatedEventsMatchTime);
            unwantedChangeProcessor.ProcessChanges(monitoringCommonChanges);

            Trace.TraceInformation("[AD Changes Summary Collect Processors] End changes processing...");
        }

        /// <summary>
        /// Returns an empty container when early analysis is not by event time or when loading
        /// fails. Failures are only traced, so collection goes on without statistics.
        /// </summary>
        private DomainEventStatisticContainer GetRawCommonEventStatisticContainer()
        {
            var result = new DomainEventStatisticContainer();

            try
            {
                if (adCollectorSettings.EarlyBackwardAnalysisType == EarlyBackwardAnalysisTypeEnum.ByEventTime)
                {
                    var manager = new EventCollectorSettingsManager(settings.CommonSettings.AuditArchive.ShortTermArchivePath,
                        settings.ScopeSettings.Name);

                    EventCollectorSettings eventSettings = manager.GetSettings();
                    // The statistic manager is disposed as soon as the container is loaded.
                    using (IAdAnalyzerEventStatisticManager eventStatisticManager = this.GetEventStatisticManager(eventSettings))
                    {
                        result = eventStatisticManager.Load();
                    }
                }
            }
            catch (Exception e)
            {
                Trace.TraceError("[DirSync Provider]. Error when loading events information!" + e);
            }

            return result;
        }

        protected abstract IChangesProcessor GetChangesProcessor();

        protected abstract IAdAnalyzerEventStatisticManager GetEventStatisticManager(EventCollectorSettings eventCollectorSettings);

        protected abstract IEventEntryHandlerFactory GetEventEntryHandlerFactory();

        protected AdFullCollectionDirSyncChangeProvider(CollectorSettings collectorSettings, ActiveDirectoryCommonSettings settings,
            AdCollectorSettings adCollectorSettings, Repository repository, NativeChangeProvider nativeChangeProvider,
            ILogger logger,
            ICancellationTokenSource cancellationToken)
        {
            this.collectorSettings = collectorSettings;
            this.settings = settings;
            this.adCollectorSettings = adCollectorSettings;
            this.repository = repository;
            // Kept for the first Collect call, the only call that asks it for changes.
            this.nativeChangeProvider = nativeChangeProvider;
            this.logger = logger;
            this.cancellationTokenSource = cancellationToken;
        }
    }
}
