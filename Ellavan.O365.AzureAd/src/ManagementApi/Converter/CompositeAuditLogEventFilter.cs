/*
 * Combines several filters so that an event passes only if every filter accepts it. Checking stops
 * at the first rejection, and an empty set of filters accepts everything.
 */
#region Usings

using System.Collections.Generic;
using System.Linq;
using Ellavan.O365.AzureAd.ManagementApi.Converter;

#endregion

namespace Ellavan.O365.AzureAd.ManagementApi.Converter
{
    public class CompositeAuditLogEventFilter<T> : IAuditLogEventFilter<T> where T : AuditLogEvent
    {
        private readonly ICollection<IAuditLogEventFilter<T>> _eventFilters;

        public CompositeAuditLogEventFilter(IEnumerable<IAuditLogEventFilter<T>> eventFilters)
        {
            // The filters are copied into a new list, so later changes to the source sequence have
            // no effect.
            _eventFilters = new List<IAuditLogEventFilter<T>>(collection: eventFilters);
        }

        public bool Filter(T auditLogEvent)
        {
            return _eventFilters.All(predicate: filter => filter.Filter(auditLogEvent: auditLogEvent));
        }
    }
}
