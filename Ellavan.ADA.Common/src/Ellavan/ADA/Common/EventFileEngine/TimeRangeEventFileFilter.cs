/*
 * Filter that accepts an event file by testing its StartDT to EndDT span against a fixed time
 * window.
 */
using System;

using Ellavan.Common.Services.Time;

namespace Ellavan.ADA.Common.EventFileEngine
{
    public class TimeRangeEventFileFilter : IFilter<EllaVanEventFile>
    {
        private DateTime m_from;
        private DateTime m_to;

        public TimeRangeEventFileFilter(DateTime from, DateTime to)
        {
            From = from;
            To = to;
        }

        public DateTime From
        {
            get => this.m_from;
            private set => this.m_from = value;
        }

        public DateTime To
        {
            get => this.m_to;
            private set => this.m_to = value;
        }

        public bool Filter(EllaVanEventFile obj)
        {
            // From and To are set once in the constructor, and DateTimeFunctions.IsInRange decides
            // the result.
            return DateTimeFunctions.IsInRange(this.From, this.To, obj.StartDT, obj.EndDT);
        }
    }
}
