/*
 * Holds two sets of integer event codes, one for events to exclude and one for events not to
 * report, and copies them when cloned. Both properties expose the live sets, so callers change the
 * filter by adding to or removing from those sets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Ellavan.Spa.Common.Core.Health
{
    public class ExcludeEventsFilter : ICloneable<ExcludeEventsFilter>
    {
        public HashSet<int> ExcludeEvents
        {
            get { return _excludeEvents; }
        }

        public HashSet<int> NotReportedEvents
        {
            get { return _notReportedEvents; }
        }

        public ExcludeEventsFilter()
        {
            _excludeEvents = new HashSet<int>();
            _notReportedEvents = new HashSet<int>();
        }

        public ExcludeEventsFilter(ExcludeEventsFilter other)
        {
            if (other == null)
                throw new ArgumentNullException("other");
            // The copy's sets come from Clone with CreateNoCopy on the source's sets instead of
            // taking the source's references.
            _excludeEvents = other.ExcludeEvents.Clone(CreateStrategy.CreateNoCopy);
            _notReportedEvents = other.NotReportedEvents.Clone(CreateStrategy.CreateNoCopy);
        }

        public ExcludeEventsFilter Clone()
        {
            return new ExcludeEventsFilter(this);
        }

        private readonly HashSet<int> _excludeEvents;
        private readonly HashSet<int> _notReportedEvents;
    }
}
