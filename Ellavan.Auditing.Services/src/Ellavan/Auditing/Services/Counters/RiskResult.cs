/*
 * Holds one risk counter: its name, its current value, its maximum value and the time it was
 * collected.
 */
using System;

namespace Ellavan.Auditing.Services.Counters
{
    public class RiskResult
    {
        public RiskResult()
        {
        }

        /// <summary>
        /// Copies all four properties from risk. A null risk throws NullReferenceException.
        /// </summary>
        public RiskResult(RiskResult risk)
        {
            Name = risk.Name;
            Value = risk.Value;
            MaxValue = risk.MaxValue;
            CollectionTime = risk.CollectionTime;
        }

        /// <summary>
        /// A new instance has Name set to an empty string, not null, and CollectionTime set to
        /// DateTime.MinValue.
        /// </summary>
        string _Name = string.Empty;

        int _Value;

        int _MaxValue;

        DateTime _CollectionTime = DateTime.MinValue;
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public int Value
        {
            get { return _Value; }
            set { _Value = value; }
        }

        public int MaxValue
        {
            get { return _MaxValue; }
            set { _MaxValue = value; }
        }

        public DateTime CollectionTime
        {
            get { return _CollectionTime; }
            set { _CollectionTime = value; }
        }
    }
}
