/*
 * Returns true only when the IChangeFilter accepts a change and also matches it against the stored
 * records for that change's key, which come from an IDataMap. The records for the last key found
 * are copied into a list and reused while calls keep the same key.
 */
using System;
using System.Collections.Generic;
using Ellavan.Common.Services;
using Ellavan.ADA.Common;

internal sealed class CachedChangeFilter<T1> : IFilter<ADChangeElem>
{
    public CachedChangeFilter(IChangeFilter matcher, IDataMap<T1, ADChangeElem> dataMap, Func<ADChangeElem, T1> getKeyDelegate_)
    {
        this.matcher = matcher;
        this.dataMap = dataMap;
        this.getKeyDelegate_ = getKeyDelegate_;
    }

    public bool Filter(ADChangeElem adAccMod)
    {
        if (matcher.Matches(adAccMod))
        {
            T1 objectGuid = getKeyDelegate_(adAccMod);
            if (objectGuid.Equals(cachedKey))
            {
                return matcher.MatchesAgainst(adAccMod, cachedEvents);
            }
            else if (dataMap.TryGetData(objectGuid, out var cachedEventRecords))
            {
                // The cache is replaced only when the map has the key. On a miss, the old key and
                // list stay and the method returns false.
                cachedKey = objectGuid;
                this.cachedEvents.Clear();
                this.cachedEvents.AddRange(cachedEventRecords);
                return matcher.MatchesAgainst(adAccMod, cachedEventRecords);
            }
        }
        return false;
    }

    private readonly IChangeFilter matcher;
    readonly IDataMap<T1, ADChangeElem> dataMap;
    T1 cachedKey;
    List<ADChangeElem> cachedEvents = new List<ADChangeElem>();
    private readonly Func<ADChangeElem, T1> getKeyDelegate_;
}
