/*
 * Holds one time window of sign-in logs to collect: an identifier, start and end, a retry count
 * and a float flag. The Start and End setters convert every assigned value to UTC. The constructor
 * writes DateTime.MinValue straight into the backing properties, so the initial bounds are not
 * converted.
 */
using System;

namespace Ellavan.O365.AzureAd.GraphApiLogons.Collector
{
    public class GraphApiCollectInterval
    {
        private Guid id;
        private int tryCount;
        private bool isFloat;

        public GraphApiCollectInterval()
          : base()
        {
            this.id = Guid.NewGuid();
            this._start = DateTime.MinValue;
            this._end = DateTime.MinValue;
        }

        public Guid Id
        {
            get => this.id;
            set => this.id = value;
        }

        private DateTime _start { get; set; }

        /// <summary>Start of collect interval</summary>
        public DateTime Start
        {
            get => this._start;
            // ToUniversalTime treats a value of Unspecified kind as local time, so such a value is
            // shifted by the local offset when it is stored.
            set => this._start = value.ToUniversalTime();
        }

        private DateTime _end { get; set; }

        /// <summary>End of collect interval</summary>
        public DateTime End
        {
            get => this._end;
            set => this._end = value.ToUniversalTime();
        }

        public int TryCount
        {
            get => this.tryCount;
            set => this.tryCount = value;
        }

        public bool IsFloat
        {
            get => this.isFloat;
            set => this.isFloat = value;
        }

        /// <summary>
        /// Writes the id as 32 hex digits without hyphens, both bounds in sortable "s" form, then
        /// the try count in parentheses and the float flag.
        /// </summary>
        public override string ToString() => string.Format("{0} {1}-{2}({3}) float is {4}", (object)this.Id.ToString("N"), (object)this.Start.ToString("s"), (object)this.End.ToString("s"), (object)this.TryCount, (object)this.IsFloat);
    }
}
