/*
 * Runs one pass of directory change collection. It fetches native changes, optionally processes
 * logon events, and divides the changes into those returned now and those deferred through two
 * pocket writers for later passes. A forward splitter runs first. When early backward analysis is
 * enabled, its forward output is split again using per-DC event statistics loaded at the start of
 * the pass. Only the changes kept for this pass go through the processing chain: an event filter,
 * logon session storage, a processor from the subclass, and an unwanted-changes processor.
 * Subclasses also supply the event statistic manager and the handler factory given to both
 * matchers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ChangeProcessors;
using Ellavan.ADA.Common.EventCollector;
using Ellavan.ADA.Common.LogonEventsStorage;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Workflow;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Threading;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.AuditDataModel;


namespace Ellavan.ADA.DirSyncMatcher
{
    /// <summary>
    /// Collect is the entry point. Every pass builds fresh matchers and splitters, so within this
    /// class the only state that lasts between passes is held by the pocket writers, the repository
    /// and the cancellation source.
    /// </summary>
    public abstract class AdAnalyzerDirSyncChangeProvider : IProviderChangeCollector
    {
        protected readonly ActiveDirectoryCommonSettings settings;
        protected readonly AdCollectorSettings adCollectorSettings;
        protected readonly CollectorSettings collectorSettings;
        protected readonly Repository repository;
        protected readonly ILogger logger;        
        /// <summary>
        /// When early backward analysis is disabled, receives every forward change. When it is
        /// enabled, receives the backward and next-session backward changes instead.
        /// </summary>
        private readonly IPocketWriter<ADChangeElem> forwardChangesPocketWriter;
        /// <summary>
        /// Receives the lost forward changes from the forward split on every pass.
        /// </summary>
        private readonly IPocketWriter<ADChangeElem> backwardChangesPocketWriter;
        private readonly IAdNativeChangeProvider nativeChangeProvider;
        /// <summary>
        /// Can be null, which is why it is only used through the null-conditional operator.
        /// </summary>
        private readonly ICancellationTokenSource cancellationToken;

        protected abstract Ellavan.ADA.Common.ChangeProcessors.IChangesProcessor GetChangesProcessor();
        /// <summary>
        /// Called only when the early backward mode is ByEventTime, and the returned manager is
        /// disposed as soon as Load finishes.
        /// </summary>
        protected abstract IAdAnalyzerEventStatisticManager GetEventStatisticManager(EventCollectorSettings eventCollectorSettings);
        /// <summary>
        /// Called again each time a matcher is created, so once for the forward matcher and once
        /// more for the backward matcher when that mode is on.
        /// </summary>
        protected abstract IEventEntryHandlerFactory GetEventEntryHandlerFactory();


        protected AdAnalyzerDirSyncChangeProvider(CollectorSettings collectorSettings, ActiveDirectoryCommonSettings settings, AdCollectorSettings adCollectorSettings, Repository repository, ILogger logger, 
            IPocketWriter<ADChangeElem> pocketWriter, IPocketWriter<ADChangeElem> backwardPocketWriter, IAdNativeChangeProvider nativeChangeProvider, ICancellationTokenSource cancellationToken)
        {
            this.collectorSettings = collectorSettings;
            this.settings = settings;
            this.adCollectorSettings = adCollectorSettings;
            this.repository = repository;
            this.logger = logger;
            this.forwardChangesPocketWriter = pocketWriter;
            this.backwardChangesPocketWriter = backwardPocketWriter;
            this.nativeChangeProvider = nativeChangeProvider;
            this.cancellationToken = cancellationToken;
        }

        public IList<IChange> Collect()
        {
            Trace.TraceInformation("AD DS change collect starts");

            // Captured before native changes are fetched and passed to both splitters as the
            // reference time for this pass.
            var startTime = DateTime.UtcNow;
            // Loaded before any splitting because the early backward splitter needs it. It stays
            // an empty container unless the mode is ByEventTime, or if loading throws.
            var eventStatisticContainer = LoadEventCollectionStatistic();
            // GET CHANGES
            var nativeChanges = nativeChangeProvider.GetChanges();
            
            // Logon events are processed whether or not any directory changes were found.
            if (settings.AuditSystemCommonSettings.Logon)
            {
                new EventLogLogonProcessor(repository.ShortTermArchivePath, settings.ScopeSettings.Name, logger).Process();
            }

            Trace.TraceInformation(string.Format("Collect: GetChanges(): was collected {0} changes", nativeChanges.Count));

            // There is no early return here. With zero changes, the splitters still run on the
            // empty list, and an empty ADChanges is processed and returned.
            if (nativeChanges.Count == 0)
            {
                Trace.TraceInformation("No changes detected.");
                if (!adCollectorSettings.AddInformationWhenNoChanges)
                {
                    // Cancelling only signals the token source; this method still runs to the end.
                    cancellationToken?.Cancel();
                }
            }


            var changes = new ADChanges();
            // SPLIT CHANGES
            var forwardEventMatcher = CreateForwardEventMatcher();
            List<ADChangeElem> forwardChanges, lostForwardChanges, earlyGoesChanges;
            // Produces three lists from the native changes: forward changes for further handling,
            // lost forward changes to defer, and early-goes changes that are returned in this
            // pass.
            new ForwardPocketChangeSplitter(collectorSettings, settings, adCollectorSettings, repository, logger, forwardEventMatcher)
                .Split(startTime, nativeChanges, out forwardChanges, out lostForwardChanges, out earlyGoesChanges);
            TraceHelper.TraceVerbose(string.Format("{0} All changes", earlyGoesChanges.Count) + string.Format("{0} Forward changes", forwardChanges.Count) + string.Format("{0} Lost forward changes", lostForwardChanges.Count));

            // The early-goes changes become part of the result of this pass.
            changes.AddRangeWithClearSource(earlyGoesChanges);

            Trace.TraceInformation(string.Format("{0} Early goes changes saved", lostForwardChanges.Count));
            // Counts are traced before saving because SaveChangesToPocketWriter empties the list
            // it is given. The lost forward changes go to the backward writer.
            SaveChangesToPocketWriter(lostForwardChanges, backwardChangesPocketWriter);

            // PROCESS FORWARD CHANGES. BACKWARD ANALYSIS
            Trace.TraceInformation(string.Format("Early backward analysis mode: '{0}'", adCollectorSettings.EarlyBackwardAnalysisType));
            // Any mode other than Disable, including ByEventTime, takes this branch.
            if (!(adCollectorSettings.EarlyBackwardAnalysisType == EarlyBackwardAnalysisTypeEnum.Disable))
            {
                // The backward window comes from
                // EarlyBackwardChangesSplitter.BackwardMatchingInterval for the current settings,
                // not from BackwardMatchingTime directly.
                var backwardEventMatcher = CreateBackwardEventMatcher(EarlyBackwardChangesSplitter.BackwardMatchingInterval(adCollectorSettings));
                List<ADChangeElem> backwardChanges, nextSessionBackwardChanges, elseChanges;
                // Re-splits the forward changes using the statistics loaded at the start. Only
                // elseChanges stay in this pass; the other two lists are deferred.
                new EarlyBackwardChangesSplitter(collectorSettings, settings, adCollectorSettings, repository, eventStatisticContainer, logger, backwardEventMatcher)
                    .Split(startTime, forwardChanges, out nextSessionBackwardChanges, out backwardChanges, out elseChanges);

                Trace.TraceInformation(string.Format("{0} Left forward changes", elseChanges.Count) + string.Format(", {0} backward changes, {1} next session backward changes", backwardChanges.Count, nextSessionBackwardChanges.Count));

                Trace.TraceInformation(string.Format("{0} early backward changes saved", backwardChanges.Count) + string.Format(", {0} following backward changes saved", nextSessionBackwardChanges.Count));

                // Both backward lists go to the forward writer, and the lists are empty after each
                // call.
                SaveChangesToPocketWriter(backwardChanges, forwardChangesPocketWriter);
                SaveChangesToPocketWriter(nextSessionBackwardChanges, forwardChangesPocketWriter);

                changes.AddRangeWithClearSource(elseChanges);
            }
            else
            {
                Trace.TraceInformation($"{forwardChanges.Count} forward changes saved");
                // With early backward analysis off, every forward change is deferred and none is
                // added to the result of this pass.
                SaveChangesToPocketWriter(forwardChanges, forwardChangesPocketWriter);
            }

            // A processing error is logged and swallowed, so the changes are still returned even
            // if later stages never ran on them.
            try
            {
                ProcessChanges(changes);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Changes processing failed. Teir error message: {ex}");
            }
            Trace.TraceInformation("AD change collect ends");

            return changes;
        }

        private IChangeEventMatcher CreateForwardEventMatcher()
        {
            return new ChangeForwardEventMatcher(collectorSettings, settings, adCollectorSettings, repository, logger, GetEventEntryHandlerFactory());
        }

        private IChangeEventMatcher CreateBackwardEventMatcher(TimeSpan backwardMatchingTime)
        {
            return new ChangeBackwardEventMatcher(collectorSettings, settings, adCollectorSettings, repository, logger, backwardMatchingTime, GetEventEntryHandlerFactory());
        }


        /// <summary>
        /// The stages run in a fixed order on the same ADChanges: event-based filter, logon session
        /// storage, the subclass processor, then the unwanted-changes processor. An exception in
        /// one stage skips all later stages.
        /// </summary>
        private void ProcessChanges(ADChanges allChanges)
        {
            Trace.TraceInformation("Changes processing starts");

            // technical process of change collection
            var eventsFilter = new EventBasedChangesFilter();
            eventsFilter.ProcessChanges(allChanges);

            if (settings.AuditSystemCommonSettings.Logon)
            {
                // Runs only when logon auditing is on, using the subjects of changes already
                // passed through the event filter.
                LogonSessionStorageHelper.Process(allChanges.Subjects(), repository);
            }

            var changesProcessor = GetChangesProcessor();
            changesProcessor.ProcessChanges(allChanges);

            // Built on each call from the scope settings and two timing values for matching
            // unwanted changes.
            var unwantedChangesProcessor = new AdUnwantedChangesProcessor(repository, settings.ScopeSettings, adCollectorSettings.UnwantedChangesAalMatchOffsetTime, adCollectorSettings.UserCreationRelatedEventsMatchTime);
            unwantedChangesProcessor.ProcessChanges(allChanges);

            Trace.TraceInformation("Changes processing ends");
        }

        /// <summary>
        /// Appends the changes in list order, then clears the source list, so callers must read its
        /// count before calling.
        /// </summary>
        private static void SaveChangesToPocketWriter(IList<ADChangeElem> lostForwardChanges, IPocketWriter<ADChangeElem> backwardChangesPocketWriter)
        {
            foreach (var change in lostForwardChanges)
            {
                backwardChangesPocketWriter.Append(change);
            }
            lostForwardChanges.Clear();
        }

        /// <summary>
        /// Returns statistics only for the ByEventTime mode. Any other mode, or any exception,
        /// yields the empty container created first.
        /// </summary>
        private DomainEventStatisticContainer LoadEventCollectionStatistic()
        {
            var statStorage = new DomainEventStatisticContainer();
            try
            {
                if (adCollectorSettings.EarlyBackwardAnalysisType == EarlyBackwardAnalysisTypeEnum.ByEventTime)
                {
                    // This local hides the field of the same name, which is why the field is
                    // reached through this.settings below.
                    EventCollectorSettings settings;
                    var eventSettingsManager = new EventCollectorSettingsManager(this.settings.CommonSettings.AuditArchive.ShortTermArchivePath, this.settings.ScopeSettings.Name);
                    settings = eventSettingsManager.GetSettings();
                    using (var statisticManager = GetEventStatisticManager(settings))
                    {
                        statStorage = statisticManager.Load();
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("AdAnalyzerDirSyncChangeProvider.Load fails. Error: " + ex);
            }
            return statStorage;

        }
    }



}
