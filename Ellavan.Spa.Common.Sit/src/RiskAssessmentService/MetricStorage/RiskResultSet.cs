/*
 * Wraps a list of RiskResult as a data contract. The list constructor keeps the given list
 * reference itself rather than a copy.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Ellavan.Spa.Common.Sit.RiskAssessmentService.MetricStorage
{
    [DataContract]
    internal class RiskResultSet
    {
        private IList<RiskResult> m_risks;

        public RiskResultSet()
        {
            m_risks = new List<RiskResult>();
        }
        
        public RiskResultSet(IList<RiskResult> risks)
        {
            m_risks = risks;
        }

        [DataMember]
        public IList<RiskResult> Risks
        {
            // A null list reads as a new empty list each time, so items added to that returned
            // list are not kept in the set.
            get { return m_risks ?? new List<RiskResult>(); }
            set { m_risks = value; }
        }
    }
}
