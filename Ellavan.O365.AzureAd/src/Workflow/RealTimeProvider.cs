/*
 * Produces Azure AD change records for one scope as a single lazy sequence, drawn in a fixed
 * order: events imported through the MAPI-based provider, Graph API logon events, changes restored
 * from the pocket plus diff-query dumps matched against events, and finally changes built from
 * events that nothing matched. CollectAuditData wraps that sequence, passing each record through
 * AzureAdChangeFinalizer and a validity check. Cursor times in DataCollectionSettings advance in
 * memory as each source is drained and are saved only when the caller enumerates to the end.
 * System changes not yet seen in the audit log are written to the pocket, committed at the end and
 * read back on the next run.
 */
namespace Ellavan.O365.AzureAd.Workflow
{
    using Ellavan.Auditing.Services;
    using Ellavan.Auditing.Services.EllavanLogging;
    using Ellavan.Auditing.Workflow;
    using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
    using Ellavan.Common.NationalClouds;
    using Ellavan.Common.Services;
    using Ellavan.O365.AzureAd.DiffQuery;
    using Ellavan.O365.AzureAd.EventChangeMatching;
    using Ellavan.O365.AzureAd.GraphApiLogons;
    using Ellavan.O365.AzureAd.Lists;
    using Ellavan.O365.AzureAd.ManagementApi.Exchange;
    using Ellavan.O365.AzureAd.Snapshot;
    using Ellavan.O365.AzureAdAuditDataModel;
    using Ellavan.O365.CloudServices.TenantMetadata;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using Ellavan.O365.AzureAd.AuditDataModelServices;
    using Ellavan.O365.AzureAd.AzureAdHelper;
    using Ellavan.O365.AzureAd.EventChangeMatching.ExchangeEventMatching;

    using Resources = Ellavan.O365.AzureAdResources.Properties.Resources;

    /// <summary>
    /// Provides events about AzureAD changes.
    /// </summary>
    public class RealTimeProvider : IAuditDataProvider<AzureAdChange>
    {
        /// <summary>
        /// Built once per provider from the pocket name; CollectAuditData asks it first whether to
        /// suppress a change and otherwise hands the change to ProcessChange.
        /// </summary>
        private readonly AzureAdChangeFinalizer supressor;
        private readonly Guid scopeId;
        private readonly ILogger logger;
        private readonly RepositoryPathManager repositoryPathManager;
        private readonly RealTimePocketFactory pocketFactory;
        private readonly RealTimeCollectionSettings rtSettings;
        private readonly string shortTermArchivePath;
        private readonly ScopeCommonSettings scopeSettings;

        /// <summary>
        /// Initializes a new instance of the see <see cref="RealTimeProvider" /> class.
        /// </summary>
        /// <param name="scopeSettings">Item scope settings.</param>
        /// <param name="rtSettings">Real-time collection settings.</param>
        /// <param name="shortTermArchivePath">The short term archive path.</param>
        /// <param name="logger">The logger.</param>
        public RealTimeProvider(ScopeCommonSettings scopeSettings, RealTimeCollectionSettings rtSettings, string shortTermArchivePath, ILogger logger = null)
        {
            this.scopeId = scopeSettings.Id;
            this.rtSettings = rtSettings;
            this.logger = logger;
            this.shortTermArchivePath = shortTermArchivePath;
            this.scopeSettings = scopeSettings;

            // Must be created before the pocket factory and before GetPocketName runs, because
            // both read paths from it.
            this.repositoryPathManager = new RepositoryPathManager(this.scopeId, shortTermArchivePath, null);
            this.pocketFactory = new RealTimePocketFactory(this.repositoryPathManager.GetBaseManagedObjectPath());
            // The pocket name is resolved once, here, and stays fixed for this provider's
            // lifetime.
            this.supressor = new AzureAdChangeFinalizer(this.GetPocketName(scopeSettings));
        }

        /// <summary>
        /// Gets a pocket name by scope.
        /// </summary>
        /// <param name="e">A scope</param>
        /// <returns></returns>
        private string GetPocketName(ScopeCommonSettings e)
        {
            // Prefers the tenant name from AccountTenantResolver; a null or empty tenant name, or
            // any exception on the way, falls back to the scope's Name.
            try
            {
                ApiEndpointConfigFactory.Create(this.repositoryPathManager.GetAuditSystemPath(), scopeId);

                var resolver = new AzureAdHelper.AccountTenantResolver(e, this.repositoryPathManager.GetAuditSystemPath());
                string tenantName = resolver.GetTenantName();
                if (!string.IsNullOrEmpty(tenantName))
                {
                    return tenantName;
                }

                return e.Name;
            }
            catch (Exception ex)
            {
                // Tenant lookup failures are traced with the account user name and swallowed, so
                // they do not stop the provider from being constructed.
                Trace.TraceError(Resources.GetThepocketnameWasCalculatedByTheAzureaccountValu, e.AccountInfo.UserName, ex);
                return e.Name;
            }
        }

        /// <summary>
        /// Collects the audit data.
        /// </summary>
        /// <returns>Collection of Azure AD audit events.</returns>
        public IEnumerable<AzureAdChange> CollectAuditData()
        {
            // Order per change matters: a suppressed change skips ProcessChange entirely, while a
            // change that reaches ProcessChange is recorded by the finalizer even if IsValid then
            // drops it.
            using (var realTimeProvider = this.CollectAuditDataImpl().GetEnumerator())
            {
                while (realTimeProvider.MoveNext())
                {
                    if (this.supressor.Supress(realTimeProvider.Current))
                    {
                        continue;
                    }

                    this.supressor.ProcessChange(realTimeProvider.Current);

                    if (!AzureAdChangeServices.IsValid(realTimeProvider.Current))
                    {
                        continue;
                    }

                    yield return realTimeProvider.Current;
                }
            }
        }

        /// <summary>
        /// Collects the audit data.
        /// </summary>
        /// <returns>Collection of Azure AD audit events.</returns>
        public IEnumerable<AzureAdChange> CollectAuditDataImpl()
        {
            // Holds the resume points for each source (Exchange audit log, MAPI events, Graph API
            // logons, dump time); they are updated in memory during enumeration and persisted by
            // Save at the very end.
            DataCollectionSettingsManager settingsManager = new DataCollectionSettingsManager(
                    this.repositoryPathManager.GetBaseManagedObjectPath());
            settingsManager.Load();
            Trace.TraceInformation(Resources.Datacollectionsettingsmanager01, settingsManager.Settings);

            Trace.TraceInformation(Resources.BEGINCOLLECTIONDIFF);

            var sw = new Stopwatch();
            sw.Start();
            // Declared before the try so the finally block can dispose whatever was created; the
            // null-conditional calls there cover a failure before construction.
            AdMapiBasedChangesProvider mapiBasedProvider = null;
            IMaapiAuditLogEventHandler exchangeEventProcessor = null;
            IFilter<AzureAdChange> filter = null;
            try
            {
                new DiffQueryRepositoryPathManager(this.scopeSettings.Id, this.shortTermArchivePath);

                var snapshotPath = new SnapshotRepositoryPathManager(this.scopeSettings.Id, this.shortTermArchivePath).GetManagedObjectPath();
                var snapshots = new SnapshotInformationManagerFactoryNew().GetManager(snapshotPath).Snapshots;
                // Only the newest snapshot is decompressed; with no snapshots this step is
                // skipped.
                var last = snapshots.LastOrDefault();

                if (!(last is null))
                {
                    AzureSnapshotInfoFactory.CreateDecompressedSnapshot(last, this.shortTermArchivePath, this.scopeSettings.Id, false, false);
                }

                mapiBasedProvider = new AdMapiBasedChangesProvider(this.scopeId, this.shortTermArchivePath, this.rtSettings.Settings.DiffQueryDelay, filter);
                // Both processors share DiffQueryDelay; the Exchange handler also receives
                // DiffQueryDelayAfter.
                exchangeEventProcessor = new ExchangeAuditLogHandler(this.scopeId, this.shortTermArchivePath, this.rtSettings.Settings.DiffQueryDelay, this.rtSettings.Settings.DiffQueryDelayAfter);

                Trace.TraceInformation(Resources.Importexchangeaudittobpatomicstorage);
                {
                    string ou;
                    using (var storage = TenantMetadataStorage.Create(this.scopeId, this.repositoryPathManager.GetBaseManagedObjectPath()))
                    {
                        // The organizational unit comes from stored tenant metadata; an empty
                        // value falls back to a valid scope name below.
                        ou = storage.Read().OrganizationalUnit;
                    }

                    if (string.IsNullOrEmpty(ou))
                    {
                        ou = new AzureAdScopeNamingHandler(this.shortTermArchivePath).GetValidScopeName(this.scopeSettings);
                    }

                    // Imports the Exchange audit log from the last saved write time up to the
                    // current UTC time; the returned last write time becomes the start of the next
                    // import.
                    ExchangeAuditLogStorageImportManager.ImportExchangeAuditLog(
                        this.scopeId,
                        this.shortTermArchivePath,
                        settingsManager.Settings.ExchangeAuditLogTimeWritten,
                        DateTime.UtcNow,
                        ou,
                        out var exchangeAuditLogLastWriteTime);

                    settingsManager.Settings.ExchangeAuditLogTimeWritten = exchangeAuditLogLastWriteTime;
                }
                Trace.TraceInformation(Resources.Datacollectionexchange);

                int diffQueryMatchedNotYetChangesCount = 0;
                Stopwatch swDiffQueryLoadChangesFromChangeEvents = new Stopwatch();
                swDiffQueryLoadChangesFromChangeEvents.Start();

                // Starts reading from the saved MAPI cursor; the loader's advanced cursor is
                // copied back only after the loop below is fully drained.
                var eventsLoader = new AdEventsLoader(
                    this.scopeId,
                    this.shortTermArchivePath,
                    settingsManager.Settings.MapiLastEventTimeWritten);

                foreach (var diffRecord in mapiBasedProvider.ImportEventsAndGetEventBased(eventsLoader))
                {
                    // Strips no-op attribute details in place before the record is handed out.
                    RemoveDuplicatedChangesDetails(diffRecord);
                    yield return diffRecord;
                    ++diffQueryMatchedNotYetChangesCount;
                }

                settingsManager.Settings.MapiLastEventTimeWritten = eventsLoader.MapiLastEventTimeWritten;
                swDiffQueryLoadChangesFromChangeEvents.Stop();
                Trace.TraceInformation(Resources.DatacollectiondiffNotYetCount + diffQueryMatchedNotYetChangesCount);
                Trace.TraceInformation(Resources.DatacollectiondiffNotYetTime + swDiffQueryLoadChangesFromChangeEvents.Elapsed);
                Trace.TraceInformation(Resources.BEGINCOLLECTIONGRAPHAPILOGONS);

                var graphApiLogonRepoPathManager = new GraphApiLogonsRepositoryPathManager(this.scopeId, this.shortTermArchivePath);
                var logonRepoManager = new LogonRepositoryManager(
                    graphApiLogonRepoPathManager.GetManagedObjectPath());
                // Its RetentionSeconds sets the cleanup cutoff: with 86400, logons older than one
                // day before local DateTime.Now are removed before new logons are loaded.
                var graphApiLogonsSettings = new GraphApiLogonsSettingsManager(
                    graphApiLogonRepoPathManager.GetManagedObjectPath());

                // Cleanup
                logonRepoManager.DoRetention(
                    DateTime.Now.AddSeconds(-1 * graphApiLogonsSettings.LoadCollectionSettings().RetentionSeconds));

                var graphApiLogonProvider = new GraphApiLogonProvider(
                    graphApiLogonRepoPathManager.GetManagedObjectPath(),
                    logonRepoManager,
                    settingsManager.Settings.GraphApiLogonTimeWritten);

                foreach (var change in graphApiLogonProvider.LoadLogonEvents())
                {
                    yield return change;
                }

                // Records how far logon files were read so the next run resumes after them.
                settingsManager.Settings.GraphApiLogonTimeWritten = graphApiLogonProvider.GetLastLogonFileTimeWritten;
                Trace.TraceInformation(Resources.Datacollectiongraphapi);

                // The writer collects system changes to retry on a later run; the reader may be
                // null, which FilterAuditDataChanges handles by skipping restored changes.
                var pocketWriter = this.pocketFactory.CreateWriter();
                var pocketReader = this.pocketFactory.CreateReader();

                Trace.TraceInformation(Resources.BEGINCOLLECTIONCYCLE);
                Stopwatch loading = new Stopwatch();
                loading.Start();

                int diffQueryMatchedEventsCount = 0;
                int diffQueryMatchedChangePocketSystemCount = 0;
                int diffQueryMatchedChangePocketRegularCount = 0;
                int diffQueryMatchedChangePocketSystemCountAndNotTimedOut = 0;

                // Lazily yields pocket-restored changes first, then dump changes, and advances
                // DiffQueryDumpTime once the dumps are drained.
                var filteredChanges = this.FilterAuditDataChanges(settingsManager.Settings, pocketReader);
                foreach (var change in filteredChanges)
                {
                    // System-set attributes are removed before the validity check, so a change
                    // carrying only such attributes can become invalid and be skipped.
                    this.FilterAttributesSetBySystem(change);

                    if (!AzureAdChangeServices.IsValid(change))
                    {
                        continue;
                    }

                    foreach (var diffRecord in mapiBasedProvider.MatchToEvents(change))
                    {
                        // For example, with PocketLifeTime of one hour and a ModificationTime 90
                        // minutes ago, the record is timed out and gains the TimedOut flag.
                        bool isTimedOut = (DateTime.UtcNow - diffRecord.Subject.ModificationTime) >= this.rtSettings.Settings.PocketLifeTime;
                        if (isTimedOut)
                        {
                            diffRecord.DelayType |= DelayType.TimedOut;
                        }

                        // Records whose subject is a system object go through Exchange event
                        // matching; other records are yielded as they are.
                        if (diffRecord.Subject.IsSystem())
                        {
                            var diffDetectionRecords = new List<AzureAdChange>();
                            try
                            {
                                diffDetectionRecords.AddRange(
                                    exchangeEventProcessor.MatchToEvents(diffRecord));
                            }
                            catch (Exception exc)
                            {
                                Trace.TraceWarning(
                                    string.Format(
                                        Resources.DiffqueryEventProcessingFailedRecord0,
                                        diffRecord.ObjectGuid,
                                        exc));
                                // When Exchange matching throws, the unmatched record is still
                                // emitted so the change is not lost.
                                diffDetectionRecords.Add(diffRecord);
                            }

                            foreach (var diffDetectionRecord in diffDetectionRecords)
                            {
                                yield return diffDetectionRecord;

                                if (diffDetectionRecord.Subject.IsSystem())
                                {
                                    ++diffQueryMatchedChangePocketSystemCount;
                                }
                                else
                                {
                                    ++diffQueryMatchedChangePocketRegularCount;
                                }

                                // A system change that is not yet timed out is both yielded now
                                // and kept in the pocket for the next run; once PocketLifeTime has
                                // passed it is no longer appended, which ends its retries.
                                if (diffDetectionRecord.Subject.IsSystem() && !isTimedOut)
                                {
                                    ++diffQueryMatchedChangePocketSystemCountAndNotTimedOut;

                                    // The delay flags are set on the result of
                                    // AzureAdChangeServices.Copy rather than on the record already
                                    // yielded.
                                    var diffDetectionChangeWithAddedDelayType = AzureAdChangeServices.Copy(diffDetectionRecord);
                                    diffDetectionChangeWithAddedDelayType.DelayType |= DelayType.NotYetInAuditLog;

                                    // Summary is added only when summary data collection is
                                    // enabled in the real-time settings.
                                    if (this.rtSettings.SummaryDataCollection)
                                    {
                                        diffDetectionChangeWithAddedDelayType.DelayType |= DelayType.Summary;
                                    }

                                    TraceHelper.TraceVerbose(
                                        string.Format(Resources.NotYetProcessedDueToMissedAuditLogEvent0, diffDetectionChangeWithAddedDelayType.ObjectGuid) +
                                        string.Format(Resources.NotYetProcessedDueToMissedAuditLogEvent110, diffDetectionChangeWithAddedDelayType.ObjectPath, diffDetectionChangeWithAddedDelayType.DelayType));

                                    pocketWriter.Append(diffDetectionChangeWithAddedDelayType);
                                }
                            }
                        }
                        else
                        {
                            // Counts only records whose subject is not a system object; system
                            // ones are counted by the pocket counters above.
                            ++diffQueryMatchedEventsCount;
                            yield return diffRecord;
                        }
                    }
                }

                loading.Stop();
                Trace.TraceInformation(
                    string.Format(Resources.CollectionCycleTime0, loading.Elapsed) +
                    string.Format(Resources.DiffqueryEvents1Diffquery, diffQueryMatchedEventsCount, diffQueryMatchedChangePocketRegularCount) +
                    string.Format(Resources.DiffqueryPoketChanges2And3, diffQueryMatchedChangePocketSystemCount, diffQueryMatchedChangePocketSystemCountAndNotTimedOut));

                Trace.TraceInformation(Resources.COLLECTIONCYCLEUNMATCHEDEVENTS);
                Stopwatch swCreateFromNotMatchedEvents = new Stopwatch();
                swCreateFromNotMatchedEvents.Start();

                int createdFromNotMatchedEventsCount = 0;
                // Runs only after every change has been offered to MatchToEvents above, so the
                // events it sees are those left unmatched by that pass.
                foreach (var diffRecord in mapiBasedProvider.CreateChangesFromNotMatchedEvents())
                {
                    RemoveDuplicatedChangesDetails(diffRecord);
                    ++createdFromNotMatchedEventsCount;
                    yield return diffRecord;
                }

                swCreateFromNotMatchedEvents.Stop();
                Trace.TraceInformation(Resources.CreatedChanges1Matched2NotMatchedEvents,
                    createdFromNotMatchedEventsCount, swCreateFromNotMatchedEvents.Elapsed);

                // Commit and Release run only if enumeration reaches this point; an exception or
                // an abandoned enumeration skips them, though the finally block still disposes the
                // providers.
                pocketWriter.Commit();
                pocketReader?.Release();
            }
            finally
            {
                mapiBasedProvider?.Dispose();
                exchangeEventProcessor?.Dispose();
                ((IDisposable)filter)?.Dispose();
            }

            sw.Stop();
            Trace.TraceInformation(Resources.DATACOLLECTIONTIME0 + sw.Elapsed.ToString());
            Trace.TraceInformation(Resources.DataCollectionSettings01, settingsManager.Settings);

            // Persists all advanced cursors; because this follows the finally block, it runs only
            // when the caller enumerates the whole sequence without an exception.
            settingsManager.Save();
        }

        /// <summary>
        /// Removes attributes set by the system from the change.
        /// </summary>
        /// <param name="change">AzureAD change.</param>
        private void FilterAttributesSetBySystem(AzureAdChange change)
        {
            ExchangeSystemChangesFilter.FilterAttributesSetBySystem(change);
        }

        /// <summary>
        /// Removes duplicated attribute changes.
        /// </summary>
        /// <param name="change">AzureAD change.</param>
        private void RemoveDuplicatedChangesDetails(AzureAdChange change)
        {
            // Walks backwards so RemoveAt does not shift details that are still to be visited;
            // with three details, removing index 2 leaves indexes 0 and 1 untouched.
            for (int i = change.ChangeDetails.Count - 1; i >= 0; i--)
            {
                // A String or Resolved modification whose previous and current values have equal
                // content carries no change, so it is dropped.
                if (change.Action == ActionType.ModifyValue &&
                    (change.ChangeDetails[i].PropertyType == DetailValueType.String ||
                     change.ChangeDetails[i].PropertyType == DetailValueType.Resolved) &&
                    change.ChangeDetails[i].PreviousValues.ContentEquals(change.ChangeDetails[i].CurrentValues))
                {
                    change.ChangeDetails.RemoveAt(i);
                    continue;
                }

                // A String or Resolved creation with no previous values and only null or empty
                // current values is dropped; because All is true on an empty sequence, a detail
                // with no current values at all is dropped as well.
                if (change.Action == ActionType.CreateValue &&
                    (change.ChangeDetails[i].PropertyType == DetailValueType.String ||
                     change.ChangeDetails[i].PropertyType == DetailValueType.Resolved) &&
                    !change.ChangeDetails[i].PreviousValues.Any() &&
                    change.ChangeDetails[i].CurrentValues.All(e => string.IsNullOrEmpty(e.Value)))
                {
                    change.ChangeDetails.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Filters the audit data changes.
        /// </summary>
        /// <param name="settings">The data collection settings.</param>
        /// <param name="pocketReader">The pocket reader.</param>
        /// <returns>Collection of Azure AD audit events.</returns>
        private IEnumerable<AzureAdChange> FilterAuditDataChanges(
            DataCollectionSettings settings,
            IPocketReader<AzureAdChange> pocketReader)
        {
            int restoredChangesCount = 0;
            if (pocketReader != null)
            {
                Trace.TraceInformation(Resources.BEGINCOLLECTIONPOCKET);

                // Changes kept in the pocket by earlier runs come first, so they are matched again
                // before any new dump data.
                foreach (var change in pocketReader.Load())
                {
                    ++restoredChangesCount;
                    yield return change;
                }

                Trace.TraceInformation(string.Format(Resources.TOTALCHANGESRESTORED0, restoredChangesCount));
            }
            else
            {
                Trace.TraceInformation(Resources.Pocketreaderisnull);
            }

            Trace.TraceInformation(Resources.BEGINCOLLECTIONDMP);

            int loadedEventsCount = 0;
            // Reads every dump from the saved dump time onward, with no upper bound.
            var dumpReader = DiffQueryDumpsFactory.CreateDumpsReader(
                this.scopeId,
                this.shortTermArchivePath,
                settings.DiffQueryDumpTime,
                DateTime.MaxValue);

            foreach (var change in dumpReader.ReadItems())
            {
                ++loadedEventsCount;
                yield return change;
            }

            // The cursor moves only when a dump was read; otherwise the saved dump time stays as
            // it was.
            if (!(dumpReader.CurrentDump is null))
            {
                settings.DiffQueryDumpTime = dumpReader.CurrentDump.FileTime;
            }

            Trace.TraceInformation(string.Format(Resources.LOADEDDMPCHANGES0, loadedEventsCount));
            Trace.TraceInformation(string.Format(Resources.FILTEREDCHANGESCOUNT, restoredChangesCount));
        }
    }
}
