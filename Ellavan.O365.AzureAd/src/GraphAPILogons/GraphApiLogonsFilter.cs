/*
 * Decides whether a converted logon event is dropped (true) or kept (false). A successful event is
 * kept only when success filtering is on, and then dropped only if the optional DCA filter rejects
 * it. A failed event is kept only when failure filtering is on and no configured rule matches it.
 * Rule properties are looked up on GraphApiLogonEvent by name, ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Ellavan.Auditing.Services;

namespace Ellavan.O365.AzureAd.GraphApiLogons
{
    public class GraphApiLogonsFilter
    {
        private readonly bool _filterSuccess = false;

        private readonly bool _filterFail = false;

        private readonly LogonEventFiltering _filter = null;

        private readonly Dictionary<string, PropertyInfo> _props = new Dictionary<string, PropertyInfo>();

        private readonly IFilter<GraphApiLogonEvent> _dcaFilter;

        public GraphApiLogonsFilter(bool filterSuccess, bool filterFail, LogonEventFiltering filter, IFilter<GraphApiLogonEvent> dcaFilter = null)
        {
            _filterSuccess = filterSuccess;
            _filterFail    = filterFail;
            _filter        = filter;

            // A rule property name resolves to the event property whatever its casing, e.g.
            // "ipaddress" finds IpAddress.
            _props = typeof(GraphApiLogonEvent)
                 .GetProperties()
                 .ToDictionary(e => e.Name, StringComparer.OrdinalIgnoreCase);

            _dcaFilter = dcaFilter;
        }

        public bool Filter(GraphApiLogonEvent evt)
        {
            if (_filterSuccess && evt.LoginStatusSuccess)
            {
                // filtered successes
                return FilterDCA(evt);
            }

            // Cases: filterFail off, so true; success event with filterSuccess off, so true;
            // failed event with filterFail on, so the result of the rule check.
            return !_filterFail || evt.LoginStatusSuccess || FilterEventInternal(evt);
        }

        /// <summary>
        /// Returns true on the first rule whose properties all match. Names the event lacks are
        /// skipped but still counted in Count, so such a rule never matches. A rule with no
        /// properties matches every event (0 == 0).
        /// </summary>
        private bool FilterEventInternal(GraphApiLogonEvent e)
        {
            foreach (var eventFilter in _filter.EventFilters)
            {
                var matched = 0;
                foreach (var filterProperty in eventFilter.FilteredProperties)
                {
                    // skip all filter properties which are not presented in GraphApiLogonEvent
                    if (string.IsNullOrEmpty(filterProperty.Name) || !_props.TryGetValue(filterProperty.Name, out var property))
                    {
                        continue;
                    }

                    var eventVal = property.GetValue(e);
                    // Ordinal, case-sensitive string comparison against ToString(), so boolean
                    // properties compare as "True" or "False". A null event value never matches.
                    if (eventVal != null && filterProperty.Value.Equals(eventVal.ToString()))
                    {
                        matched++;
                    }
                }

                if (matched == eventFilter.FilteredProperties.Count)
                {
                    return true;
                }
            }

            return false;
        }

        private bool FilterDCA(GraphApiLogonEvent e)
        {
            // With no DCA filter, successful events are never dropped on this path.
            return (_dcaFilter != null) && _dcaFilter.Filter(e);
        }
    }
}
