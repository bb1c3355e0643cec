using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Auditing;
using Ellavan.Auditing.Logging;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCore.Node;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.O365.AzureAd;
using Ellavan.O365.AzureAd.ManagementApi;
using Ellavan.O365.AzureAd.SingleObjectReport;
using Ellavan.O365.AzureAd.Snapshot;
using Ellavan.O365.AzureAd.TeamsMatching;
using Ellavan.O365.AzureAdAuditDataModel;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.Services;
using Ellavan.Common.Messaging;

namespace Ellavan.O365.AzureActivityDataProvider.Teams
{
    /// <summary>
    /// Provides real-time Teams audit data.
    /// </summary>
    public class TeamsRealTimeProvider : IAuditDataProvider<AzureAdChange>
    {
        private readonly ScopeCommonSettings scopeSettings;
        private readonly string shortTermArchivePath;

        // This is UTC now time, used as default time for StartAnalisysTime
        private DateTime startAnalysisTime = DateTime.UtcNow;

        /// <summary>
        /// Initializes a new instance of the <see cref="TeamsRealTimeProvider"/> class.
        /// </summary>
        /// <param name="scopeSettings">MAAPI Azure AD settings.</param>
        /// <param name="shortTermArchivePath">Path to the short term archive.</param>
        public TeamsRealTimeProvider(ScopeCommonSettings scopeSettings, string shortTermArchivePath)
        {
            this.scopeSettings = scopeSettings;
            this.shortTermArchivePath = shortTermArchivePath;
        }

        /// <summary>
        /// Gets or sets the time at which analysis must be started and all the changes before must be filtered out.
        /// </summary>
        public DateTime StartAnalisysTime
        {
            get => this.startAnalysisTime;
            set => this.startAnalysisTime = value;
        }

        /// <summary>
        /// Harvests the data.
        /// </summary>
        /// <returns>The harvested data.</returns>
        public IEnumerable<AzureAdChange> CollectAuditData()
        {
            // Load settings and cookie
            RepositoryTeamsPathManager repositoryTeamsPathManager = new RepositoryTeamsPathManager(this.shortTermArchivePath, this.scopeSettings.Id);

            // All of these are not extemely expensive calls, because all of them just load streams from the file system.
            var changesToMatchWithGraph = PocketFactory.CreateFileReader(repositoryTeamsPathManager.GetPocketPath());
            var changesToMatchWithGraphWriter = PocketFactory.CreateFileWriter(repositoryTeamsPathManager.GetPocketPath());
            var rawGraphChangesPocketReader = PocketFactory.CreateFileReader(repositoryTeamsPathManager.GetRawPocketPath());
            var rawGraphChangesPocketWriter = PocketFactory.CreateFileWriter(repositoryTeamsPathManager.GetRawPocketPath());
            var eventCookieManager = new TeamsDataAnalyzerEventCookieManager(repositoryTeamsPathManager.GetSettingsPath());
            var eventCookie = eventCookieManager.Load();

            // This shows the cookie as loaded. The trace after the consume calls shows it after
            // the timestamps have moved.
            System.Diagnostics.Trace.TraceInformation($"TeamsRealTimeProvider: Event Cookie: AuditGeneralLastEventTimeWritten={eventCookie.AuditGeneralLastEventTimeWritten}, MsGraphLastEventTimeWritten={eventCookie.MsGraphLastEventTimeWritten}");

            // Load settings 
            TeamsMatchingSettingsManager matchingSettingsManager = new TeamsMatchingSettingsManager(repositoryTeamsPathManager.GetSettingsPath());
            TeamsMatchingSettings matchingSettings = matchingSettingsManager.Load();

            // Load pocket 
            IEnumerable<AzureAdChange> changesForMatchingInPocket = changesToMatchWithGraph?.Load();
            IEnumerable<AzureAdChange> rawGraphChangesInPocket = rawGraphChangesPocketReader?.Load();
            bool resultsReady = false;

            // Because this method is an iterator, none of its body, including the file loads
            // above, runs until the caller starts enumerating. The finally block runs when
            // enumeration completes, throws, or the enumerator is disposed early. So a caller that
            // stops partway still commits both pocket writers, but the cookie is saved only once
            // every change has been handed out (the caller commits what it got only then).
            try
            {
                // Provide both audit general and ms graph events.
                var maapiTeamsChanges = this.ConsumeAzureAdEvents(ref eventCookie).Where(change => this.IsChangeAccepted(change));
                var msGraphChanges = this.ConsumeTeamsEvents(ref eventCookie).Where(change => this.IsChangeAccepted(change));

                TraceHelper.TraceDebug($"TeamsRealTimeProvider: Event Cookie: AuditGeneralLastEventTimeWritten={eventCookie.AuditGeneralLastEventTimeWritten}, MsGraphLastEventTimeWritten={eventCookie.MsGraphLastEventTimeWritten}");

                if (IsDebugTraceEnabled())
                {
                    // Debug trace changes AAM
                    TraceHelper.TraceDebug($"Changes AAM from Event Hub:");
                    foreach (AzureAdChange azureAdChange in msGraphChanges)
                    {
                        TraceHelper.TraceDebug(AzureAdChangeOperationHelper.Dump(azureAdChange) ?? string.Empty);
                    }

                    // Debug trace changes Audit General
                    TraceHelper.TraceDebug($"Changes Audit General from Event Hub:");
                    foreach (AzureAdChange azureAdChange in maapiTeamsChanges)
                    {
                        TraceHelper.TraceDebug(AzureAdChangeOperationHelper.Dump(azureAdChange) ?? string.Empty);
                    }
                }

                if (rawGraphChangesInPocket != null)
                {
                    var dataChanges = rawGraphChangesInPocket.Where(x => x.Origination == Origination.AuditGeneral).ToList();
                    var graphChanges = rawGraphChangesInPocket.Where(x => x.Origination == Origination.MsGraph).ToList();
                    if (IsDebugTraceEnabled())
                    {
                        // Debug trace pocket changes AAM
                        TraceHelper.TraceDebug($"Changes AAM from pocket:");
                        foreach (AzureAdChange azureAdChange in dataChanges)
                        {
                            TraceHelper.TraceDebug(AzureAdChangeOperationHelper.Dump(azureAdChange) ?? string.Empty);
                        }

                        // Debug trace pocket changes Audit General
                        TraceHelper.TraceDebug($"Changes Audit General from pocket:");
                        foreach (AzureAdChange azureAdChange in graphChanges)
                        {
                            TraceHelper.TraceDebug(AzureAdChangeOperationHelper.Dump(azureAdChange) ?? string.Empty);
                        }
                    }

                    // Union is lazy and drops items that Equals treats as equal. Nothing is merged
                    // until the Where/ToList below enumerates it.
                    msGraphChanges = msGraphChanges.Union(dataChanges);
                    maapiTeamsChanges = maapiTeamsChanges.Union(graphChanges);
                }

                SingleInstance wakeUpSingleInstance = new SingleInstance(SynchronizedWorkflowExecutor.CreateInstanceId(this.scopeSettings.Id, Ellavan.O365.AzureAd.Resources.Resources.TeamsAzureAdChannelMonitoring));

                using (wakeUpSingleInstance)
                {
                    // This waits up to one hour for the per-scope lock, so only one run per scope
                    // uses the real-time storage at a time. On failure the exception ends
                    // enumeration, and the finally block still runs.
                    bool firstLock = wakeUpSingleInstance.TryMakeSingleInstance(TimeSpan.FromHours(1));
                    if (!firstLock)
                    {
                        throw new TimeoutException(nameof(Ellavan.O365.AzureAd.Resources.Resources.TeamsAzureAdChannelMonitoring));
                    }

                    // Load snapshot (the most recent).
                    TeamsSnapshotReadOnlyStorage snapshotStorage = null;
                    // Only the last snapshot from the list is used. When there is none, real-time
                    // storage is created with a null snapshot storage and retention is skipped.
                    SnapshotInformation snapshotInformation = new TeamsSnapshotInformationManager(new SnapshotInformationManager(new SnapshotRepositoryManager(new SnapshotRepositoryPathManager(this.scopeSettings.Id, this.shortTermArchivePath).GetManagedObjectPath()))).Snapshots.LastOrDefault();
                    if (snapshotInformation != null)
                    {
                        snapshotStorage = new TeamsSnapshotReadOnlyStorage(this.scopeSettings.Id, this.shortTermArchivePath, snapshotInformation);
                    }
                    else
                    {
                        System.Diagnostics.Trace.TraceWarning("TeamsRealTimeProvider Collect Real Time Data: snapshotInformation is not found. This is ok if reporting scenario is not used.");
                    }

                    using (var realTimeStorage = new TeamsRealTimeStorage(repositoryTeamsPathManager.GetRealTimeStoragePath(), snapshotStorage))
                    {
                        if (snapshotStorage != null)
                        {
                            // Retention is tied to the snapshot time and runs only when a snapshot
                            // exists.
                            realTimeStorage.DoRetention(snapshotInformation.TimeOfSnapshot);
                        }

                        // This filter uses the raw pocket lifetime. Matching later uses a separate
                        // filter built from PocketLifeTimeSeconds.
                        IFilter<AzureAdChange> filter = new DateTimeAzureAdChangeFilter(this.StartAnalisysTime, TimeSpan.FromSeconds(matchingSettings.RawPocketLifeTimeSeconds));

                        var changesToPocket = new List<AzureAdChange>();
                        var raw_changesToPocket = new List<AzureAdChange>();

                        // Calling wait to thread on TryFillObjectGuid is ok since this thread is initialized in a thread from thread pool.
                        // Actually it is required to be in a thread form the thread pool since execution may take long.
                        // All outbound calls must buffered until matching occurs. 
                        List<AzureAdChange> msGraphChangesToMatch = msGraphChanges.Where(s => this.TryFillObjectGuid(s, realTimeStorage, filter, changesToPocket)).ToList();
                        List<AzureAdChange> maapiTeamsChangesToMatch = maapiTeamsChanges.Where(s => this.TryFillTeamGuid(s, realTimeStorage, filter, raw_changesToPocket)).ToList();
                        // This must run after both ToList calls above. It takes the changes that
                        // could not be resolved through real-time storage, links them by
                        // ObjectPath, and returns only the paired ones for matching. Everything
                        // else goes to the raw pocket.
                        this.ExchangeIdsOrSaveToRawPocket(changesToPocket, raw_changesToPocket, rawGraphChangesPocketWriter, out var changesToPocketMaapi, out var changesToPocketGraph);
                        msGraphChangesToMatch.AddRange(changesToPocketMaapi);
                        maapiTeamsChangesToMatch.AddRange(changesToPocketGraph);

                        // The matching manager gets both feed timestamps from the cookie as
                        // advanced by this run's consume calls.
                        AzureAdChangeMatchingManager matchingManager = new AzureAdChangeMatchingManager(realTimeStorage, matchingSettings, this.StartAnalisysTime, eventCookie.AuditGeneralLastEventTimeWritten, eventCookie.MsGraphLastEventTimeWritten);

                        var matchingResult = this.Match(matchingManager, matchingSettings, msGraphChangesToMatch, maapiTeamsChangesToMatch, changesForMatchingInPocket, changesToMatchWithGraphWriter);
                        // PatchTeamRenamed runs before SetRequiredProperties. ObjectPath and Name
                        // are already final when the missing properties are added.
                        foreach (var change in matchingResult)
                        {
                            // Miscellaneous operations to make users happy.
                            this.PatchTeamRenamed(change);
                            this.SetRequiredProperties(change, realTimeStorage);

                            yield return change;
                        }
                    }
                }

                // Every change has been handed out and the caller asked for the next one.
                resultsReady = true;
            }
            finally
            {
                // The cookie is saved here, after both consume calls have moved its timestamps
                // forward. It is not saved when an exception, such as the lock timeout, ended the
                // run, or when the caller stopped before the last change.
                if (resultsReady)
                {
                    eventCookieManager.Save(eventCookie);
                }

                // Both writers are committed before their readers are released. This keeps what
                // this run appended to the pockets for the next run.
                changesToMatchWithGraphWriter.Commit();
                changesToMatchWithGraph?.Release();
                rawGraphChangesPocketWriter.Commit();
                rawGraphChangesPocketReader?.Release();
            }
        }

        /// <summary>
        /// Exchange the ObjectId for the records which have TeamsId in pocket.
        /// </summary>
        /// <param name="maapiChange">The MAAPI change.</param>
        /// <param name="realTimeStorage">Real Time Storage.</param>
        /// <param name="filter">The filter interface.</param>
        /// <param name="changesToPocket">The changes to pocket.</param>
        /// <returns>Transformed change.</returns>
        protected bool TryFillObjectGuid(AzureAdChange maapiChange, ITeamsObjectPropertiesStorage realTimeStorage, IFilter<AzureAdChange> filter, List<AzureAdChange> changesToPocket)
        {
            // Trying to set properties, and, for real time scenario, neighborhood information. 
            IObjectPropertiesContext propertyContext = null;
            // TeamGuid can hold either a GUID or another identifier. A GUID is looked up by value
            // and then replaced with the stored TeamId when one exists. Any other string is looked
            // up as it is.
            if (System.Guid.TryParse(maapiChange.TeamGuid, out Guid storedGuidValue))
            {
                // Update Team Guid from the team id this way.
                propertyContext = realTimeStorage.GetObjectProperties(storedGuidValue);
                if (propertyContext != null)
                {
                    if (propertyContext.TryGetPropertyValue(AzureAdGraphConstants.TeamId, out string updatedId))
                    {
                        maapiChange.TeamGuid = updatedId;
                    }
                }
            }
            else
            {
                propertyContext = realTimeStorage.GetObjectProperties(maapiChange.TeamGuid);
            }

            // When no properties are found, ObjectGuid is left unchanged.
            if (propertyContext != null)
            {
                maapiChange.ObjectGuid = propertyContext.ObjectId;
            }
            else
            {
                // A change the filter rejects goes to the pocket list, and false removes it from
                // this run's matching. A change the filter accepts returns true and stays in the
                // matching list without an ObjectGuid.
                if (!filter.Filter(maapiChange))
                {
                    changesToPocket.Add(maapiChange);
                    return false;
                }
                else
                {
                    // If the object id hasn't been found in real time storage it might have been deleted for long ago. Or 'filter' has decided that it is qualified as 'deleted long ago'
                    // Anyway, it is not that one we are going to catch. Drop silently. 
                    TraceHelper.TraceDebug("Dropped successfully filtered change:" + AzureAdChangeOperationHelper.Dump(maapiChange));
                }
            }

            return true;
        }

        /// <summary>
        /// Exchange the TeamsId for the records which have an ObjectId in real time storage.
        /// </summary>
        /// <param name="graphChange">The Graph change.</param>
        /// <param name="realTimeStorage">The Real Time Storage.</param>
        /// <param name="filter">The filter interface.</param>
        /// <param name="changesToPocket">The List to Pocket.</param>
        /// <returns>Transformed change.</returns>
        protected bool TryFillTeamGuid(AzureAdChange graphChange, ITeamsObjectPropertiesStorage realTimeStorage, IFilter<AzureAdChange> filter, List<AzureAdChange> changesToPocket)
        {
            // This function copies teamId into audit record accessing realTimeStorage
            if (graphChange.ObjectType == AzureAdObjectTypes.ClassicTeam || graphChange.ObjectType == AzureAdObjectTypes.Team)
            {
                return true;
            }

            // Team and classic team objects skip the lookup above and pass through unchanged.
            var propertyContext = realTimeStorage.GetObjectProperties(graphChange.ObjectGuid);

            // TeamGuid is set only when the stored properties carry a TeamId.
            if (propertyContext != null && propertyContext.TryGetPropertyValue(AzureAdGraphConstants.TeamId, out var teamId))
            {
                // teams object is found:
                // set teams guid.
                graphChange.TeamGuid = teamId;

                // Some delays always happen in case of Guest Users
                if (propertyContext.TryGetPropertyValue(AzureAdGraphConstants.ConditionalAccessInterfaceUserSourceAnchor, out _))
                {
                    graphChange.DelayType = DelayType.GuestCreated;
                }
            }
            else if (filter.Filter(graphChange))
            {
                TraceHelper.TraceDebug($"TeamsRealTimeProvider: Moving MsGraph change to pocket - Unknown Reason " + AzureAdChangeOperationHelper.Dump(graphChange));
            }
            else
            {
                changesToPocket.Add(graphChange);
                return false;
            }

            // caller to make matching.
            return true;
        }

        /// <summary>
        /// Exchange ObjectId back for the corresponding general audit records.
        /// </summary>
        /// <param name="rawMaapiChanges">The raw MAAPI changes.</param>
        /// <param name="rawGraphChanges">The raw Graph changes.</param>
        /// <param name="rawPocketWriter">The raw pocket writer.</param>
        /// <param name="readyMaapiChanges">The ready MAAPI changes.</param>
        /// <param name="readyGraphChanges">The ready Graph changes.</param>
        protected void ExchangeIdsOrSaveToRawPocket(List<AzureAdChange> rawMaapiChanges, List<AzureAdChange> rawGraphChanges, IPocketWriter<AzureAdChange> rawPocketWriter, out List<AzureAdChange> readyMaapiChanges, out List<AzureAdChange> readyGraphChanges)
        {
            // Final result: Filled Guids, originaly from msGraph or from snapshot.
            readyMaapiChanges = new List<AzureAdChange>();
            readyGraphChanges = new List<AzureAdChange>();

            // Collect Guid Id from Maapi Changes
            Dictionary<string, string> rawObjectPath2Id = new Dictionary<string, string>();
            Dictionary<string, Guid> rawObjectPath2Guid = new Dictionary<string, Guid>();

            // Collect object paths.
            IReadOnlyDictionary<ActionType, HashSet<string>> pendingChangesMaapiObjectPaths = new Dictionary<ActionType, HashSet<string>>()
            {
                { ActionType.Created, new HashSet<string>() },
                { ActionType.Removed, new HashSet<string>() },
            };

            // Save to pocket, Get raw Object Id and Raw ExchangeIds.
            // Save to pocket require the same object processing in both cases.
            IReadOnlyDictionary<ActionType, HashSet<string>> pendingChangesMsGraphObjectPaths = new Dictionary<ActionType, HashSet<string>>()
            {
                { ActionType.Created, new HashSet<string>() },
                { ActionType.Removed, new HashSet<string>() },
            };

            // This first pass must finish before the graph loop reads rawObjectPath2Id.
            foreach (AzureAdChange azureAdChange in rawMaapiChanges)
            {
                // Aggregating path-to-guid in 'pending changes to be matched'
                if (!rawObjectPath2Id.ContainsKey(azureAdChange.ObjectPath))
                {
                    if (!string.IsNullOrEmpty(azureAdChange.TeamGuid))
                    {
                        rawObjectPath2Id[azureAdChange.ObjectPath] = azureAdChange.TeamGuid;
                    }
                }

                // Collecting pending changes
                if (pendingChangesMaapiObjectPaths.ContainsKey(azureAdChange.Action))
                {
                    pendingChangesMaapiObjectPaths[azureAdChange.Action].Add(azureAdChange.ObjectPath);
                }
            }

            // Gathereing ObjectId from msGraphChanges
            foreach (AzureAdChange azureAdChange in rawGraphChanges)
            {
                // Collecting Ids from graph changes
                if (!rawObjectPath2Guid.ContainsKey(azureAdChange.ObjectPath))
                {
                    if (azureAdChange.ObjectGuid != Guid.Empty)
                    {
                        rawObjectPath2Guid[azureAdChange.ObjectPath] = azureAdChange.ObjectGuid;
                    }
                }

                // Collecting pending changes
                if (pendingChangesMsGraphObjectPaths.ContainsKey(azureAdChange.Action))
                {
                    pendingChangesMsGraphObjectPaths[azureAdChange.Action].Add(azureAdChange.ObjectPath);
                }

                if (rawObjectPath2Id.TryGetValue(azureAdChange.ObjectPath, out string maapiTeamId))
                {
                    azureAdChange.TeamGuid = maapiTeamId;

                    // ignore duplicates
                    if (!pendingChangesMaapiObjectPaths.TryGetValue(azureAdChange.Action, out var set) || set.Contains(azureAdChange.ObjectPath))
                    {
                        readyGraphChanges.Add(azureAdChange);
                    }
                    else
                    {
                        TraceHelper.TraceDebug($"TeamsRealTimeProvider: Moving MsGraph change to pocket - Peer maapi change has not come: " + AzureAdChangeOperationHelper.Dump(azureAdChange));
                        rawPocketWriter.Append(azureAdChange);
                    }
                }
                else
                {
                    // even though this problem might be temporary (because we are clearing pockets) -- 
                    // we don't know what happened -- if there was no record we would drop it in main collect function. There are two reasons -- old item arrived, or property retrieval problem. 
                    // We may only save it to raw pocket and resend when raw pocket to avoid problems with this.
                    TraceHelper.TraceDebug($"TeamsRealTimeProvider: Moving MsGraph change to pocket - Peer maapi change has not come: " + AzureAdChangeOperationHelper.Dump(azureAdChange));
                    // Unpaired changes are never dropped here. They are written to the raw pocket
                    // and read back in the next run.
                    rawPocketWriter.Append(azureAdChange);
                }
            }

            // Exchanging id of the maapi records
            foreach (AzureAdChange azureAdChange in rawMaapiChanges)
            {
                // The ObjectGuid comes from the first graph change on the same path that had a
                // non-empty ObjectGuid.
                if (rawObjectPath2Guid.TryGetValue(azureAdChange.ObjectPath, out Guid guid))
                {
                    // update object ID for the change
                    azureAdChange.ObjectGuid = guid;

                    // ignore duplicates
                    if (!pendingChangesMsGraphObjectPaths.TryGetValue(azureAdChange.Action, out var set) || set.Contains(azureAdChange.ObjectPath))
                    {
                        readyMaapiChanges.Add(azureAdChange);
                    }
                    else
                    {
                        TraceHelper.TraceDebug($"TeamsRealTimeProvider: Moving MAAPI change to pocket - Peer msGraph change has not come: " + AzureAdChangeOperationHelper.Dump(azureAdChange));
                        rawPocketWriter.Append(azureAdChange);
                    }
                }
                else
                {
                    // even though this problem might be temporary (because we are clearing pockets) -- 
                    // we don't know what happened -- if there was no record we would drop it in main collect function. There are two reasons -- old item arrived, or property retrieval problem. 
                    // We may only save it to raw pocket and resend when raw pocket to avoid problems with this.
                    TraceHelper.TraceDebug($"TeamsRealTimeProvider: Moving MAAPI change to pocket - Peer msGraph change has not come: " + AzureAdChangeOperationHelper.Dump(azureAdChange));
                    rawPocketWriter.Append(azureAdChange);
                }
            }
        }

        /// <summary>
        /// Matches the specified matching manager.
        /// </summary>
        /// <param name="matchingManager">The matching manager.</param>
        /// <param name="matchingSettings">The matching settings.</param>
        /// <param name="maapiTeamsChanges">The maapi teams changes.</param>
        /// <param name="changesGraph">The msGraph changes.</param>
        /// <param name="pocketChanges">The pocket changes.</param>
        /// <param name="pocketWriter">The pocket writer for unmatched changes.</param>
        /// <returns>Matching results with no "duplicate" groups.</returns>
        protected IEnumerable<AzureAdChange> Match(AzureAdChangeMatchingManager matchingManager, TeamsMatchingSettings matchingSettings, IEnumerable<AzureAdChange> maapiTeamsChanges, IEnumerable<AzureAdChange> changesGraph, IEnumerable<AzureAdChange> pocketChanges, IPocketWriter<AzureAdChange> pocketWriter)
        {
            // Changes are collapsed by DuplicateId. A null DuplicateId formats to "DUPGRP_", so
            // all such changes fall into one group.
            const string duplicategroupNameFormat = "DUPGRP_{0}";

            Dictionary<string, AzureAdChange> matchingResult = new Dictionary<string, AzureAdChange>();

            // MatchChanges is lazy. It runs here, and its pocket appends happen during this loop.
            foreach (AzureAdChange azureAdChange in this.MatchChanges(matchingManager, matchingSettings, maapiTeamsChanges, changesGraph, pocketChanges, pocketWriter))
            {
                string duplicateGroupKey = string.Format(duplicategroupNameFormat, azureAdChange.DuplicateId);
                // The first change for a key is kept. Later ones only add their details to it, and
                // their other fields are discarded.
                if (matchingResult.TryGetValue(duplicateGroupKey, out var duplicateGroup))
                {
                    TraceHelper.TraceVerbose($"TeamsRealTimeProvider: Match: Removing Duplicate Origination Group {AzureAdChangeOperationHelper.Dump(azureAdChange)} -> {AzureAdChangeOperationHelper.Dump(duplicateGroup)}");

                    // Aggregate both groups into one duplicate group.
                    duplicateGroup.ChangeDetails.AddRange(azureAdChange.ChangeDetails);
                    continue;
                }

                // no matches, add to matching result collection
                matchingResult[duplicateGroupKey] = azureAdChange;
            }

            // Dictionary value order is not guaranteed to follow insertion order.
            return matchingResult.Values;
        }

        /// <summary>
        /// Matches the specified matching manager.
        /// </summary>
        /// <param name="matchingManager">The matching manager.</param>
        /// <param name="matchingSettings">The matching settings.</param>
        /// <param name="maapiTeamsChanges">The maapi teams changes.</param>
        /// <param name="changesGraph">The msGraph changes.</param>
        /// <param name="pocketChanges">The pocket changes.</param>
        /// <param name="pocketWriter">The pocket writer for unmatched changes.</param>
        /// <returns>Matching results.</returns>
        private IEnumerable<AzureAdChange> MatchChanges(AzureAdChangeMatchingManager matchingManager, TeamsMatchingSettings matchingSettings, IEnumerable<AzureAdChange> maapiTeamsChanges, IEnumerable<AzureAdChange> changesGraph, IEnumerable<AzureAdChange> pocketChanges, IPocketWriter<AzureAdChange> pocketWriter)
        {
            // Prepare changes to match.
            this.PreFilterChanges(maapiTeamsChanges, matchingSettings, out ICollection<AzureAdChange> candidateChanges, out ICollection<AzureAdChange> otherChanges);

            PocketChangesRequest pocket = this.PreFilterPocketChanges(pocketChanges);

            // Executing matching.
            DateTimeAzureAdChangeFilter filter = new DateTimeAzureAdChangeFilter(this.StartAnalisysTime, TimeSpan.FromSeconds(matchingSettings.PocketLifeTimeSeconds));
            // Pocketed changes from earlier runs join this run's changes. Union drops items that
            // Equals treats as equal.
            foreach (AzureAdChangeMatchingResult matchingResult in matchingManager.Match(candidateChanges.Union(pocket.AuditGeneralChanges), changesGraph.Union(pocket.GraphChanges)))
            {
                switch (matchingResult.Status)
                {
                    case AzureAdChangeMatchingResultStatus.Reported:

                        // could result from direct invocation or from this workflow, all right
                        if (filter.Filter(matchingResult.Change))
                        {
                            if (matchingResult.Change.Origination == Origination.AuditGeneral)
                            {
                                TraceVerboseLazy(() => $"TeamsRealTimeProvider: Yielding, Reporting msGraph change:" + AzureAdChangeOperationHelper.Dump(matchingResult.Change));

                                yield return matchingResult.Change;
                            }
                            else
                            {
                                TraceVerboseLazy(() => $"TeamsRealTimeProvider: Did not Yield, Already reported by real-time feed, Origination: {matchingResult.Change.Origination} -->" + AzureAdChangeOperationHelper.Dump(matchingResult.Change));
                            }
                        }
                        else
                        {
                            TraceVerboseLazy(() => $"TeamsRealTimeProvider: Storing change to pocket, filtered out, Origination: {matchingResult.Change.Origination} -->" +
                                AzureAdChangeOperationHelper.Dump(matchingResult.Change));
                            pocketWriter.Append(matchingResult.Change);
                        }

                        break;

                    // This status is written to the pocket without checking the filter, so its
                    // lifetime is not limited here.
                    case AzureAdChangeMatchingResultStatus.SaveToPocketNoFilter:

                        // Don't skip it at all.
                        TraceVerboseLazy(() => $"TeamsRealTimeProvider: Storing change to pocket no filter, Origination: {matchingResult.Change.Origination} -->" + AzureAdChangeOperationHelper.Dump(matchingResult.Change));
                        pocketWriter.Append(matchingResult.Change);
                        break;

                    case AzureAdChangeMatchingResultStatus.Report:

                        // The only way here is report event. Accept.
                        TraceVerboseLazy(() => $"TeamsRealTimeProvider: Yielding, Reporting, Origination: {matchingResult.Change.Origination} -->" + AzureAdChangeOperationHelper.Dump(matchingResult.Change));
                        yield return matchingResult.Change;
                        break;

                    // Other statuses are neither yielded nor written to the pocket, so they do not
                    // carry over to the next run.
                    default:
                        TraceVerboseLazy(() => $"TeamsRealTimeProvider: Storing change, Origination: {matchingResult.Change.Origination} -->" + AzureAdChangeOperationHelper.Dump(matchingResult.Change));
                        break;
                }
            }

            // Changes which are not matching candidates are reported as is.
            foreach (var change in otherChanges)
            {
                yield return change;
            }
        }

        /// <summary>
        /// Pre filter changes where it is impossible to detect it.
        /// </summary>
        /// <param name="changes">Source changes</param>
        /// <param name="settings">Matching settings.</param>
        /// <param name="candidateChanges">Output changes to match.</param>
        /// <param name="otherChanges">Output changes which are not matching candidates.</param>
        private void PreFilterChanges(IEnumerable<AzureAdChange> changes, TeamsMatchingSettings settings, out ICollection<AzureAdChange> candidateChanges, out ICollection<AzureAdChange> otherChanges)
        {
            otherChanges = new List<AzureAdChange>();
            candidateChanges = new List<AzureAdChange>();

            // Null input gives two empty collections rather than an exception.
            if (changes == null)
            {
                return;
            }

            // Grouping and passing lists of correct size further.
            // Intentionaly copied code.
            foreach (AzureAdChange change in changes)
            {
                if (change.Action == ActionType.Created || change.Action == ActionType.Removed)
                {
                    TraceDebugLazy(() => $"TeamsRealTimeProvider: Found matching candidate: " + AzureAdChangeOperationHelper.Dump(change));
                    candidateChanges.Add(change);
                }
                else if (change.ChangeDetails.Any(p => p.PropertyName.Equals(AzureAdGraphConstants.TeamsTemplateId, StringComparison.OrdinalIgnoreCase) && p.CurrentValues.Any(v => Guid.TryParse(v.Value, out _))))
                {
                    TraceDebugLazy(() => $"TeamsRealTimeProvider: Found matching candidate: " + AzureAdChangeOperationHelper.Dump(change));
                    candidateChanges.Add(change);
                }
                else if (AzureAdChangeOperationHelper.CheckMemberChange(change))
                {
                    TraceDebugLazy(() => $"TeamsRealTimeProvider: Found member change matching candidate: " + AzureAdChangeOperationHelper.Dump(change));
                    candidateChanges.Add(change);
                }
                else if (ListExtensions.HasItems(change.ChangeDetails) && AzureAdChangeOperationHelper.MaapiTeamPropertyNames2Match.Contains(change.ChangeDetails.First().PropertyName))
                {
                    TraceDebugLazy(() => $"TeamsRealTimeProvider: Found MAAPI change matching candidate: " + AzureAdChangeOperationHelper.Dump(change));
                    candidateChanges.Add(change);
                }
                else
                {
                    TraceDebugLazy(() => $"TeamsRealTimeProvider: Was not recognized as possible candidate, just pocket: " + AzureAdChangeOperationHelper.Dump(change));
                    otherChanges.Add(change);
                }
            }
        }

        /// <summary>
        /// Pre filter changes where it is impossible to detect it based on request.
        /// </summary>
        /// <param name="changes">Changes to sort</param>
        /// <returns>Filtered out changes by their origination type.</returns>
        private PocketChangesRequest PreFilterPocketChanges(IEnumerable<AzureAdChange> changes)
        {
            PocketChangesRequest result = new PocketChangesRequest();

            // A null pocket gives an empty request.
            if (changes == null)
            {
                return result;
            }

            // Grouping and passing lists of correct size further.
            // Intentionaly copied code.
            foreach (AzureAdChange change in changes)
            {
                // Only Created, Deleted and Updated changes from audit general or MsGraph reach
                // matching. Any other action or origination is skipped here.
                switch (change.Action)
                {
                    case ActionType.Created:
                        if (change.Origination == Origination.AuditGeneral)
                        {
                            // Create should be registered from MsGraph - to set proper property values.
                            TraceVerboseLazy(() => $"TeamsRealTimeProvider: info: Found AAM (MAAPI) event: " + AzureAdChangeOperationHelper.Dump(change));
                            result.AuditGeneralChanges.Add(change);
                        }
                        else if (change.Origination == Origination.MsGraph)
                        {
                            TraceVerboseLazy(() => $"TeamsRealTimeProvider: info: Found MsGraph event: " + AzureAdChangeOperationHelper.Dump(change));
                            result.GraphChanges.Add(change);
                        }

                        break;
                    case ActionType.Removed:
                        if (change.Origination == Origination.AuditGeneral)
                        {
                            // Delete should be registered from MAAPI to avoid problems with grop delete where object id is refilled from write cache.
                            TraceVerboseLazy(() => $"TeamsRealTimeProvider: info: Found AAM (MAAPI) event: " + AzureAdChangeOperationHelper.Dump(change));
                            result.AuditGeneralChanges.Add(change);
                        }
                        else if (change.Origination == Origination.MsGraph)
                        {
                            TraceVerboseLazy(() => $"TeamsRealTimeProvider: info: Found MsGraph event: " + AzureAdChangeOperationHelper.Dump(change));
                            result.GraphChanges.Add(change);
                        }

                        break;
                    case ActionType.Modified:
                        if (change.Origination == Origination.AuditGeneral)
                        {
                            TraceVerboseLazy(() => $"TeamsRealTimeProvider: info: Found AAM (MAAPI) event: " + AzureAdChangeOperationHelper.Dump(change));
                            result.AuditGeneralChanges.Add(change);
                        }
                        else if (change.Origination == Origination.MsGraph)
                        {
                            TraceVerboseLazy(() => $"TeamsRealTimeProvider: info: Found MsGraph event: " + AzureAdChangeOperationHelper.Dump(change));
                            result.GraphChanges.Add(change);
                        }

                        break;
                }
            }

            return result;
        }

        private IEnumerable<AzureAdChange> ConsumeAzureAdEvents(ref TeamsDataAnalyzerEventCookie eventCookie)
        {
            // Consume from event hub all changes.
            List<AzureAdChange> result = new List<AzureAdChange>();
            // The whole feed is drained into a list before returning, so the caller works on a
            // finished collection.
            using (var msGraphChangeProvider = ProviderFactory.CreateMsGraphProvider(this.scopeSettings.Id, this.shortTermArchivePath, eventCookie))
            {
                while (msGraphChangeProvider.MoveNext())
                {
                    result.Add(msGraphChangeProvider.Current);
                }

                // The timestamp only moves forward. When the provider reports an older time, the
                // stored value is kept.
                eventCookie.MsGraphLastEventTimeWritten = msGraphChangeProvider.LastEventTimeWritten > eventCookie.MsGraphLastEventTimeWritten ? msGraphChangeProvider.LastEventTimeWritten : eventCookie.MsGraphLastEventTimeWritten;
            }

            return result;
        }

        private IEnumerable<AzureAdChange> ConsumeTeamsEvents(ref TeamsDataAnalyzerEventCookie eventCookie)
        {
            // Consume from event hub all changes.
            List<AzureAdChange> result = new List<AzureAdChange>();
            using (var maapiChangeProvider = ProviderFactory.CreateTeamsProvider(this.scopeSettings.Id, this.shortTermArchivePath, eventCookie))
            {
                while (maapiChangeProvider.MoveNext())
                {
                    result.Add(maapiChangeProvider.Current);
                }

                // As above, the timestamp never moves backwards.
                eventCookie.AuditGeneralLastEventTimeWritten = maapiChangeProvider.LastEventTimeWritten > eventCookie.AuditGeneralLastEventTimeWritten ? maapiChangeProvider.LastEventTimeWritten : eventCookie.AuditGeneralLastEventTimeWritten;
            }

            return result;
        }

        /// <summary>
        /// Due to potentially large latency of id-resolving procedure somtetimes could be the case that the graph change to 'change it's name' is the last one for most of the editing sessions. 
        /// This method checks if it is rename changes and fixes teams name and path information.  
        /// </summary>
        /// <param name="change">Change to patch up;</param>
        public void PatchTeamRenamed(AzureAdChange change)
        {
            // Name and ObjectPath are reset to the first previous value of the rename. An empty
            // previous value leaves them unchanged.
            if (AzureAdChangeOperationHelper.TryGetPropertyChange(change, "ServiceName", out var propertyChange))
            {
                // First() throws if the rename detail has no previous values.
                if (!string.IsNullOrEmpty(propertyChange.PreviousValues.First().Value))
                {
                    change.ObjectPath = change.Name = propertyChange.PreviousValues.First().Value;
                }
            }
        }

        /// <summary>
        /// Used to avoid logging events with empty destination user value. Quite usable for MS Teams
        /// </summary>
        /// <param name="change">Change to check.</param>
        /// <returns>True to accept the change.</returns>
        public bool IsChangeAccepted(AzureAdChange change)
        {
            if (AzureAdChangeOperationHelper.TryGetPropertyChange(change, AzureAdGraphConstants.DirectoryObject, out var value) || AzureAdChangeOperationHelper.TryGetPropertyChange(change, AzureAdGraphConstants.GroupObject, out value))
            {
                // The first two initiator checks reject without reading the value. The third
                // rejects only when the first previous value is empty and the initiator is the one
                // named by AzureAdGraphInitiators.Me.
                if (change.Subject.Initiator.Equals(TenantStandardGroups.DirSyncProcess, StringComparison.InvariantCultureIgnoreCase) ||
                    change.Subject.Initiator.Equals(TenantStandardGroups.EllavanProcess, StringComparison.InvariantCultureIgnoreCase) ||
                    (string.IsNullOrEmpty(value.PreviousValues.First().Value) && change.Subject.Initiator.Equals(AzureAdGraphInitiators.Me, StringComparison.InvariantCultureIgnoreCase)))
                {
                    TraceHelper.TraceDebug($"TeamsRealTimeProvider Filtered out change" + AzureAdChangeOperationHelper.Dump(change));
                    return false;
                }
            }

            // Changes without either directory or group object detail are always accepted.
            return true;
        }

        /// <summary>
        /// Sets required change properties, such as ObjectPath, ObjectGuid, counters of changes in membership.
        /// </summary>
        /// <param name="change">The change to update .</param>
        /// <param name="realTimeStorage">Storage for quickly gathering data from.</param>
        public void SetRequiredProperties(AzureAdChange change, RealTimeStorage realTimeStorage)
        {
            // update changes with subject ids if that is possible.
            if (change.ObjectGuid == Guid.Empty)
            {
                TraceHelper.TraceDebug($"TeamsRealTimeProvider: Parent Object Guid did not found. Change" + AzureAdChangeOperationHelper.Dump(change));
                return;
            }

            // Required Property 1
            // Always set subject id to AD user that changing resource directly or indirectly
            AzureAdChangeOperationHelper.AddDetail(change, AzureAdChangeOperationHelper.EllavanActor, change.ObjectGuid.ToString(EmbeddedResourceCache.LookupString(-1826551085)));

            // Various supplimental properties
            var propertyContext = realTimeStorage.GetObjectProperties(change.ObjectGuid);
            if (propertyContext != null)
            {
                // Required Property 2
                List<string> missingProperties = new List<string>()
                {
                    AzureAdGraphConstants.Id,
                    AzureAdGraphConstants.TeamId
                };

                if (change.Action == ActionType.Created)
                {
                    // Required Properties 3, 4 - Audit Daily Report
                    missingProperties.AddRange(new[]
                    {
                        AzureAdGraphConstants.ServiceName,
                        AzureAdGraphConstants.Name,
                        EmbeddedResourceCache.LookupString(-1826546281)
                    });
                }

                foreach (string missingPropertyName in missingProperties)
                {
                    AddMissingProperty(change, propertyContext, missingPropertyName);
                }

                TraceHelper.TraceDebug($"TeamsRealTimeProvider: Change has required properties" + AzureAdChangeOperationHelper.Dump(change));
            }
            else
            {
                TraceHelper.TraceDebug($"TeamsRealTimeProvider: Propertty context did not found. Change" + AzureAdChangeOperationHelper.Dump(change));
            }
        }

        private void AddMissingProperty(AzureAdChange change, IObjectPropertiesContext propertyContext, string propertyName)
        {
            // Existing details are never overwritten. The name check ignores case, and a property
            // missing from storage is silently skipped.
            if (!change.ChangeDetails.Any(p => p.PropertyName.EqualsOrdinalIgnoreCase(propertyName)))
            {
                if (propertyContext.TryGetPropertyValue(propertyName, out var propertyValue))
                {
                    AzureAdChangeOperationHelper.AddDetail(change, propertyName, propertyValue);
                }
            }
        }

        private static bool IsDebugTraceEnabled()
        {
            return TraceHelper.TraceLevel >= RichTraceLevel.Debug;
        }

        /// <summary>
        /// The factory is called only at debug level, so the Dump strings are not built otherwise.
        /// </summary>
        private static void TraceDebugLazy(System.Func<string> messageFactory)
        {
            if (IsDebugTraceEnabled())
            {
                TraceHelper.TraceDebug(messageFactory());
            }
        }

        private static bool IsVerboseTraceEnabled()
        {
            return TraceHelper.TraceLevel >= RichTraceLevel.Verbose;
        }

        /// <summary>
        /// The factory is called only at verbose level, for the same reason.
        /// </summary>
        private static void TraceVerboseLazy(System.Func<string> messageFactory)
        {
            if (IsVerboseTraceEnabled())
            {
                TraceHelper.TraceVerbose(messageFactory());
            }
        }
    }
}
