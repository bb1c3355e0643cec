/*
 * Sorts incoming directory changes into an early set, which is matched backward against already
 * collected security events, and a remainder that goes on to later matching. Split picks one of
 * two time rules by EarlyBackwardAnalysisType, hands the early set to the backward matcher and
 * empties the caller's input list. It then reuses earlySystemChanges to return, flagged with
 * bRepeat, the changes the problematic-change splitter picks out of the matched result. The
 * default rule compares each change time plus SecurityEventWriteDelay with the oldest last-event
 * time recorded across domain controllers in the shared event statistics. The simplified rule
 * compares it with the matching start time minus a fixed delay.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.EventCollector;
using Ellavan.ADA.DirSyncMatcher.ChangesServices;
using Ellavan.ADA.DirSyncMatcher.Pockets;

using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Time;
using Ellavan.Common.ActiveDirectory;

namespace Ellavan.ADA.DirSyncMatcher
{
    public class EarlyBackwardChangesSplitter : IPocketChangesSplitter
    {
        private readonly ActiveDirectoryCommonSettings _settings;
        /// <summary>
        /// Collector settings that supply the analysis type, the matching times and both delays
        /// used by the split rules.
        /// </summary>
        private readonly AdCollectorSettings acsgSettings;
        private readonly Repository _repository;
        private readonly CollectorSettings _collectorSettings;
        /// <summary>
        /// Per-controller statistics whose LastEventTime values set the cut-off in
        /// DefaultTypeSplit; domain and root-domain controllers are kept in separate collections.
        /// </summary>
        private readonly DomainEventStatisticContainer _eventStatistic;
        private readonly ILogger _logger;
        /// <summary>
        /// Matcher applied to the early set in Split; its result becomes readyChanges.
        /// </summary>
        private readonly IChangeEventMatcher _changeBackwardEventMatcher;

        public EarlyBackwardChangesSplitter(
            CollectorSettings collectorSettings,
            ActiveDirectoryCommonSettings settings,
            AdCollectorSettings adCollectorSettings,
            Repository repository,
            DomainEventStatisticContainer eventStatistic,
            ILogger logger,
            IChangeEventMatcher changeBackwardEventMatcher)
        {
            _collectorSettings = collectorSettings;
            _settings = settings;
            acsgSettings = adCollectorSettings;
            _repository = repository;
            _eventStatistic = eventStatistic;

            _changeBackwardEventMatcher = changeBackwardEventMatcher;
            _logger = logger;
        }

        /// <summary>
        /// Interval in which we need to look for the backward changes
        /// </summary>
        public static TimeSpan BackwardMatchingInterval(AdCollectorSettings adCollectorSettings)
        {
            // BackwardMatchingTime is the fallback: any analysis type other than the two handled
            // below returns it unchanged, and Simplified, for example, returns
            // SimplifiedEarlyBackwardMatchingTime instead.
            var matchingInterval = adCollectorSettings.BackwardMatchingTime;
            switch (adCollectorSettings.EarlyBackwardAnalysisType)
            {
                case EarlyBackwardAnalysisTypeEnum.ByEventTime:
                    matchingInterval = adCollectorSettings.EarlyBackwardMatchingTime; 
                    break;

                case EarlyBackwardAnalysisTypeEnum.Simplified:
                    matchingInterval = adCollectorSettings.SimplifiedEarlyBackwardMatchingTime; 
                    break;
            }

            return matchingInterval;
        }

        /// <summary>
        /// Splits Pocket Changes on 3 lists.
        /// earlySystemChanges - Early changes which correspond to the system subject:
        /// it has its native correspondent, it is acceptable for matcher and don't have correlating in forward matching results,
        /// otherSystemChanges - system changes which don't have native duplicates
        /// readyChanges     - result of backward matching
        /// </summary>
        public void Split(DateTime matchingStartTime, List<ADChangeElem> changes,
            out List<ADChangeElem> earlySystemChanges,
            out List<ADChangeElem> otherSystemChanges,
            out List<ADChangeElem> readyChanges)
        {
            // The analysis type selects the rule that fills earlySystemChanges and
            // otherSystemChanges; both rules create new lists and leave the input list intact.
            switch (acsgSettings.EarlyBackwardAnalysisType)
            {
                case EarlyBackwardAnalysisTypeEnum.ByEventTime:
            {
                var sortEarlyBackwardMatchingTime = acsgSettings.EarlyBackwardMatchingTime;
                this.DefaultTypeSplit(changes, out earlySystemChanges, out otherSystemChanges);
                break;
            }

                case EarlyBackwardAnalysisTypeEnum.Simplified:
                {
                    var sortEarlyBackwardMatchingTime = acsgSettings.SimplifiedEarlyBackwardMatchingTime;
                    this.SimplifiedSplit(matchingStartTime, acsgSettings.SimplifiedEarlyBackwardDelay, changes, out earlySystemChanges, out otherSystemChanges);
                    break;
                }

                // An unknown analysis type returns three empty lists before the clear below, so
                // the caller's change list keeps every change and nothing is matched.
                default:
                {
                    Trace.TraceWarning($"Filter early backward changes has not detect state of EarlyBackwardAnalysisType");
                    earlySystemChanges = new List<ADChangeElem>();
                    otherSystemChanges = new List<ADChangeElem>();
                    readyChanges = new List<ADChangeElem>();
                    return;
                }
            }
            // From here on each change lives only in one of the two output lists, and the caller
            // sees its own input list emptied.
            changes.Clear();

            Trace.TraceInformation("Filtering {0} early changes is complete.", earlySystemChanges.Count);

            // ToList materialises the matcher result so the early list can be cleared and reused
            // on the next line without affecting readyChanges.
            readyChanges = _changeBackwardEventMatcher.Match(earlySystemChanges).ToList();
            // After this clear, earlySystemChanges holds only the repeat changes added in the loop
            // below, not the changes that were matched.
            earlySystemChanges.Clear();

            Trace.TraceInformation("Early backward matching have {0} a result changes.", readyChanges.Count);

            var problematicChangesSplitter =
                new ProblematicChangesSplitter(_settings.ScopeSettings.Name);

            foreach (var changeToBeRepeated in problematicChangesSplitter.GetProblematicChanges(readyChanges, true))
            {
                // Both split rules send a change with bRepeat set to otherSystemChanges, so a
                // returned change is not taken into the early set again.
                changeToBeRepeated.bRepeat = true;
                earlySystemChanges.Add(changeToBeRepeated);
            }
        }
        #region common routine
        /// <summary>
        /// simplified algorith for case when we have events with wrong time or without events
        /// </summary>
        /// <param name="matchingStartTime"></param>
        /// <param name="delay"></param>
        /// <param name="earlySystemChanges"></param>
        /// <param name="otherSystemChanges"></param>
        private void SimplifiedSplit(DateTime matchingStartTime, TimeSpan delay, List<ADChangeElem> changes,
        out List<ADChangeElem> earlySystemChanges, out List<ADChangeElem> otherSystemChanges)
        {

            Trace.TraceInformation("\r\nSimplified early split.");
            Trace.TraceInformation("Matching start time- {0}, delay - {1}", matchingStartTime.DateTimeToUtcUnderscoreString(), delay);
            earlySystemChanges = new List<ADChangeElem>();
            otherSystemChanges = new List<ADChangeElem>();
            foreach (var item in changes)
            {
                // A change is early when it is not a repeat and is older than the start time by
                // more than the delay; with start 12:00 and delay 5 minutes, a change at 11:50
                // gives 11:55 < 12:00 and is early, while one at 11:57 gives 12:02 and goes to
                // otherSystemChanges.
                if (!item.bRepeat && matchingStartTime > item.when + delay)
                {
                    earlySystemChanges.Add(item);
                    if (TraceHelper.TraceLevel >= RichTraceLevel.Verbose)
                    {
                        TraceHelper.TraceVerbose("DataChange matches in early backward - " + item.when.DateTimeToUtcUnderscoreString() +
                                                " : " + item.ToLongString());
                    }
                }
                else
                {
                    otherSystemChanges.Add(item);
                }
            }
        }
        #endregion

        #region default behaviour
        /// <summary>
        /// Returns false when no controller statistics exist yet: the domain collection is empty
        /// and either root events are not collected or the root-domain collection is empty too. Any
        /// domain statistics, or root statistics while NeedCollectRootEvents is set, give true.
        /// </summary>
        private static bool NothingProcessedByRootDc(DomainEventStatisticContainer stats)
        {
            var domainStatsLastDateTime = stats.DomainStatistic.Any();
            var rootDomainStatsLastDateTime = stats.RootDomainStatistic.Any();
            var haveRootEvents = stats.NeedCollectRootEvents;

            if (!domainStatsLastDateTime)
            {
                if (haveRootEvents)
                {
                    if (!rootDomainStatsLastDateTime) //not collect records from any dc
                    {
                        Trace.TraceInformation("Nothing by the DCs have been collected yet.");
                        return false;
                    }
                }
                else
                {
                    Trace.TraceInformation("Nothing by the DCs have been collected yet.");
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// Default split algorithm which is looking at the last processed DC event time.
        /// </summary>
        /// <param name="changesIn"></param>
        /// <param name="earlySystemChanges"></param>
        /// <param name="otherSystemChanges"></param>
        private void DefaultTypeSplit(
            IEnumerable<ADChangeElem> changesIn,
            out List<ADChangeElem> earlySystemChanges,
            out List<ADChangeElem> otherSystemChanges)
        {
            Trace.TraceInformation("Storing the described earlier system changes into a File pocket. \r\nEarlyBackward file is used.");

            earlySystemChanges = new List<ADChangeElem>();
            otherSystemChanges = new List<ADChangeElem>();

            // Without any statistics there is no event time to compare against, so every change is
            // passed through to otherSystemChanges and the early set stays empty.
            if (!NothingProcessedByRootDc(_eventStatistic))
            {
                // We do not want to let targetPocket overload with a lot of non correlating change records,
                // The application has not seen any DC events yet that is why we just pass changes to a forward matching without EB.
                otherSystemChanges.AddRange(changesIn);
                return;
            }

            Trace.TraceInformation($"_eventStatistic.NeedCollectRootEvents - {_eventStatistic.NeedCollectRootEvents}");

            DateTime backwardEventEndTime;
            // The cut-off is the smallest LastEventTime across domain controllers, so a change is
            // early only when every controller has reported past it; with controllers at 10:00 and
            // 09:40 the cut-off is 09:40.
            if (_eventStatistic.DomainStatistic.Any())
            {
                backwardEventEndTime = DateTime.MaxValue;
                foreach (var value in _eventStatistic.DomainStatistic.Values)
                {
                    if (value.LastEventTime < backwardEventEndTime)
                        backwardEventEndTime = value.LastEventTime;

                }
                Trace.TraceInformation($"backwardEventEndTime - {backwardEventEndTime}");
            }
            else
            {
                // DateTime.MinValue makes every later comparison against this time false, so no
                // change is early on the domain cut-off alone; this branch is reachable only when
                // root events are collected and root statistics exist.
                backwardEventEndTime = DateTime.MinValue;
                Trace.TraceInformation($"backwardEventEndTime - {backwardEventEndTime}");
            }



            // Without root-domain collection, only the domain cut-off applies: with cut-off 09:40
            // and a 2 minute write delay, a change at 09:37 gives 09:39 < 09:40 and is early, one
            // at 09:39 gives 09:41 and is not.
            if (!_eventStatistic.NeedCollectRootEvents)
            {
                foreach (var item in changesIn)
                {
                    if (!item.bRepeat && backwardEventEndTime >
                        item.when + acsgSettings.SecurityEventWriteDelay)
                    {
                        earlySystemChanges.Add(item);
                        if (TraceHelper.TraceLevel >= RichTraceLevel.Verbose)
                        {
                            TraceHelper.TraceVerbose("DataChange matches in early backward - " + item.when.DateTimeToUtcUnderscoreString() +
                                                    " : " + item.ToLongString());
                        }
                    }
                    else
                    {
                        otherSystemChanges.Add(item);
                    }
                }
            }
            else // _eventStatistic.NeedCollectRootEvents
            {
                DateTime rootDomainBackwardEventEndTime;
                if (_eventStatistic.RootDomainStatistic.Any())
                {
                    // Same minimum as for the domain controllers, taken over the root-domain
                    // controllers; an empty collection yields MinValue.
                    rootDomainBackwardEventEndTime = DateTime.MaxValue;
                    foreach (var value in _eventStatistic.RootDomainStatistic.Values)
                    {
                        if (value.LastEventTime < rootDomainBackwardEventEndTime)
                            rootDomainBackwardEventEndTime = value.LastEventTime;

                    }
                    Trace.TraceInformation($"rootDomainBackwardEventEndTime - {rootDomainBackwardEventEndTime}");
                }
                else
                {
                    rootDomainBackwardEventEndTime = DateTime.MinValue;
                    Trace.TraceInformation($"rootDomainBackwardEventEndTime - {rootDomainBackwardEventEndTime}");
                }

                // The earlier of the two cut-offs; with domain 09:40 and root domain 09:30 it is
                // 09:30, and it applies only to configuration objects below.
                var lastEventCollectionTimeUsedForFiltering =
                    backwardEventEndTime < rootDomainBackwardEventEndTime
                        ? backwardEventEndTime
                        : rootDomainBackwardEventEndTime;


                Trace.TraceInformation($"lastEventCollectionTimeUsedForFiltering - {lastEventCollectionTimeUsedForFiltering}");

                var changes = changesIn;
                foreach (var item in changes)
                {
                    // Repeat changes skip the time test and always go to otherSystemChanges in
                    // this branch.
                    if (item.bRepeat)
                    {
                        otherSystemChanges.Add(item);
                        continue;
                    }

                    // A change to a configuration object is early only when both the domain and
                    // the root-domain controllers have reported events later than its time plus
                    // the write delay.
                    if (DistinguishedNameParser.IsConfigurationObject(item.DistinguishedName))
                    {
                        if (lastEventCollectionTimeUsedForFiltering >
                            item.when + acsgSettings.SecurityEventWriteDelay)
                        {
                            earlySystemChanges.Add(item);
                            if (TraceHelper.TraceLevel >= RichTraceLevel.Verbose)
                            {
                                TraceHelper.TraceVerbose("DataChange matches in early backward - " + item.when.DateTimeToUtcUnderscoreString() +
                                                        " : " + item.ToLongString());
                            }

                        }
                        else
                        {
                            otherSystemChanges.Add(item);
                            if (TraceHelper.TraceLevel >= RichTraceLevel.Debug)
                            {
                                TraceHelper.TraceDebug("DataChange does not match in early backward - " + item.when.DateTimeToUtcUnderscoreString() +
                                                        " : " + item.ToLongString());
                            }
                        }
                    }
                    else // not configuration changes
                    {
                        // Other objects are judged by the domain cut-off alone, so root-domain
                        // progress does not hold them back; if DomainStatistic is empty the
                        // cut-off is MinValue and all of them go to otherSystemChanges.
                        if (backwardEventEndTime > item.when + acsgSettings.SecurityEventWriteDelay)
                        {
                            earlySystemChanges.Add(item);
                            if (TraceHelper.TraceLevel >= RichTraceLevel.Verbose)
                            {
                                TraceHelper.TraceVerbose("DataChange matches in early backward - " + item.when.DateTimeToUtcUnderscoreString() +
                                                        " : " + item.ToLongString());
                            }
                        }
                        else
                        {
                            otherSystemChanges.Add(item);
                            if (TraceHelper.TraceLevel >= RichTraceLevel.Debug)
                            {
                                TraceHelper.TraceDebug("DataChange does not match in early backward - " + item.when.DateTimeToUtcUnderscoreString() +
                                                        " : " + item.ToLongString());
                            }
                        }
                    }
                }
            }
        }
        #endregion
    }
}
