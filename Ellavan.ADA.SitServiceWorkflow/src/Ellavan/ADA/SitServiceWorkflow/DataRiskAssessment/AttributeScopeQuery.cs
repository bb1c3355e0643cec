/*
 * Holds a serializable query that pairs a property name with a Condition tree, plus an Expanded
 * flag and a second condition for expanded objects. The XmlInclude list lets XmlSerializer handle
 * the listed Condition subclasses through these Condition-typed properties.
 */
using System;
using System.Xml.Serialization;
using System.Linq.Expressions;

namespace Ellavan.ADA.SitServiceWorkflow.DataRiskAssessment
{
    [Serializable]
    [XmlInclude(typeof(IntPropertyCondition))]
    [XmlInclude(typeof(StringPropertyCondition))]
    [XmlInclude(typeof(CompositeCondition))]
    [XmlInclude(typeof(DateAgePropertyCondition))]
    public class AttributeScopeQuery
    {
        string _propertyName;

        public string PropertyName
        {
            get { return _propertyName; }
            set { _propertyName = value; }
        }

        Condition _condition;

        public Condition Condition
        {
            get { return _condition; }
            set { _condition = value; }
        }

        public bool Expanded { get; set; }

        public Condition ExpandedObjectsCondition { get; set; }
    }
}
