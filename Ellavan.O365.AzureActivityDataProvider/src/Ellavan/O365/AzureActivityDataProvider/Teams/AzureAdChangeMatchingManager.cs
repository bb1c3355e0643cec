using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Ellavan.Common.Services;
using Ellavan.O365.AzureAd.Snapshot;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureActivityDataProvider.Teams
{
    public partial class AzureAdChangeMatchingManager
    {
        readonly TeamsMatchingSettings _matchingSettings;
        ITeamsObjectPropertiesStorage _propertiesStorage;

        readonly DateTime _startAnalisysTime;
        readonly DateTime _mainChangesLastEventTimeWritten;
        readonly DateTime _graphChangesLastEventTimeWritten;
        readonly ChangeDetailComparer _comparer = new ChangeDetailComparer();

        public AzureAdChangeMatchingManager(
            ITeamsObjectPropertiesStorage propertiesStorage,
            TeamsMatchingSettings matchingSettings,
            DateTime startAnalisysTime,
            DateTime mainChangesLastEventTimeWritten,
            DateTime graphChangesLastEventTimeWritten
            )
        {
            _matchingSettings = matchingSettings;
            _propertiesStorage = propertiesStorage;
            _startAnalisysTime = startAnalisysTime;
            // MinValue means no watermark was stored yet, so the start of this analysis is used in
            // its place.
            if (mainChangesLastEventTimeWritten == DateTime.MinValue)
                mainChangesLastEventTimeWritten = _startAnalisysTime;
            if (graphChangesLastEventTimeWritten == DateTime.MinValue)
                graphChangesLastEventTimeWritten = _startAnalisysTime;
            // The watermark is moved back by one matching interval so events just before it can
            // still pair. For example, with an interval of 60 and a last event at 10:00:00, the
            // stored value is 09:59:00.
            _mainChangesLastEventTimeWritten = mainChangesLastEventTimeWritten.AddSeconds(-_matchingSettings.MatchingIntervalSeconds);
            _graphChangesLastEventTimeWritten = graphChangesLastEventTimeWritten.AddSeconds(-_matchingSettings.MatchingIntervalSeconds);
            TraceHelper.TraceVerbose(string.Format(
                "Matching started with StartAnalisysTime = {0} with MatchingIntervalSeconds = {1}, MatchingMainChangesLast = {2}, MatchingGraphChangesLast = {3}, WaitMatchTime = {4}",
                startAnalisysTime,
                _matchingSettings.MatchingIntervalSeconds,
                this._mainChangesLastEventTimeWritten,
                this._graphChangesLastEventTimeWritten,
                _matchingSettings.WaitMatchTimeSeconds
                ));
        }

        public IEnumerable<AzureAdChangeMatchingResult> Match(IEnumerable<AzureAdChange> mainChanges, IEnumerable<AzureAdChange> subChanges)
        {
            // Changes with several member details become one change per detail, or one per matched
            // add/remove pair, before indexing. The matchers below call SingleOrDefault or First
            // on details, so they depend on this split.
            List<AzureAdChange> mainChangesList = SplitMaapiChangesByDetails(mainChanges).ToList();
            // This must run on the split list. The duplicate check reads only the first detail
            // that has current values.
            ExcludeAzureAdChangesGroupsMemberManageDoubledSides(mainChangesList);

            IDictionary<Guid, IList<AzureAdChange>> guidDictionary;
            IDictionary<string, IList<AzureAdChange>> pathDictionary;
            FillAzureAdDictionaries(
                mainChangesList,
                out guidDictionary,
                out pathDictionary,
                out _
                );

            List<AzureAdChange> graphChanges = new List<AzureAdChange>();
            // This holds the ChangeIds of main-list changes whose member GUID was replaced by a
            // user or group name. At the end those changes are reported instead of held.
            HashSet<Guid> _matchedSecondaryChanges = new HashSet<Guid>();

            foreach (AzureAdChange subChange in subChanges)
            {
                // User changes are only used to resolve names. They never join the graph matching
                // below.
                if (subChange.ObjectType == CoreConstants.AzureAd.OBJECT_TYPE_USER)
                {
                    foreach (AzureAdChangeMatchingResult matchingResult in MatchGroupMembershipUserChanges(subChange, mainChangesList))
                    {
                        // Only the held user change is passed out here. Reported main-list changes
                        // are only recorded by id, because they are still in the dictionaries and
                        // are yielded at the end.
                        if (matchingResult.Status == AzureAdChangeMatchingResultStatus.SaveToPocket)
                        {
                            yield return matchingResult;
                        }
                        else
                        {
                            _matchedSecondaryChanges.Add(matchingResult.Change.ChangeId);
                        }
                    }
                    continue;
                }

                if (subChange.ObjectType == CoreConstants.AzureAd.OBJECT_TYPE_GROUP ||
                    subChange.ObjectType == EmbeddedResourceCache.LookupString(-1826548522)
                    )
                {
                    if (subChange.ObjectType == CoreConstants.AzureAd.OBJECT_TYPE_GROUP)
                    {
                        // As for users, named main-list changes are only recorded by id. Whether
                        // the group change is held is left to the add-member matching below.
                        foreach (AzureAdChangeMatchingResult matchingResult in ResolveGroupMemberNames(subChange, mainChangesList))
                        {
                            if (matchingResult.Status == AzureAdChangeMatchingResultStatus.Report)
                            {
                                _matchedSecondaryChanges.Add(matchingResult.Change.ChangeId);
                            }
                        }
                    }
                    foreach (AzureAdChangeMatchingResult matchingResult in MatchGroupMembershipGroupChanges(subChange, mainChangesList))
                    {
                        yield return matchingResult;
                    }
                    continue;
                }

                graphChanges.Add(subChange);
            }

            // Each list is sorted by ModificationTime. This way the first candidate within the
            // interval, which the matchers take, is the earliest one.
            foreach (IList<AzureAdChange> azureAdChanges in guidDictionary.Values)
            {
                SortAzureAdChanges((List<AzureAdChange>)azureAdChanges);
            }
            foreach (IList<AzureAdChange> azureAdChanges in pathDictionary.Values)
            {
                SortAzureAdChanges((List<AzureAdChange>)azureAdChanges);
            }
            SortAzureAdChanges(graphChanges);
            // This runs before the split, on sorted changes, so pairs are found in time order. It
            // removes items from graphChanges in place.
            ExcludeAzureAdChangesGroupsMemberManageFalsePositives(graphChanges);
            graphChanges = SplitGraphChangesByDetails(graphChanges).ToList();

            // Adds, then updates, then removes. Each match removes its candidate from the
            // dictionaries, so an earlier group gets first pick.
            foreach (AzureAdChange graphChange in graphChanges.Where(change => change.Action == ActionType.Add))
            {
                yield return MatchGraphChange(graphChange, guidDictionary, pathDictionary);
            }

            foreach (AzureAdChange graphChange in graphChanges.Where(change => change.Action == ActionType.Update))
            {
                if (ListExtensions.HasItems(graphChange.ChangeDetails))
                {
                    AzureAdChangeDetail changeDetail = graphChange.ChangeDetails.First();
                    // A change to this property on an object already in the properties storage is
                    // reported directly, with no pairing. Its property name is then rewritten.
                    if (AzureAdChangeOperationHelper.CheckPropertyChange(changeDetail, EmbeddedResourceCache.LookupString(-1826548675)))
                    {
                        if (!CheckMappedObject2Cache(graphChange))
                        {
                            TraceHelper.TraceVerbose(EmbeddedResourceCache.LookupString(-1826548722) + AzureAdChangeOperationHelper.Dump(graphChange));
                            continue;
                        }

                        AzureAdChangeMatchingResult matchingResult = new AzureAdChangeMatchingResult
                        {
                            Change = graphChange,
                            Status = AzureAdChangeMatchingResultStatus.Report
                        };
                        changeDetail.PropertyName = changeDetail.PropertyNameInternal = EmbeddedResourceCache.LookupString(-1826548614);
                        yield return matchingResult;
                        continue;
                    }
                }

                yield return MatchGraphChange(graphChange, guidDictionary, pathDictionary);
            }

            foreach (AzureAdChange graphChange in graphChanges.Where(change => change.Action == ActionType.Remove))
            {
                yield return MatchGraphChange(graphChange, guidDictionary, pathDictionary);
            }

            // The remaining dictionary entries are main changes that nothing paired. Union also
            // drops an entry that would appear twice.
            IEnumerable<AzureAdChange> changes2Save =
                guidDictionary.SelectMany(kv => kv.Value)
                .Union(pathDictionary.SelectMany(kv => kv.Value));

            foreach (AzureAdChange change in changes2Save)
            {
                TraceHelper.TraceVerbose($"Save to pocket Azure AD change {AzureAdChangeOperationHelper.Dump(change)}");
                yield return new AzureAdChangeMatchingResult
                {
                    Change = change,
                    Status = _matchedSecondaryChanges.Contains(change.ChangeId) || Match(change, _mainChangesLastEventTimeWritten, _matchingSettings.WaitMatchTimeSeconds)
                        ? AzureAdChangeMatchingResultStatus.Report
                        : AzureAdChangeMatchingResultStatus.SaveToPocket
                };
            }
        }

        /// <summary>
        /// The object GUID is tried first, then the path. An unmatched change is held, except one on
        /// an object in the properties storage whose wait time has passed, which is reported.
        /// </summary>
        private AzureAdChangeMatchingResult MatchGraphChange(
            AzureAdChange graphChange,
            IDictionary<Guid, IList<AzureAdChange>> guidDictionary,
            IDictionary<string, IList<AzureAdChange>> pathDictionary)
        {
            AzureAdChangeMatchingResult matchingResult;
            if (guidDictionary.ContainsKey(graphChange.ObjectGuid) && IsMatchedAzureAdPropertiesChange(graphChange, guidDictionary[graphChange.ObjectGuid], out matchingResult))
            {
                // Empty lists are removed so that step 155 sees only changes that are still
                // unmatched.
                if (!guidDictionary[graphChange.ObjectGuid].Any())
                {
                    guidDictionary.Remove(graphChange.ObjectGuid);
                }
                TraceHelper.TraceDebug(string.Format(
                    EmbeddedResourceCache.LookupString(-1826549131),
                    matchingResult.Status,
                    AzureAdChangeOperationHelper.Dump(matchingResult.Change),
                    AzureAdChangeOperationHelper.Dump(graphChange)));
                return matchingResult;
            }

            if (pathDictionary.ContainsKey(graphChange.ObjectPath) && IsMatchedAzureAdPropertiesChange(graphChange, pathDictionary[graphChange.ObjectPath], out matchingResult))
            {
                if (!pathDictionary[graphChange.ObjectPath].Any())
                {
                    pathDictionary.Remove(graphChange.ObjectPath);
                }
                TraceHelper.TraceDebug(string.Format(
                    EmbeddedResourceCache.LookupString(-1826549166),
                    matchingResult.Status,
                    AzureAdChangeOperationHelper.Dump(matchingResult.Change),
                    AzureAdChangeOperationHelper.Dump(graphChange)));
                return matchingResult;
            }

            if (CheckMappedObject2Cache(graphChange))
            {
                // Long-delay changes get a watermark one more interval back and twice the wait
                // time. For example, a wait of 300 s becomes 600 s.
                DateTime lastEventTimeWritten = graphChange.DelayType == DelayType.Long
                    ? _graphChangesLastEventTimeWritten.AddSeconds(-_matchingSettings.MatchingIntervalSeconds)
                    : _graphChangesLastEventTimeWritten;
                int waitMatchTimeSeconds = graphChange.DelayType == DelayType.Long
                    ? _matchingSettings.WaitMatchTimeSeconds * 2
                    : _matchingSettings.WaitMatchTimeSeconds;
                TraceHelper.TraceVerbose(EmbeddedResourceCache.LookupString(-1826549372) + AzureAdChangeOperationHelper.Dump(graphChange));
                return new AzureAdChangeMatchingResult
                {
                    Change = graphChange,
                    Status = Match(graphChange, lastEventTimeWritten, waitMatchTimeSeconds)
                        ? AzureAdChangeMatchingResultStatus.Report
                        : AzureAdChangeMatchingResultStatus.SaveToPocket
                };
            }

            // This covers an added object that is not yet in the properties storage and had no
            // pair. Its team GUID is set with null.
            if (AzureAdChangeOperationHelper.CheckAddedObjectChange(graphChange))
            {
                UpdateTeamGuid(graphChange, null);
            }

            return new AzureAdChangeMatchingResult
            {
                Change = graphChange,
                Status = AzureAdChangeMatchingResultStatus.SaveToPocket
            };
        }

        /// <summary>
        /// Returns true when the change should stop waiting. That is the case when it was written
        /// more than the wait time away from the analysis start, in either direction, or before the
        /// watermark. For example, with a wait of 300, a start of 10:10:00 and a write at 10:04:00,
        /// the gap is 360 &gt; 300, so the result is true.
        /// </summary>
        private bool Match(AzureAdChange change, DateTime lastEventTimeWritten, int waitMatchingTimeSeconds)
        {
            bool waitTimeExceeded = Math.Abs((this._startAnalisysTime - change.TimeWrittenInfo.TimeWritten).TotalSeconds) > waitMatchingTimeSeconds;
            bool olderThanLastEvent = change.TimeWrittenInfo.TimeWritten < lastEventTimeWritten;
            // The non-short-circuit | evaluates both flags, and both are traced.
            var res = waitTimeExceeded | olderThanLastEvent;
            if (res)
            {
                TraceHelper.TraceDebug(string.Format("_startAnalisysTime = {0}, change.Subject.ModificationTime = {1}", this._startAnalisysTime, change.Subject.ModificationTime));
                TraceHelper.TraceDebug(string.Format("waitMatchingTime = {0}, lastEventTimeWritten = {1}", TimeSpan.FromSeconds(waitMatchingTimeSeconds), lastEventTimeWritten));
                TraceHelper.TraceDebug(string.Format(
                    "Math.Abs((this._startAnalisysTime - change.TimeWrittenInfo.TimeWritten).TotalSeconds) > waitMatchingTimeSeconds = {0}, change.TimeWrittenInfo.TimeWritten < lastEventTimeWritten = {1}",
                    waitTimeExceeded,
                    olderThanLastEvent));
            }
            return res;
        }

        /// <summary>
        /// A change without an object GUID is keyed by path, compared case-insensitively. Every
        /// other change is keyed by GUID. A list holds every change for one key in input order.
        /// </summary>
        private void FillAzureAdDictionaries(
            IEnumerable<AzureAdChange> azureAdChangesToMatch,
            out IDictionary<Guid, IList<AzureAdChange>> guidDictionary,
            out IDictionary<string, IList<AzureAdChange>> pathDictionary,
            out IList<AzureAdChange> addChangesToMap)
        {
            AzureAdChange azureAdChange;
            pathDictionary = new Dictionary<string, IList<AzureAdChange>>(StringComparer.OrdinalIgnoreCase);
            guidDictionary = new Dictionary<Guid, IList<AzureAdChange>>();
            addChangesToMap = new List<AzureAdChange>();
            foreach (var tempChange in azureAdChangesToMatch)
            {
                azureAdChange = tempChange;
                if (azureAdChange.ObjectGuid == Guid.Empty)
                {
                    if (pathDictionary.ContainsKey(azureAdChange.ObjectPath))
                    {
                        pathDictionary[azureAdChange.ObjectPath].Add(azureAdChange);
                    }
                    else
                    {
                        pathDictionary.Add(azureAdChange.ObjectPath, new List<AzureAdChange> { azureAdChange });
                    }
                }
                else
                {
                    if (guidDictionary.ContainsKey(azureAdChange.ObjectGuid))
                    {
                        guidDictionary[azureAdChange.ObjectGuid].Add(azureAdChange);
                    }
                    else
                    {
                        guidDictionary.Add(azureAdChange.ObjectGuid, new List<AzureAdChange> { azureAdChange });
                    }
                }
            }
        }

        private void SortAzureAdChanges(List<AzureAdChange> changes)
        {
            changes.Sort((change, change1) => change.Subject.ModificationTime.CompareTo(change1.Subject.ModificationTime));
        }

        /// <summary>
        /// Returns true whenever the graph change is of a kind that can be paired, even when no
        /// partner was found. In that case matchedChange has status SaveToPocket.
        /// </summary>
        private bool IsMatchedAzureAdPropertiesChange(
            AzureAdChange mainChange,
            IList<AzureAdChange> tmpChanges,
            out AzureAdChangeMatchingResult matchedChange)
        {
            matchedChange = null;
            if (
                AzureAdChangeOperationHelper.CheckAddedObjectChange(mainChange) ||
                AzureAdChangeOperationHelper.CheckRemovedObjectChange(mainChange))
            {
                matchedChange = MatchChannelChange(mainChange, tmpChanges);
                return true;
            }

            // Only the first detail is checked. Multi-detail graph changes were already split to
            // one detail each.
            if (ListExtensions.HasItems(mainChange.ChangeDetails) &&
                AzureAdChangeOperationHelper.GraphTeamPropertyNames2Match.Contains(mainChange.ChangeDetails.First().PropertyName))
            {
                matchedChange = MatchPropertyChange(mainChange, tmpChanges);
                return true;
            }

            if (AzureAdChangeOperationHelper.CheckMemberChange(mainChange))
            {
                matchedChange = MatchMemberChange(mainChange, tmpChanges);
                return true;
            }

            return false;
        }

        private bool CheckMappedObject2Cache(AzureAdChange change)
        {
            return _propertiesStorage.Contains(change.ObjectGuid);
        }

        private AzureAdChangeMatchingResult MatchPropertyChange(
            AzureAdChange mainChange,
            IList<AzureAdChange> changes)
        {
            AzureAdChangeMatchingResult matchingResult = new AzureAdChangeMatchingResult();
            // Removing inside the foreach is allowed only because the method returns right after
            // Remove. It must not continue iterating after that.
            foreach (var change in changes)
            {
                if (!Match(mainChange, change))
                {
                    continue;
                }

                bool matched = false;
                AzureAdChangeDetail changeDetail = mainChange.ChangeDetails.First();
                if (AzureAdChangeOperationHelper.CheckPropertyChange(changeDetail, EmbeddedResourceCache.LookupString(-1826548499)) &&
                    AzureAdChangeOperationHelper.TryGetPropertyChange(change, EmbeddedResourceCache.LookupString(-1826549412), out _))
                {
                    matched = true;
                    changeDetail.PropertyName = changeDetail.PropertyNameInternal = EmbeddedResourceCache.LookupString(-1826549412);
                }
                else if (AzureAdChangeOperationHelper.CheckPropertyChange(changeDetail, EmbeddedResourceCache.LookupString(-1826549588)) &&
                    AzureAdChangeOperationHelper.TryGetPropertyChange(change, EmbeddedResourceCache.LookupString(-1826549570), out _))
                {
                    matched = true;
                    changeDetail.PropertyName = changeDetail.PropertyNameInternal = EmbeddedResourceCache.LookupString(-1826549570);
                }
                else if (AzureAdChangeOperationHelper.CheckPropertyChange(changeDetail, EmbeddedResourceCache.LookupString(-1826549625)) &&
                    AzureAdChangeOperationHelper.TryGetPropertyChange(change, EmbeddedResourceCache.LookupString(-1826549612), out _))
                {
                    matched = true;
                    changeDetail.PropertyName = changeDetail.PropertyNameInternal = EmbeddedResourceCache.LookupString(-1826549612);
                    // The graph value is replaced by a fixed pair. An input of "true" gives
                    // current False and previous True, and any other value gives current True and
                    // previous False. CurrentValues must hold at least one value.
                    var val = changeDetail.CurrentValues.First().Value;
                    changeDetail.CurrentValues.Clear();
                    changeDetail.PreviousValues.Clear();
                    if (val.ToLower() == "true")
                    {
                        changeDetail.CurrentValues.Add(new AzureAdValue("False"));
                        changeDetail.PreviousValues.Add(new AzureAdValue("True"));
                    }
                    else
                    {
                        changeDetail.CurrentValues.Add(new AzureAdValue("True"));
                        changeDetail.PreviousValues.Add(new AzureAdValue("False"));
                    }
                }

                if (matched)
                {
                    matchingResult.Change = mainChange;
                    // The main change supplies time, initiator and team GUID to the graph change,
                    // which is the one reported.
                    UpdateAzureAdMaapiChange(matchingResult, change);
                    matchingResult.Status = AzureAdChangeMatchingResultStatus.Report;
                    changes.Remove(change);
                    return matchingResult;
                }
            }

            matchingResult.Change = mainChange;
            matchingResult.Status = AzureAdChangeMatchingResultStatus.SaveToPocket;
            return matchingResult;
        }

        /// <summary>
        /// Unlike the property and channel matchers, a match here reports the main-list change. The
        /// graph change only supplies its initiator and GUID.
        /// </summary>
        private AzureAdChangeMatchingResult MatchMemberChange(
            AzureAdChange mainChange, IList<AzureAdChange> changes)
        {
            AzureAdChangeMatchingResult matchingResult = new AzureAdChangeMatchingResult();
            // SingleOrDefault throws if the graph change still has more than one detail. This is
            // why it must be split first.
            var changeDetailMemberAdd = mainChange.ChangeDetails.SingleOrDefault();
            if (changeDetailMemberAdd != null)
            {
                PropertyNameComparer targetDetailsToMatch =
                    new PropertyNameComparer(new[]
                    {
                        CoreConstants.AzureAd.PROPERTYNAME_GROUPGUID,
                        CoreConstants.AzureAd.PROPERTYNAME_MEMBERGUID
                    });
                foreach (var change in changes)
                {
                    if (Match(mainChange, change))
                    {
                        foreach (var changeDetail in change.ChangeDetails)
                        {
                            // A pair is accepted if the group and member GUID details are equal,
                            // or if the detail comparer considers them equal.
                            if (targetDetailsToMatch.Equals(changeDetailMemberAdd, changeDetail) ||
                                CheckExchangeEnabledDetail(changeDetailMemberAdd, changeDetail))
                            {
                                // The graph property name is put onto the reported change's
                                // detail.
                                changeDetailMemberAdd.PropertyName = changeDetail.PropertyName;
                                changeDetailMemberAdd.PropertyNameInternal = changeDetail.PropertyNameInternal;
                                matchingResult.Change = change;
                                matchingResult.Status = AzureAdChangeMatchingResultStatus.Report;
                                UpdateAzureAdGraphChange(matchingResult, mainChange);
                                changes.Remove(change);
                                return matchingResult;
                            }
                        }
                    }
                }
            }

            matchingResult.Change = mainChange;
            matchingResult.Status = AzureAdChangeMatchingResultStatus.SaveToPocket;
            return matchingResult;
        }

        private AzureAdChangeMatchingResult MatchSingleDetailChange(
            AzureAdChange mainChange, IList<AzureAdChange> changes)
        {
            AzureAdChangeMatchingResult matchingResult = new AzureAdChangeMatchingResult();
            foreach (var change in changes)
            {
                if (!Match(mainChange, change) ||
                    !CheckExchangeEnabledDetail(mainChange.ChangeDetails.SingleOrDefault(), change.ChangeDetails.SingleOrDefault()))
                {
                    continue;
                }

                matchingResult.Change = mainChange;
                matchingResult.Status = AzureAdChangeMatchingResultStatus.Report;
                UpdateTeamGuid(mainChange, change.TeamGuid);
                changes.Remove(change);
                return matchingResult;
            }

            matchingResult.Change = mainChange;
            matchingResult.Status = AzureAdChangeMatchingResultStatus.SaveToPocket;
            return matchingResult;
        }

        private bool CheckExchangeEnabledDetail(AzureAdChangeDetail changeDetailMemberAdd, AzureAdChangeDetail changeDetail)
        {
            return _comparer.Equals(changeDetailMemberAdd, changeDetail);
        }

        private AzureAdChangeMatchingResult MatchChannelChange(
            AzureAdChange mainChange, IList<AzureAdChange> changes)
        {
            AzureAdChangeMatchingResult matchingResult = new AzureAdChangeMatchingResult();
            foreach (var change in changes)
            {
                if (!Match(mainChange, change))
                {
                    continue;
                }

                matchingResult.Change = mainChange;
                matchingResult.Status = AzureAdChangeMatchingResultStatus.Report;
                UpdateTeamGuid(mainChange, change.TeamGuid);
                UpdateAzureAdMaapiChange(matchingResult, change);
                changes.Remove(change);
                return matchingResult;
            }

            matchingResult.Change = mainChange;
            matchingResult.Status = AzureAdChangeMatchingResultStatus.SaveToPocket;
            return matchingResult;
        }

        private static void UpdateAzureAdMaapiChange(AzureAdChangeMatchingResult azureAdChange, AzureAdChange change)
        {
            azureAdChange.Change.Subject.ModificationTime = change.Subject.ModificationTime;

            // The initiator is replaced only when the graph side holds the system GUID. A real
            // initiator is kept.
            if (azureAdChange.Change.Subject.Initiator.Equals(AzureAdChangeOperationHelper.SYSTEM_GUID, StringComparison.OrdinalIgnoreCase))
            {
                azureAdChange.Change.Subject.Initiator = change.Subject.Initiator;
            }

            // The team GUID travels as an extra detail under the ignore property name.
            if (!string.IsNullOrEmpty(change.TeamGuid))
            {
                AzureAdChangeOperationHelper.AddDetail(azureAdChange.Change, AzureAdChangeOperationHelper.IGNORE_AZUREAD_TEAMGUID_PROPERTYNAME, change.TeamGuid);
            }
        }

        private static void UpdateAzureAdGraphChange(AzureAdChangeMatchingResult azureAdChange, AzureAdChange change)
        {
            if (azureAdChange.Change.Subject.Initiator.Equals(EmbeddedResourceCache.LookupString(-1826549749), StringComparison.OrdinalIgnoreCase))
            {
                azureAdChange.Change.Subject.Initiator = change.Subject.Initiator;
            }
            else if (azureAdChange.Change.Subject.Initiator.Equals(EmbeddedResourceCache.LookupString(-1826549652), StringComparison.OrdinalIgnoreCase))
            {
                azureAdChange.Change.Subject.Initiator = change.Subject.Initiator;
            }

            // A change that had no GUID, and was matched by path, takes its GUID from the other
            // side.
            if (azureAdChange.Change.ObjectGuid == Guid.Empty)
            {
                azureAdChange.Change.ObjectGuid = change.ObjectGuid;
            }
        }

        /// <summary>
        /// Two changes pair when they have the same action and their modification times lie within
        /// the matching interval in either direction. For example, with an interval of 60, 10:00:00
        /// and 10:00:59 pair, but 10:00:00 and 10:01:01 do not.
        /// </summary>
        private bool Match(AzureAdChange x, AzureAdChange y)
        {
            if (x.Action != y.Action)
            {
                return false;
            }

            if (Math.Abs((x.Subject.ModificationTime - y.Subject.ModificationTime).TotalSeconds) > _matchingSettings.MatchingIntervalSeconds)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Every main add-member change that has this user's GUID as a member value gets the user
        /// name in place of the GUID. The same result object is yielded each time, so a consumer
        /// must read it before moving on.
        /// </summary>
        private IEnumerable<AzureAdChangeMatchingResult> MatchGroupMembershipUserChanges(
            AzureAdChange userChange,
            IEnumerable<AzureAdChange> changes)
        {
            AzureAdChangeMatchingResult matchingResult = new AzureAdChangeMatchingResult();
            bool matched = false;
            foreach (AzureAdChange change in changes)
            {
                bool changed = false;
                if (AzureAdChangeOperationHelper.CheckAddMemberChange(change, CoreConstants.AzureAd.PROPERTYNAME_MEMBERGUID))
                {
                    var values = change.ChangeDetails
                        .Where(changeDetail => changeDetail.PropertyName.Equals(CoreConstants.AzureAd.PROPERTYNAME_MEMBERGUID, StringComparison.OrdinalIgnoreCase))
                        .SelectMany(changeDetail => changeDetail.CurrentValues);
                    foreach (AzureAdValue azureAdValue in values)
                    {
                        // Values that are not GUIDs are skipped. A value that was already replaced
                        // by a name is no longer a GUID.
                        if (Guid.TryParse(azureAdValue.Value, out var memberGuid) && memberGuid == userChange.ObjectGuid)
                        {
                            TraceHelper.TraceVerbose(string.Format("Replace the common channel guid {0} to the common channel name {1}", memberGuid, userChange.Name));
                            azureAdValue.Value = userChange.Name;
                            changed = true;
                        }
                    }
                }

                if (changed)
                {
                    matched = true;
                    matchingResult.Change = change;
                    matchingResult.Status = AzureAdChangeMatchingResultStatus.Report;
                    yield return matchingResult;
                }
            }

            // The user change is held only when no main change referred to it.
            if (!matched)
            {
                matchingResult.Change = userChange;
                matchingResult.Status = AzureAdChangeMatchingResultStatus.SaveToPocket;
                yield return matchingResult;
            }
        }

        private IEnumerable<AzureAdChangeMatchingResult> ResolveGroupMemberNames(
            AzureAdChange groupChange,
            IEnumerable<AzureAdChange> changes)
        {
            AzureAdChangeMatchingResult matchingResult = new AzureAdChangeMatchingResult();
            bool matched = false;
            foreach (AzureAdChange change in changes)
            {
                if (!AzureAdChangeOperationHelper.CheckRemoveMemberChange(change))
                {
                    continue;
                }

                foreach (AzureAdValue azureAdValue in change.ChangeDetails.SelectMany(changeDetail => changeDetail.PreviousValues))
                {
                    if (Guid.TryParse(azureAdValue.Value, out var groupGuid) && groupGuid == groupChange.ObjectGuid)
                    {
                        TraceHelper.TraceVerbose(string.Format(
                            EmbeddedResourceCache.LookupString(-1826548806),
                            groupGuid,
                            groupChange.Name,
                            AzureAdChangeOperationHelper.Dump(change)));
                        azureAdValue.Value = groupChange.Name;
                        matchingResult.Change = change;
                        matchingResult.Status = AzureAdChangeMatchingResultStatus.Report;
                        matched = true;
                        yield return matchingResult;
                    }
                }
            }

            if (!matched)
            {
                matchingResult.Change = groupChange;
                matchingResult.Status = AzureAdChangeMatchingResultStatus.SaveToPocket;
                yield return matchingResult;
            }
        }

        /// <summary>
        /// This finds graph remove-member changes that share first previous value, initiator and
        /// write time. One change of each pair is dropped: the stored change if its property is the
        /// group GUID, otherwise the current one. Each change must have a detail with a previous
        /// value, or First throws.
        /// </summary>
        private void ExcludeAzureAdChangesGroupsMemberManageFalsePositives(List<AzureAdChange> graphChanges)
        {
            Dictionary<string, AzureAdChange> resoutcesSides = new Dictionary<string, AzureAdChange>();
            foreach (AzureAdChange graphChange in graphChanges
                .Where(change => AzureAdChangeOperationHelper.CheckRemoveMemberChange(change)).ToList())
            {
                string key = graphChange.ChangeDetails.First().PreviousValues.First().Value + graphChange.Subject.Initiator + graphChange.TimeWrittenInfo.TimeWritten;
                if (resoutcesSides.TryGetValue(key, out var resourceChange))
                {
                    if (resourceChange.ChangeDetails.First().PropertyName == CoreConstants.AzureAd.PROPERTYNAME_GROUPGUID)
                    {
                        TraceHelper.TraceVerbose($"Skip change: {AzureAdChangeOperationHelper.Dump(resourceChange)}, because of duplicate with resources side {AzureAdChangeOperationHelper.Dump(graphChange)}");
                        graphChanges.Remove(resourceChange);
                    }
                    else
                    {
                        TraceHelper.TraceVerbose($"Skip change: {AzureAdChangeOperationHelper.Dump(graphChange)}, because of duplicate with resources side {AzureAdChangeOperationHelper.Dump(resourceChange)}");
                        graphChanges.Remove(graphChange);
                    }

                    // The key is cleared, so a third change with the same key starts a new pair.
                    resoutcesSides.Remove(key);
                }
                else
                {
                    resoutcesSides.Add(key, graphChange);
                }
            }
        }

        /// <summary>
        /// This looks at main add-member changes on the group GUID, keyed by first current value
        /// plus initiator, with no time in the key. Only changes that are also removals are stored.
        /// A later removal with the same key is dropped, and a later add-only change is kept.
        /// </summary>
        private void ExcludeAzureAdChangesGroupsMemberManageDoubledSides(List<AzureAdChange> mainChanges)
        {
            Dictionary<string, AzureAdChange> resoutcesSides = new Dictionary<string, AzureAdChange>();
            foreach (AzureAdChange mainChange in mainChanges
                .Where(change => AzureAdChangeOperationHelper.CheckAddMemberChange(change, CoreConstants.AzureAd.PROPERTYNAME_GROUPGUID)).ToList())
            {
                string key = mainChange.ChangeDetails.First(changeDetail => ListExtensions.HasItems(changeDetail.CurrentValues)).CurrentValues.First().Value + mainChange.Subject.Initiator;
                if (resoutcesSides.TryGetValue(key, out var resourceChange))
                {
                    if (AzureAdChangeOperationHelper.CheckRemoveMemberChange(mainChange))
                    {
                        TraceHelper.TraceVerbose($"Skip change {AzureAdChangeOperationHelper.Dump(mainChange)}, because of duplicate with resources side {AzureAdChangeOperationHelper.Dump(resourceChange)}");
                        mainChanges.Remove(mainChange);
                    }
                    else
                    {
                        TraceHelper.TraceVerbose($"Keeping {AzureAdChangeOperationHelper.Dump(mainChange)} because of duplicate exists {AzureAdChangeOperationHelper.Dump(resourceChange)}");
                    }

                    resoutcesSides.Remove(key);
                }
                else if (AzureAdChangeOperationHelper.CheckRemoveMemberChange(mainChange))
                {
                    resoutcesSides.Add(key, mainChange);
                }
            }
        }

        /// <summary>
        /// Each graph change with several team property details is cut into single-detail clones.
        /// The detail matched by this name is yielded first.
        /// </summary>
        public static IEnumerable<AzureAdChange> SplitGraphChangesByDetails(IEnumerable<AzureAdChange> azureAdChanges)
        {
            foreach (AzureAdChange azureAdChange in azureAdChanges)
            {
                if (azureAdChange.ChangeDetails.Count() > 1 && AzureAdChangeOperationHelper.GraphTeamPropertyNames2Match.Contains(azureAdChange.ChangeDetails.First().PropertyName))
                {
                    var tempChanges2 = new List<AzureAdChangeDetail>(azureAdChange.ChangeDetails);

                    foreach (AzureAdChangeDetail azureAdChangeDetail in
                        tempChanges2.OrderBy(changeDetail => StringExtensions.EqualsOrdinalIgnoreCase(changeDetail.PropertyName, EmbeddedResourceCache.LookupString(-1826548499)) ? 0 : 1)
                        )
                    {
                        // The same source object is mutated and then cloned for every detail. The
                        // clones are independent, but the source ends up holding only the last
                        // detail.
                        azureAdChange.ChangeDetails.Clear();
                        azureAdChange.ChangeDetails.Add(azureAdChangeDetail);
                        yield return DeepClone(azureAdChange);
                    }
                }
                else
                {
                    yield return azureAdChange;
                }
            }
        }

        /// <summary>
        /// Multi-detail member changes are split. When a change both adds and removes members, a
        /// detail is paired with another detail whose current value equals its previous value, and
        /// the leftovers go alone. All parts share one DuplicateId, which ties them to the source
        /// change.
        /// </summary>
        public static IEnumerable<AzureAdChange> SplitMaapiChangesByDetails(IEnumerable<AzureAdChange> maapiChanges)
        {
            foreach (AzureAdChange maapiChange in maapiChanges)
            {
                bool isAddMember = AzureAdChangeOperationHelper.CheckAddMemberChange(maapiChange);
                bool isRemoveMember = AzureAdChangeOperationHelper.CheckRemoveMemberChange(maapiChange);
                if ((isAddMember || isRemoveMember) && maapiChange.ChangeDetails.Count() > 1)
                {
                    Guid duplicateId = Guid.NewGuid();
                    List<AzureAdChangeDetail> changeDetails = new List<AzureAdChangeDetail>(maapiChange.ChangeDetails);
                    if (isAddMember && isRemoveMember)
                    {
                        TraceHelper.TraceVerbose($"SPLIT MaapiChange member changes processing change is: {AzureAdChangeOperationHelper.Dump(maapiChange)}");
                        for (int index = 0; index < changeDetails.Count; index++)
                        {
                            for (int index1 = 0; index1 < changeDetails.Count; index1++)
                            {
                                if (ListExtensions.HasItems(changeDetails[index].PreviousValues) && ListExtensions.HasItems(changeDetails[index1].CurrentValues) &&
                                    changeDetails[index].PreviousValues.First().Value.Equals(changeDetails[index1].CurrentValues.First().Value))
                                {
                                    AzureAdChange newAzureAdChange = DeepClone(maapiChange, duplicateId);
                                    newAzureAdChange.ChangeDetails.Clear();
                                    newAzureAdChange.ChangeDetails.Add(changeDetails[index]);
                                    newAzureAdChange.ChangeDetails.Add(changeDetails[index1]);
                                    TraceHelper.TraceVerbose($"SPLIT MaapiChange {AzureAdChangeOperationHelper.Dump(newAzureAdChange)}");
                                    // Example: details [A (prev x), B (cur x), C], with index 0
                                    // and index1 1. B is removed, giving [A, C]. Because index1 >
                                    // index, A is then removed at 0, giving [C]. index becomes -1,
                                    // and the loop's ++ brings it back to 0 for C.
                                    changeDetails.RemoveAt(index1);
                                    // If a detail's own previous value equals its current value,
                                    // it forms a pair with itself and is removed once.
                                    if (index != index1)
                                    {
                                        if (index1 < index)
                                        {
                                            index--;
                                        }
                                        changeDetails.RemoveAt(index--);
                                    }

                                    yield return newAzureAdChange;
                                    // Only the first partner is taken for each detail.
                                    break;
                                }
                            }
                        }
                        for (int index = 0; index < changeDetails.Count; index++)
                        {
                            AzureAdChange newAzureAdChange = DeepClone(maapiChange, duplicateId);
                            newAzureAdChange.ChangeDetails.Clear();
                            newAzureAdChange.ChangeDetails.Add(changeDetails[index]);
                            TraceHelper.TraceVerbose($"SPLIT 2 MaapiChange {AzureAdChangeOperationHelper.Dump(newAzureAdChange)}");
                            yield return newAzureAdChange;
                        }
                    }
                    else
                    {
                        TraceHelper.TraceVerbose(EmbeddedResourceCache.LookupString(-1826548976) + AzureAdChangeOperationHelper.Dump(maapiChange));
                        foreach (AzureAdChangeDetail azureAdChangeDetail in maapiChange.ChangeDetails)
                        {
                            AzureAdChange newAzureAdChange = DeepClone(maapiChange, duplicateId);
                            newAzureAdChange.ChangeDetails.Clear();
                            newAzureAdChange.ChangeDetails.Add(azureAdChangeDetail);
                            TraceHelper.TraceVerbose($"SPLIT 3 MaapiChange {AzureAdChangeOperationHelper.Dump(newAzureAdChange)}");
                            yield return newAzureAdChange;
                        }
                    }
                }
                else
                {
                    yield return maapiChange;
                }
            }
        }

        /// <summary>
        /// The change is copied through serialization, so clones share no detail lists. Each clone
        /// gets a new ChangeId. It gets a new DuplicateId as well unless one is given.
        /// </summary>
        private static AzureAdChange DeepClone(AzureAdChange azureAdChange, Guid duplicateId = default)
        {
            using (var ms = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(ms, azureAdChange);
                ms.Position = 0;
                var newChange = formatter.Deserialize(ms) as AzureAdChange;
                newChange.ChangeId = Guid.NewGuid();
                newChange.DuplicateId = (duplicateId == default) ? Guid.NewGuid() : duplicateId;
                return newChange;
            }
        }

    }
}
