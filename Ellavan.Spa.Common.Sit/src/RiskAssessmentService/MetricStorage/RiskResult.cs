/*
 * Holds one named risk metric (its value, maximum and collection time) as a data contract. Results
 * are built empty from a name or copied from another result, and are the unit that is summed and
 * uploaded.
 */
using System;
using System.Runtime.Serialization;

using Ellavan.Spa.Common.Sit.Deprecated.Common;

namespace Ellavan.Spa.Common.Sit.RiskAssessmentService.MetricStorage
{
    [DataContract]
    public class RiskResult
    {
        private string m_name;
        private int m_value;
        private int m_maxValue;
        private DateTime m_collectionTime;

        /// <summary>
        /// A new result starts at zero value, zero maximum and DateTime.MinValue, so the aggregator
        /// can add sums into it and keep the latest time from a neutral start.
        /// </summary>
        public RiskResult(string name)
        {
            m_name = name;
            m_value = 0;
            m_maxValue = 0;
            m_collectionTime = DateTime.MinValue;
        }

        /// <summary>
        /// Copies through the public properties, so a source with a null name gives a copy whose
        /// name is an empty string.
        /// </summary>
        public RiskResult(RiskResult risk)
        {
            m_name = risk.Name;
            m_value = risk.Value;
            m_maxValue = risk.MaxValue;
            m_collectionTime = risk.CollectionTime < DateTime.MinValue ? DateTime.MinValue : risk.CollectionTime;
        }

        [DataMember]
        public string Name
        {
            // A null name reads as an empty string, so Name can be used as a dictionary key, as
            // the aggregator does, without passing null.
            get { return m_name ?? string.Empty; }
            set { m_name = value; }
        }

        [DataMember]
        public int Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        [DataMember]
        public int MaxValue
        {
            get { return m_maxValue; }
            set { m_maxValue = value; }
        }

        [DataMember]
        public DateTime CollectionTime
        {
            get { return m_collectionTime; }
            set { m_collectionTime = value; }
        }
    }
}
