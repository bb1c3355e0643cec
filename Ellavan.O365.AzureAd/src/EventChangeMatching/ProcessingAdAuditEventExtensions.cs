// Lost from the tree; written from its caller (AdEventMatcher): of the matching audit records,
// one per actor (the first), so that an actor who changed the object twice yields one change.
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.AzureAd.ManagementApi.Storage;

namespace Ellavan.O365.AzureAd.EventChangeMatching
{
    internal static class ProcessingAdAuditEventExtensions
    {
        public static IEnumerable<ProcessingAdAuditEvent> GetUniqueByActor(this IEnumerable<ProcessingAdAuditEvent> events)
        {
            var actors = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            return events.Where(e => actors.Add(e.Event.Actor.AccountIdentity ?? string.Empty)).ToList();
        }
    }
}
