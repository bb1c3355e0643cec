/*
 * Decides whether two events are equal by comparing their ids, type, managed object, target and
 * parameter sequence. It hashes the same fields so that equal events get equal hash codes, which
 * lets the comparer key a dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.SQLA.Common.ErrorReporting.Common;

internal sealed class EventEqualityComparer : EqualityComparer<Event>
{
    public override bool Equals(Event x, Event y)
    {
        if (x == null && y == null)
            return true;

        if (x == null || y == null)
            return false;

        if (x.LorveraEventId != y.LorveraEventId)
            return false;

        if (x.SqlaEventId != y.SqlaEventId)
            return false;

        if (x.Type != y.Type)
            return false;

        if (!string.Equals(x.ManagedObject, y.ManagedObject))
            return false;

        if (!string.Equals(x.Target, y.Target))
            return false;

        // Two events that both lack parameters count as equal. One null and one non-null parameter
        // list do not.
        if (x.Parameters == null && y.Parameters == null)
            return true;

        if (x.Parameters == null || y.Parameters == null)
            return false;

        if (!x.Parameters.SequenceEqual(y.Parameters))
            return false;

        return true;
    }

    public override int GetHashCode(Event obj)
    {
        if (obj == null)
            return 0;
        var collection = obj.Parameters ?? Enumerable.Empty<string>();
        // XOR ignores order, so ["a","b"] and ["b","a"] hash the same. SequenceEqual still tells
        // them apart.
        int parametersHash = collection.Aggregate(0, (current, item) => current ^ item.GetHashCode());
        // Null and empty strings both add 0, and equal strings always hash alike, so the hash
        // stays consistent with Equals.
        return (int)obj.LorveraEventId ^ (int)obj.SqlaEventId ^ (int)obj.Type ^ (String.IsNullOrEmpty(obj.ManagedObject) ? 0 : obj.ManagedObject.GetHashCode())
            ^ (String.IsNullOrEmpty(obj.Target) ? 0 : obj.Target.GetHashCode()) ^ parametersHash;
    }
}
