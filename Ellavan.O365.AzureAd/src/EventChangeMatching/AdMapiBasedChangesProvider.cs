/*
 * Turns audit log events into AzureAdChange objects in three phases that must run in order. First,
 * ImportEventsAndGetEventBased yields the changes that can be built from a single event and stores
 * other successful application audit events in a local database file. Next, MatchToEvents pairs
 * each outside change with stored events and marks the ones it uses. Last,
 * CreateChangesFromNotMatchedEvents builds changes from the stored events that are left. The
 * repository, matcher and change creator are set up once in the constructor and shared by all
 * three phases. Each phase is an iterator, so its repository writes run only as the caller
 * enumerates it.
 */
namespace Ellavan.O365.AzureAd.EventChangeMatching
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using AuditDataModelServices;
    using ManagementApi;
    using ManagementApi.Storage;
    using Ellavan.Auditing.Services;
    using Ellavan.Common.Services;
    using Ellavan.Common.Services.IO;
    using Ellavan.O365.AzureAdAuditDataModel;
    using Ellavan.O365.AzureAd.Snapshot;
    using Workflow;

    /// <summary>
    /// This class is designed to create<see cref="AzureAdChange"/> objects from MAAPI-based events.
    /// </summary>
    internal class AdMapiBasedChangesProvider : IMaapiAuditLogEventHandler, IDisposable
    {
        private readonly MapiAdDbRepository repository;
        private readonly RepositoryPathManager repositoryPathManager;
        private readonly AdEventMatcher matcher;
        private readonly MaapiBasedChangeCreator changeCreator;
        /// <summary>
        /// When Filter returns true for an event, the event is dropped entirely. FilterProperties
        /// is also used later to strip properties from stored events.
        /// </summary>
        private readonly AdAuditLogEventFilter eventFilter = new AdAuditLogEventFilter();
        /// <summary>
        /// Optional. A change this filter accepts is excluded, and so is the rest of its event.
        /// </summary>
        private readonly IFilter<AzureAdChange> additionalFilter;
        private static readonly string AdMapiBaseName = "AdMapiBase.db";
        private static readonly string AdDataSubDir = "Data";

        public AdMapiBasedChangesProvider(Guid cloudApplicationId, string authType, TimeSpan timeSpan, IFilter<AzureAdChange> additionalFilter = default)
        {
            this.repositoryPathManager = new RepositoryPathManager(cloudApplicationId, authType);
            // The repository must exist before the matcher, because the matcher is built on top of
            // it.
            this.repository = CreateRepository();
            this.matcher = new AdEventMatcher(repository, timeSpan);
            this.changeCreator = new MaapiBasedChangeCreator(SkuProvider.GetLastOrDefault(cloudApplicationId, authType));
            this.additionalFilter = additionalFilter;
        }

        /// <summary>
        /// Nothing runs until enumeration starts. The commits after the loop run only if the caller
        /// enumerates to the end.
        /// </summary>
        public IEnumerable<AzureAdChange> ImportEventsAndGetEventBased(ICollectionLoader<MaapiAzureAdEvent> loader)
        {
            int adEventCount = 0;
            foreach (MaapiAzureAdEvent maapiAdEvent in loader.LoadMaapiEvents())
            {
                if (!this.eventFilter.Filter(maapiAdEvent))
                {
                    // Logon changes are yielded whether or not the event succeeded, and they skip
                    // the additional filter.
                    if (this.changeCreator.TryCreateLogonChange(maapiAdEvent, out AzureAdChange preprocessedEvent))
                    {
                        yield return preprocessedEvent;
                    }
                    else if (maapiAdEvent.Succeeded)
                    {
                        if (this.changeCreator.TryCreateEventBasedChange(maapiAdEvent, out preprocessedEvent))
                        {
                            // A hit here drops the whole event, so it is neither yielded nor
                            // stored.
                            if (this.IsNotFilteredAtAdditionalFilter(preprocessedEvent))
                            {
                                continue;
                            }

                            if (AzureAdChangeServices.IsValid(preprocessedEvent))
                            {
                                yield return preprocessedEvent;
                            }

                            // Events that need no matching stop here. The rest fall through so
                            // they can be stored for MatchToEvents.
                            if (!this.changeCreator.MatchingEventBased(maapiAdEvent))
                            {
                                continue;
                            }

                            if (maapiAdEvent.OperationType == MaapiAzureAdOperation.Modify)
                            {
                                // Strips alias properties from the event before it is stored. The
                                // returned list is not used.
                                MaapiBasedChangeCreator.CutAliasProperties(maapiAdEvent);
                            }
                        }
                        else
                        {
                            List<MaapiProperty> propertiesForChanges;
                            // This is a Modify event with no event-based change. Any alias
                            // properties it carries become a change of their own. If the
                            // additional filter excludes that change, the event is not stored
                            // either.
                            if (maapiAdEvent.OperationType == MaapiAzureAdOperation.Modify && (propertiesForChanges = MaapiBasedChangeCreator.CutAliasProperties(maapiAdEvent).ToList()).Any())
                            {
                                AzureAdChange changeFromProperties = this.changeCreator.CreateChangeFromProperties(maapiAdEvent, propertiesForChanges);
                                if (this.IsNotFilteredAtAdditionalFilter(changeFromProperties))
                                {
                                    continue;
                                }

                                yield return changeFromProperties;
                            }
                        }

                        // This change is never yielded. It only decides, through the additional
                        // filter, whether the event may be stored.
                        AzureAdChange changeFromEvent = this.changeCreator.CreateChangeFromEvent(maapiAdEvent);
                        if (!this.IsNotFilteredAtAdditionalFilter(changeFromEvent))
                        {
                            // Only application audit events are stored and counted in the trace
                            // total.
                            if (maapiAdEvent.EventType == O365EventType.AzureApplicationAuditEvent)
                            {
                                this.repository.AddAdAuditEvent(maapiAdEvent);
                                adEventCount++;
                            }

                            continue;
                        }
                    }
                }
            }

            TraceHelper.TraceDebug("MAAPI BASE: Committing...");
            // The import is committed before the index is dropped, and committed again afterwards.
            this.repository.Commit();
            TraceHelper.TraceDebug("MAAPI BASE: succeeded.");
            TraceHelper.TraceDebug("MAAPI BASE: dropping Index Events_ObjIdTimeGenerated_Idx...");
            this.repository.ImproveDataRetrieve();
            TraceHelper.TraceDebug("MAAPI BASE: succeeded.");
            TraceHelper.TraceDebug("MAAPI BASE: Committing...");
            this.repository.Commit();
            TraceHelper.TraceDebug("MAAPI BASE: succeeded.");
            Trace.TraceInformation("MAAPI BASE: Added " + adEventCount.ToString());
        }

        /// <summary>
        /// Returns true only when a filter is set and it accepts the change. With a null filter,
        /// nothing is excluded. A true result is traced with the change's name, guid and action.
        /// </summary>
        private bool IsNotFilteredAtAdditionalFilter(AzureAdChange change)
        {
            bool isNotFiltered = this.additionalFilter != null && this.additionalFilter.Filter(change);
            if (isNotFiltered)
            {
                string format = string.Format("Object Name: {0} | Guid: {1} | Action: {2}", (object)change.Name, (object)change.ObjectGuid, (object)change.Action);
                TraceHelper.TraceVerbose(format);
            }

            return isNotFiltered;
        }

        public IEnumerable<AzureAdChange> MatchToEvents(AzureAdChange change)
        {
            AdEventMatchingResult adEventMatchingResult = this.matcher.Match(change);

            foreach (AzureAdChange letter in adEventMatchingResult.Changes)
            {
                yield return letter;
            }

            // These updates run only after the caller has consumed every change above. If
            // enumeration stops early, the matched events stay unmarked.
            foreach (ProcessingAdAuditEvent matchedEvent in adEventMatchingResult.MatchedEvents)
            {
                this.repository.UdateMatchedEvent(matchedEvent);
            }

            if (adEventMatchingResult.NotMatchedChange != null)
            {
                yield return adEventMatchingResult.NotMatchedChange;
            }
        }

        public IEnumerable<AzureAdChange> CreateChangesFromNotMatchedEvents()
        {
            // Persists the matches recorded by MatchToEvents before the leftover events are read.
            this.repository.Commit();

            foreach (ProcessingAdAuditEvent adProcessingEvent in this.repository.GetEvents(false))
            {
                this.eventFilter.FilterProperties(adProcessingEvent.Event);
                AzureAdChange notMatchedEvent = this.changeCreator.CreateChangeFromNotMatchedEvent(adProcessingEvent.Event);
                // A null result or a change that fails validation is traced and skipped.
                if (notMatchedEvent == null || !AzureAdChangeServices.IsValid(notMatchedEvent))
                {
                    TraceHelper.TraceVerbose($"Invalid (event without changes) MAAPI event: Operation={adProcessingEvent.Event.Operation}, Id={adProcessingEvent.Event.Id}, TimeGenerated={adProcessingEvent.Event.TimeGenerated}");
                }
                else
                {
                    yield return notMatchedEvent;
                }
            }
        }

        private MapiAdDbRepository CreateRepository()
        {
            string dataPath = Path.Combine(this.repositoryPathManager.GetDataPath(), AdMapiBasedChangesProvider.AdDataSubDir);
            string path2 = Path.Combine(dataPath, AdMapiBaseName);
            string path = path2;

            // Removes any database file from an earlier run, so each provider starts with an empty
            // repository.
            FileHelper.DeleteFileSafe(path);

            return MapiAdDbRepository.CreateRepository(path2);
        }

        /// <summary>
        /// Null-conditional, so Dispose still works if the repository was never assigned.
        /// </summary>
        public void Dispose() => this.repository?.Dispose();
    }
}
