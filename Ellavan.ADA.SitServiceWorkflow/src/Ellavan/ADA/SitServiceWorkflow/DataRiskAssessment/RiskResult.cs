/*
 * Holds one named risk measurement: a Value against a MaxValue, plus the time it was collected.
 * Nothing ties Value to MaxValue. Defaults are an empty name, zeros and DateTime.MinValue.
 */
namespace Ellavan.ADA.SitServiceWorkflow.DataRiskAssessment
{
    using System;

    public class RiskResult
    {
        private string _name = string.Empty;
        private int _value;
        private int _maxValue;
        private DateTime _collectionTime = DateTime.MinValue;

        public RiskResult()
        {
        }

        /// <summary>
        /// Copies all four properties from risk. A null argument throws NullReferenceException on
        /// the first read.
        /// </summary>
        public RiskResult(RiskResult risk)
        {
            this.Name = risk.Name;
            this.Value = risk.Value;
            this.MaxValue = risk.MaxValue;
            this.CollectionTime = risk.CollectionTime;
        }

        public string Name
        {
            get
            {
                return this._name;
            }

            set
            {
                this._name = value;
            }
        }

        public int Value
        {
            get
            {
                return this._value;
            }

            set
            {
                this._value = value;
            }
        }

        public int MaxValue
        {
            get
            {
                return this._maxValue;
            }

            set
            {
                this._maxValue = value;
            }
        }

        public DateTime CollectionTime
        {
            get
            {
                return this._collectionTime;
            }

            set
            {
                this._collectionTime = value;
            }
        }
    }
}
