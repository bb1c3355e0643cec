/*
 * Moves Exchange admin audit log changes out of a mixed list. Flagged elements are removed from
 * the caller's list in place and returned in reverse order. Walking backwards keeps RemoveAt from
 * shifting indexes not yet visited.
 */
using System.Collections.Generic;

namespace Ellavan.ADA.Exchange
{
    internal static class ExchangeChangeExtractor
    {
        internal static IList<Ellavan.ADA.Common.ADChangeElem> RemoveExchangeElements(IList<Ellavan.ADA.Common.ADChangeElem> events)
        {
            var aalEvents = new List<Ellavan.ADA.Common.ADChangeElem>();

            for (var i = events.Count - 1; i >= 0; i--)
            {
                if (events[i].bIsExchangeAAL)
                {
                    aalEvents.Add(events[i]);
                    events.RemoveAt(i);
                }
            }

            return aalEvents;
        }
    }
}
