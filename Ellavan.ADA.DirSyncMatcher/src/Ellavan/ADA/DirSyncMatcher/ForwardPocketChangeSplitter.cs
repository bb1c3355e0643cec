/*
 * Runs forward matching on a batch of changes and then sorts the problematic ones in the matched
 * result into three places. The matcher's output becomes readyChanges. Each change the
 * problematic-change splitter returns from it is tested against a time window built from
 * ForwardMatchingTime and the matching start time. Changes the window rejects go to
 * ownSystemChanges; accepted ones whose hWhoChanged satisfies the account comparer for the scope
 * are added to readyChanges, and the rest go to otherSystemChanges. The input list is not cleared
 * here.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.DirSyncMatcher.ChangesServices;
using Ellavan.ADA.DirSyncMatcher.Pockets;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Time;

namespace Ellavan.ADA.DirSyncMatcher
{
    public class ForwardPocketChangeSplitter : IPocketChangesSplitter
    {
        private readonly ActiveDirectoryCommonSettings _settings;
        private readonly AdCollectorSettings acsgSettings;
        private readonly Repository _repository;
        private readonly CollectorSettings _collectorSettings;
        private readonly ILogger _logger;
        private readonly IChangeEventMatcher _changeForwardEventMatcher;

        public ForwardPocketChangeSplitter(
            CollectorSettings collectorSettings,
            ActiveDirectoryCommonSettings settings,
            AdCollectorSettings adCollectorSettings,
            Repository repository,
            ILogger logger,
            IChangeEventMatcher changeForwardEventMatcher)
        {
            _collectorSettings = collectorSettings;
            _settings = settings;
            acsgSettings = adCollectorSettings;
            _repository = repository;

            _changeForwardEventMatcher = changeForwardEventMatcher;
            _logger = logger;
        }

        public void Split(DateTime matchingStartTime, List<ADChangeElem> changes,
            out List<ADChangeElem> ownSystemChanges,
            out List<ADChangeElem> otherSystemChanges,
            out List<ADChangeElem> readyChanges
            )
        {
            otherSystemChanges = new List<ADChangeElem>();
            ownSystemChanges = new List<ADChangeElem>();
            var data = changes;
            readyChanges = data;
            // readyChanges is the list returned by the matcher; changes accepted in the loop below
            // are added to this same list.
            readyChanges = _changeForwardEventMatcher.Match(data);

            Trace.TraceInformation("Forward matching has {0} a result changes.", readyChanges.Count);

            // Window filter over ForwardMatchingTime anchored at matchingStartTime; its Filter
            // result decides whether a problematic change stays in this pass or is handed back as
            // ownSystemChanges.
            var matchingInterval = new TimeWindowFilter(
                acsgSettings.ForwardMatchingTime,
                matchingStartTime,
                false);

            var problematicChangesSplitter = new ProblematicChangesSplitter(_settings.ScopeSettings.Name);

            // The comparer is created for the current scope name and checks the account that made
            // each change.
            var compareObject = ComputerAccountComparerFactory.CreateExchangeAccountComparer(_settings.ScopeSettings.Name);

            foreach (var changeToBeRepeated in problematicChangesSplitter.GetProblematicChanges(readyChanges, true))
            {
                if (matchingInterval.Filter(changeToBeRepeated))
                {
                    // Only changes inside the window are tested against the comparer; a failed
                    // test sends the change to otherSystemChanges rather than back to
                    // ownSystemChanges.
                    if (compareObject.CompareConditions(changeToBeRepeated.hWhoChanged))
                    {
                        if (TraceHelper.TraceLevel >= RichTraceLevel.Verbose)
                        {
                            TraceHelper.TraceVerbose(
                                "DataChange matches in forward. Matching start time - " + matchingStartTime.DateTimeToUtcUnderscoreString() +
                                ", time difference = " + $"Time: Kind={changeToBeRepeated.when.Kind}, Utc={changeToBeRepeated.when.DateTimeToUnderscoreString()}. It is okay if Kind=Local, elsewhere means problem with time." +
                                $" Value of MatchingTime is {acsgSettings.ForwardMatchingTime}. " + "Change representation - " +
                                changeToBeRepeated.ToLongString());
                        }

                        readyChanges.Add(changeToBeRepeated);
                    }
                    else
                    {
                        otherSystemChanges.Add(changeToBeRepeated);
                    }
                }
                else
                {
                    ownSystemChanges.Add(changeToBeRepeated);
                }
            }
        }
    }
}
