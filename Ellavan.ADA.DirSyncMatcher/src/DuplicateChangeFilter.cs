/*
 * Recognises a change that repeats records already seen for the same object, and removes the
 * repeated details from the incoming change. Matches defers to the IChangeMatchRule.
 * MatchesAgainst first keeps the cached records with the same object GUID and time. It then
 * removes from mod.arrDetails each detail the rule pairs with one of those records, and returns
 * true once no details remain. The incoming change can lose details even when the result is false.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Utils;
using Ellavan.ADA.DirSyncMatcher.ChangesServices;

internal sealed class DuplicateChangeFilter : IChangeFilter
{
    public DuplicateChangeFilter(IChangeMatchRule adds, TimeSpan matchInterval)
    {
        matcher = adds;
        matchInterval_ = matchInterval;
    }

    static readonly IChangeAccountsComparer chacomparer = new EmptyConditionsComparer();

    public bool Matches(ADChangeElem mod)
    {
        return matcher.Matches(mod);
    }

    public bool MatchesAgainst(ADChangeElem mod, IEnumerable<ADChangeElem> cachedEventRecords)
    {
        //collect events for the same object that happened at the same time
        List<ADChangeElem> matchedEvents = new List<ADChangeElem>();
        foreach (ADChangeElem eventRecord in cachedEventRecords)
        {
            if (!mod.strObjectGuid.Equals(eventRecord.strObjectGuid, StringComparison.OrdinalIgnoreCase))
                continue;
            if (eventRecord.ctChangeType == ChangeType.Added)
            {
                // Added records are compared through DateTimeUtils.CompareTimes, with
                // matchInterval cut to whole seconds (a 2.9 s interval passes 2). Every other
                // change type needs the same instant in UTC.
                if (!DateTimeUtils.CompareTimes(mod.when, eventRecord.when, (int)matchInterval_.TotalSeconds))
                    continue;
            }
            else if (mod.when.ToUniversalTime() != eventRecord.when.ToUniversalTime())
            {
                continue;
            }
            // The check reads only mod.hWhoChanged, so within one call it keeps either all
            // time-matched records or none of them.
            if (!chacomparer.CompareConditions(mod.hWhoChanged))
                matchedEvents.Add(eventRecord);
        }
        if (matchedEvents.Count == 0)
            return false;

        // Only details the rule accepts can be removed, so any other detail keeps mod from ever
        // reaching an empty list here.
        List<ADChangeDetails> candidates = mod.arrDetails.Cast<ADChangeDetails>().Where(matcher.MatchesDetails).ToList();
        if (candidates.Count == 0)
            return false;

        foreach (ADChangeElem eventRecord in matchedEvents)
        {
            List<ADChangeDetails> matchedDetails = new List<ADChangeDetails>();
            foreach (ADChangeDetails details in candidates)
            {
                if (matcher.MatchesDetailsAgainst(details, eventRecord))
                    matchedDetails.Add(details);
            }
            if (matchedDetails.Count > 0)
                Trace.TraceInformation(StringResources.GetString(-1000456337), mod.ToString(), matchedDetails.Count, eventRecord);
            foreach (ADChangeDetails details in matchedDetails)
            {
                Trace.TraceInformation(string.Format(StringResources.GetString(-1000464726), details));
                // Removal walks matchedDetails, a separate list, so no enumeration over
                // mod.arrDetails is open while it shrinks.
                mod.arrDetails.Remove(details);
            }
            // Returns as soon as every detail is gone, so later matched records are not examined.
            if (mod.arrDetails.Count == 0)
            {
                Trace.TraceInformation(StringResources.GetString(-1000464741), mod.strObjectGuid);
                return true;
            }
        }
        return false;
    }

    readonly IChangeMatchRule matcher;
    readonly TimeSpan matchInterval_;
}
