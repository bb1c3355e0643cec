/*
 * Collects Azure AD audit changes lazily by chaining several sources in a fixed order. First come
 * event-based changes built from imported MAPI events. Next, directory changes read from the
 * pocket store and the diff-query dumps are matched to those events. Last come changes built from
 * events left unmatched. CollectAuditData wraps that stream, skipping suppressed changes,
 * finalizing the rest and passing on only valid ones. Progress markers live on the
 * DataCollectionSettings object loaded at the start of each run: last MAPI event time, last
 * GraphApi logon file time and diff-query dump time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services;
using Ellavan.O365.AzureAd.AuditDataModelServices;
using Ellavan.O365.AzureAd.DiffQuery;
using Ellavan.O365.AzureAd.EventChangeMatching;
using Ellavan.O365.AzureAd.EventChangeMatching.ExchangeEventMatching;
using Ellavan.O365.AzureAd.GraphApiLogons;
using Ellavan.O365.AzureAd.Lists;
using Ellavan.O365.AzureAdAuditDataModel;
using System.Diagnostics;
using AzureAdCollectorSettings = Ellavan.O365.AzureAd.AzureAdCollectorSettings;

namespace Ellavan.O365.AzureAd.Workflow
{
    /// <summary>
    /// Each instance is bound to one scope, archive path and tenant; the constructor builds every
    /// helper that later collection calls share.
    /// </summary>
    public class RealTimeProviderDebug : IAuditDataProvider<AzureAdChange>
    {
        private readonly AzureAdChangeFinalizer changeFinalizer;
        private readonly Guid scopeId;
        private readonly RepositoryPathManager pathManager;
        private readonly RealTimePocketFactory pocketFactory;
        private readonly RealTimeCollectionSettings settings;
        private readonly string fileArchivePath;
        /// <summary>
        /// The path manager is built before the pocket factory because the factory is rooted at its
        /// base managed-object path, and the collection settings are read from the same scope and
        /// archive path.
        /// </summary>
        public RealTimeProviderDebug(Guid scopeId, string shortTermArchivePath, string tenantName)
        {
            this.scopeId = scopeId;
            fileArchivePath = shortTermArchivePath;
            pathManager = new RepositoryPathManager(this.scopeId, shortTermArchivePath, null);
            pocketFactory = new RealTimePocketFactory(pathManager.GetBaseManagedObjectPath());
            changeFinalizer = new AzureAdChangeFinalizer(tenantName);
            AzureAdCollectorSettings rootSettings =
                AzureAdCollectorSettingsManager.GetSettings(scopeId, shortTermArchivePath);
            this.settings = new RealTimeCollectionSettings(rootSettings);
        }


        /// <summary>
        /// Suppression is tested before ProcessChange, so suppressed changes are never finalized,
        /// and validity is tested on the change as ProcessChange left it.
        /// </summary>
        public IEnumerable<AzureAdChange> CollectAuditData()
        {
            foreach (AzureAdChange change in CollectAuditDataImpl())
            {
                if (changeFinalizer.Supress(change))
                    continue;

                changeFinalizer.ProcessChange(change);
                if (!AzureAdChangeServices.IsValid(change))
                    continue;

                yield return change;
            }
        }

        /// <summary>
        /// Being an iterator, nothing here runs until enumeration starts, and the steps after each
        /// loop run only as far as the consumer enumerates.
        /// </summary>
        public IEnumerable<AzureAdChange> CollectAuditDataImpl()
        {
            DataCollectionSettingsManager m_dataCollectionSettingsManager =
                    new DataCollectionSettingsManager(pathManager.GetBaseManagedObjectPath());
            m_dataCollectionSettingsManager.Load();
            Trace.TraceInformation("Loaded settings: {0}", m_dataCollectionSettingsManager.Settings);

            Trace.TraceInformation("Map Events to previous changes: 0% of data processed...");
            Stopwatch m_LoadStopWatch = new Stopwatch();
            m_LoadStopWatch.Start();
            // Both start as null so the finally block can dispose whichever of them was created if
            // a constructor throws.
            AdMapiBasedChangesProvider m_adMapiBasedChangesProvider = null;
            IMaapiAuditLogEventHandler m_exchangeAuditLogHandler = null;
            try
            {
                m_adMapiBasedChangesProvider = new AdMapiBasedChangesProvider(scopeId, fileArchivePath, settings.Settings.DiffQueryDelay, null);
                m_exchangeAuditLogHandler = new ExchangeAuditLogHandler(scopeId, fileArchivePath, settings.Settings.DiffQueryDelay, settings.Settings.DiffQueryDelayAfter);
                Trace.TraceInformation("Sorting Maapi events was started");
                Trace.TraceInformation("Sorting 0% of data is processed...");

                int changesCount = 0;
                Stopwatch swSorting = new Stopwatch();
                swSorting.Start();
                
                // Event import resumes from the last event time stored in the loaded settings.
                AdEventsLoader eventsLoader = new AdEventsLoader(scopeId, fileArchivePath, m_dataCollectionSettingsManager.Settings.MapiLastEventTimeWritten);
                // Each event-based change has its no-op property details trimmed before it is
                // yielded.
                foreach (AzureAdChange change in m_adMapiBasedChangesProvider.ImportEventsAndGetEventBased(eventsLoader))
                {
                    FilterDataCollectionChange(change);
                    ++changesCount;

                    yield return change;
                }

                swSorting.Stop();
                Trace.TraceInformation($"Sorting is completed. Processed Maapi events: {changesCount}");
                Trace.TraceInformation($"Sorting Maapi events is completed (duration: {swSorting.Elapsed}");

                Trace.TraceInformation("GraphApi logons loading was started....");                
                LogonRepositoryManager graphApiXmlFileBuilder;
                GraphApiLogonProvider graphApiLogonDirectory;
                GraphApiLogonsRepositoryPathManager logonsPathManager = new GraphApiLogonsRepositoryPathManager(scopeId, fileArchivePath);
                graphApiXmlFileBuilder = new LogonRepositoryManager(logonsPathManager.GetManagedObjectPath());
                GraphApiLogonsSettingsManager graphApiSettingsManager = new GraphApiLogonsSettingsManager(logonsPathManager.GetManagedObjectPath());				
                // Logon files older than the retention window are dropped first, e.g.
                // RetentionSeconds 86400 gives a cutoff of local now minus one day.
                graphApiXmlFileBuilder.DoRetention(DateTime.Now.AddSeconds(-1 * graphApiSettingsManager.LoadCollectionSettings().RetentionSeconds));
                graphApiLogonDirectory = new GraphApiLogonProvider(logonsPathManager.GetManagedObjectPath(), graphApiXmlFileBuilder, 
                                                                      m_dataCollectionSettingsManager.Settings.GraphApiLogonTimeWritten);
                // The logon file time is written back only to the in-memory settings object, which
                // the final trace prints.
                m_dataCollectionSettingsManager.Settings.GraphApiLogonTimeWritten = graphApiLogonDirectory.GetLastLogonFileTimeWritten;                				

                Trace.TraceInformation("Loading GraphApi logons is completed");

                IPocketWriter<AzureAdChange> pocketWriter = pocketFactory.CreateWriter();

                IPocketReader<AzureAdChange> pocketReader = pocketFactory.CreateReader();

                Trace.TraceInformation("Matching of Directory changes with real time data...");
                Stopwatch matchingWatch = new Stopwatch();
                matchingWatch.Start();

                int matchedToEventCount = 0;
                int matchedToSyncCount = 0;
                int verySlowProcessedCount = 0;
                int unMatchedToEventCount = 0;

                // Resetting the dump time to MinValue makes the dumps reader start from the
                // earliest dump; CollectDirectoryAndAppsChangesFromApiDumps moves it forward after
                // reading.
                m_dataCollectionSettingsManager.Settings.DiffQueryDumpTime = DateTime.MinValue;

                // Each directory change loses attributes set by the system, is skipped if that
                // leaves it invalid, and otherwise is expanded into one or more event-matched
                // changes.
                foreach (AzureAdChange change in CollectDirectoryAndAppsChangesFromApiDumps(m_dataCollectionSettingsManager.Settings, pocketReader))
                {
                    ExchangeSystemChangesFilter.FilterAttributesSetBySystem(change);
                    if (!AzureAdChangeServices.IsValid(change))
                        continue;

                    foreach (AzureAdChange eventChange in m_adMapiBasedChangesProvider.MatchToEvents(change))
                    {
                        // A change counts as very slow when its age reaches PocketLifeTime, e.g. a
                        // lifetime of 2 hours and a modification 3 hours ago sets the flag; UtcNow
                        // is used, so ModificationTime is compared as UTC.
                        bool verySlowProcessed = (DateTime.UtcNow - eventChange.Subject.ModificationTime) >= this.settings.Settings.PocketLifeTime;
                        if(verySlowProcessed)
                            eventChange.DelayType |= DelayType.VerySlowProcessed;

                        // Only changes whose subject is still the system go to the Exchange audit
                        // handler; any other subject is yielded as is and counted as not matched.
                        if (eventChange.Subject.IsSystem())
                        {
                            List<AzureAdChange> extractedFromExchangeEvents = new List<AzureAdChange>();
                            try
                            {
                                extractedFromExchangeEvents.AddRange(m_exchangeAuditLogHandler.MatchToEvents(eventChange));
                            }
                            catch (Exception ex)
                            {
                                // On failure the unmatched change itself is kept, so the change is
                                // still yielded.
                                Trace.TraceWarning($"Unable to process Exchange based event, object is {eventChange.ObjectGuid}, exception: {ex}");
                                extractedFromExchangeEvents.Add(eventChange);
                            }
                            foreach (var change1 in extractedFromExchangeEvents)
                            {
                                // The change is yielded before it is counted, so a consumer that
                                // stops here leaves the counters one short.
                                yield return change1;

                                if (!change1.Subject.IsSystem())
                                    ++matchedToEventCount;
                                else
                                    ++matchedToSyncCount;
                                // A change still attributed to the system that is not yet very
                                // slow is flagged and appended to the pocket writer. The flags go
                                // on the result of Copy, not on the yielded change1. The counter
                                // for these is reported as MergedWithObjectProcessedLater.
                                if (change1.Subject.IsSystem() && !verySlowProcessed)
                                {
                                    ++verySlowProcessedCount;
                                    AzureAdChange tmpChange = AzureAdChangeServices.Copy(change1);
                                    tmpChange.DelayType |= DelayType.MergedWithObjectProcessedLater;
                                    // The summary flag is added only when the collection settings
                                    // enable summary data collection.
                                    if(settings.SummaryDataCollection)
                                        tmpChange.DelayType |= DelayType.MergedWithSummaryData;
                                    TraceHelper.TraceVerbose($"Object was copied for later processing from AD data tmpChange->ObjectGuid = {tmpChange.ObjectGuid} " + $"tmpChange->ObjectPath = {tmpChange.ObjectPath}, tmpChange->DelayType = {tmpChange.DelayType}");
                                    pocketWriter.Append(tmpChange);
                                }
                            }
                        }
                        else
                        {
                            ++unMatchedToEventCount;
                            yield return eventChange;
                        }
                    }
                }

                matchingWatch.Stop();
                Trace.TraceInformation($"Completed after {matchingWatch.Elapsed}: " + 
                    $"not matched to adeventmessages {unMatchedToEventCount}, matched to adeventmessages {matchedToEventCount}, " +
                    $"matched to sync {matchedToSyncCount}, MergedWithObjectProcessedLater {verySlowProcessedCount}");
                // Events not matched to any directory change are turned into changes only here,
                // after every directory change has gone through MatchToEvents.
                Trace.TraceInformation("Matching Non-Matched events...");

                Stopwatch collectNonMatchedEvents = new Stopwatch();
                collectNonMatchedEvents.Start();

                int collectedNonMatchedEvents = 0;
                foreach (AzureAdChange eventChange in m_adMapiBasedChangesProvider.CreateChangesFromNotMatchedEvents())
                {
                    FilterDataCollectionChange(eventChange);
                    ++collectedNonMatchedEvents;
                    yield return eventChange;
                }

                collectNonMatchedEvents.Stop();
                Trace.TraceInformation($"Collected {collectedNonMatchedEvents} not-matched AD error mails changes after: {collectNonMatchedEvents.Elapsed}");

                // The pocket is committed and the reader released only when the whole sequence has
                // been enumerated; a consumer that stops early skips both, though the finally
                // block still runs.
                pocketWriter.Commit();
                pocketReader?.Release();

                swSorting = null;
                pocketWriter = null;
                pocketReader = null;
                matchingWatch = null;
                collectNonMatchedEvents = null;
            }
            finally
            {
                // Disposal runs whether enumeration finishes, throws or is abandoned early.
                m_adMapiBasedChangesProvider?.Dispose();
                m_exchangeAuditLogHandler?.Dispose();
            }

            // These totals are traced only after full enumeration, once the providers have been
            // disposed.
            m_LoadStopWatch.Stop();
            Trace.TraceInformation($"Total Run Time is completed after: {m_LoadStopWatch.Elapsed}");
            Trace.TraceInformation($"Settings: {m_dataCollectionSettingsManager.Settings} ");
        }

        /// <summary>
        /// Applies the same system-attribute filter the matching loop applies to each directory
        /// change.
        /// </summary>
        private void Predecessor(AzureAdChange change)
        {
            ExchangeSystemChangesFilter.FilterAttributesSetBySystem(change);
        }

        /// <summary>
        /// Walks details from last to first so RemoveAt never shifts an index not yet visited; only
        /// Property and Custom details of Modified or Added changes can be removed.
        /// </summary>
        private void FilterDataCollectionChange(AzureAdChange change)
        {
            for (int i = change.ChangeDetails.Count - 1; i >= 0; i--)
            {
                if (change.Action == ActionType.Modified)
                {
                    if (change.ChangeDetails[i].PropertyType == DetailValueType.Property ||
                        change.ChangeDetails[i].PropertyType == DetailValueType.Custom)
                    {
                        // A Modified detail is kept only when its previous and current values
                        // differ; e.g. previous "A" and current "A" is removed, while "A" to "B"
                        // stays.
                        if (!change.ChangeDetails[i].PreviousValues.ContentEquals(change.ChangeDetails[i].CurrentValues))
                            continue;
                        change.ChangeDetails.RemoveAt(i);
                        continue;
                    }
                }

                if (change.Action == ActionType.Added)
                {
                    if (change.ChangeDetails[i].PropertyType == DetailValueType.Property ||
                        change.ChangeDetails[i].PropertyType == DetailValueType.Custom)
                    {
                        // An Added detail is removed when it had no previous values and all
                        // current values are null or empty; All returns true for no current
                        // values, so those details are removed too.
                        if (change.ChangeDetails[i].PreviousValues.IsNullOrEmpty() &&
                            change.ChangeDetails[i].CurrentValues.All(x => string.IsNullOrEmpty(x.Value)))
                        {
                            change.ChangeDetails.RemoveAt(i);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Yields pocket contents first, then items from the diff-query dumps between
        /// settings.DiffQueryDumpTime and DateTime.MaxValue; a null reader skips the pocket part.
        /// </summary>
        private IEnumerable<AzureAdChange> CollectDirectoryAndAppsChangesFromApiDumps(DataCollectionSettings settings, IPocketReader<AzureAdChange> pocketReader)
        {
            int changesCount = 0;
            if (pocketReader == null)
                Trace.TraceInformation("Storage is empty");
            else
            {
                Trace.TraceInformation("Loading previously collected Api changes from temporary storage: 0% of data processed (0 is loaded)...");

                foreach (AzureAdChange change in pocketReader.Load())
                {
                    changesCount = changesCount + 1;

                    yield return change;
                }
                Trace.TraceInformation($"Loading is completed: object from storage is {changesCount}");
            }

            Trace.TraceInformation("Loading of non-matched to AD error message data was started: 0% of data is loaded...");            

            int correctReads = 0;
            // The start time comes from the settings passed in, which the caller has just reset to
            // MinValue.
            DumpsReader<AzureAdChange> dumpsReader = DiffQueryDumpsFactory.CreateDumpsReader(scopeId, fileArchivePath, settings.DiffQueryDumpTime, DateTime.MaxValue);
            foreach (var change in dumpsReader.ReadItems())
            {
                correctReads = correctReads + 1;

                yield return change;
            }
            // The dump time advances only if the reader ended on a dump, so with no dumps read the
            // stored time keeps its earlier value.
            if (dumpsReader.CurrentDump != null)
                settings.DiffQueryDumpTime = dumpsReader.CurrentDump.FileTime;

            Trace.TraceInformation($"Finished loading of data from ApiDumps (non matched to AD error message): Total count is {correctReads}");
            // This count covers only the pocket items; the dump count is traced on the line above.
            Trace.TraceInformation($"Loaded: {changesCount}");
        }
    }
}
