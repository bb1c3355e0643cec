/*
 * Runs one pass over deferred backward changes. It fetches them from the native backward provider,
 * matches them to events with a single backward matcher, and sends the result through the same
 * four-stage processing chain as the forward provider. It does not split changes or write to
 * pocket writers. An empty fetch returns at once, before any logon processing. Subclasses supply
 * the changes processor and the event entry handler factory.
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
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.AuditDataModel;


namespace Ellavan.ADA.DirSyncMatcher
{
    public abstract class AdBackwardAnalyzerDirSyncChangeProvider : IProviderChangeCollector
    {
        protected readonly CollectorSettings collectorSettings;
        protected readonly ActiveDirectoryCommonSettings settings;
        protected readonly Repository repository;
        protected readonly ILogger logger;        
        protected readonly AdCollectorSettings adCollectorSettings;
        private readonly NativeBackwardChangeProvider nativeChangeProvider;
        private readonly IChangeEventMatcher eventMatcher;

        /// <summary>
        /// Holds only the current pass's changes and is cleared at the end of each non-empty
        /// Collect.
        /// </summary>
        private List<ADChangeElem> nativeChanges = new List<ADChangeElem>();

        protected abstract IChangesProcessor GetChangesProcessor();
        protected abstract IEventEntryHandlerFactory GetEventEntryHandlerFactory();


        protected AdBackwardAnalyzerDirSyncChangeProvider(CollectorSettings collectorSettings, ActiveDirectoryCommonSettings settings, AdCollectorSettings adCollectorSettings, Repository repository, ILogger logger, NativeBackwardChangeProvider nativeChangeProvider)
        {
            this.collectorSettings = collectorSettings;
            this.settings = settings;
            this.adCollectorSettings = adCollectorSettings;
            this.repository = repository;

            this.logger = logger;

            this.nativeChangeProvider = nativeChangeProvider;
            // The matcher is built once here, with BackwardMatchingTime as its window. This call
            // runs inside the base constructor, so the subclass's GetEventEntryHandlerFactory
            // executes before the subclass constructor body. It can only use state that is already
            // set at that point.
            this.eventMatcher = CreateBackwardEventMatcher(adCollectorSettings.BackwardMatchingTime);            
        }

        public IList<IChange> Collect()
        {
            Trace.TraceInformation("AD DS change collect starts");

            // GET CHANGES
            nativeChanges = nativeChangeProvider.GetChanges();

            // An empty fetch returns a new empty list and skips logon processing, unlike the
            // forward provider, which continues.
            if (!nativeChanges.HasItems())
            {
                Trace.TraceInformation("No changes detected.");
                return new List<IChange>();
            }

            if (settings.AuditSystemCommonSettings.Logon)
            {
                new EventLogLogonProcessor(repository.ShortTermArchivePath, settings.ScopeSettings.Name, logger).Process();
            }

            Trace.TraceInformation($"{nativeChanges.Count} backward changes was found");
            // The matcher returns the list to use from here on, and it replaces the fetched
            // changes.
            nativeChanges = eventMatcher.Match(nativeChanges);
            var changes = new ADChanges();
            changes.changes.AddRange(nativeChanges);

            // Processing errors are logged and swallowed, so the matched changes are returned even
            // if some stages never ran on them.
            try
            {
                ProcessChanges(changes);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Changes processing failed. Teir error message: {ex}");
            }
            // Clears the field so it does not keep this pass's changes until the next call.
            nativeChanges.Clear();


            return changes;
        }
        private IChangeEventMatcher CreateBackwardEventMatcher(TimeSpan backwardMatchingTime)
        {
            return new ChangeBackwardEventMatcher(collectorSettings, settings, adCollectorSettings, repository, logger, backwardMatchingTime, GetEventEntryHandlerFactory());
        }

        /// <summary>
        /// Uses the same stage order as the forward provider: event filter, logon session storage
        /// when logon auditing is on, subclass processor, then unwanted-changes processor. An
        /// exception stops all later stages.
        /// </summary>
        private void ProcessChanges(ADChanges allChanges)
        {
            Trace.TraceInformation("Changes processing starts");

            // technical process of change collection
            var eventsFilter = new EventBasedChangesFilter();
            eventsFilter.ProcessChanges(allChanges);

            if (settings.AuditSystemCommonSettings.Logon)
            {
                LogonSessionStorageHelper.Process(allChanges.Subjects(), repository);
            }

            var changesProcessor = GetChangesProcessor();
            changesProcessor.ProcessChanges(allChanges);

            var unwantedChangesProcessor = new AdUnwantedChangesProcessor(repository, settings.ScopeSettings, adCollectorSettings.UnwantedChangesAalMatchOffsetTime, adCollectorSettings.UserCreationRelatedEventsMatchTime);
            unwantedChangesProcessor.ProcessChanges(allChanges);

            Trace.TraceInformation("Changes processing ends");
        }
    }



}
