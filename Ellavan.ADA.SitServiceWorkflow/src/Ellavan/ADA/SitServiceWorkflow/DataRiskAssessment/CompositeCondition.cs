/*
 * Groups child conditions under one CompositeOperator, and since a child can itself be a
 * CompositeCondition, conditions nest into trees.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Linq.Expressions;

namespace Ellavan.ADA.SitServiceWorkflow.DataRiskAssessment
{
    public class CompositeCondition : Condition
    {
        CompositeOperator _compositeOperator;

        public CompositeOperator CompositeOperator
        {
            get { return _compositeOperator; }
            set { _compositeOperator = value; }
        }

        /// <summary>
        /// Starts as an empty list so children can be added right after construction; the setter
        /// accepts any list, null included.
        /// </summary>
        List<Condition> _conditionsList = new List<Condition>();

        public List<Condition> ConditionsList
        {
            get { return _conditionsList; }
            set { _conditionsList = value; }
        }

        /// <summary>
        /// XmlSerializer needs this parameterless constructor; it leaves CompositeOperator at the
        /// enum's default value.
        /// </summary>
        public CompositeCondition()
        {
        }

        public CompositeCondition(CompositeOperator compositeOperator)
        {
            CompositeOperator = compositeOperator;
        }
    }
}
