/*
 * Defines the serializable description of a calculation and the record of its result. A
 * Calculation names itself and attaches a Condition tree and an optional AttributeScopeQuery. A
 * CalculationResult carries an integer result with its name, total-calculation name and collection
 * time. Neither type validates or computes anything; both only hold state.
 */
using System;
using Ellavan.ADA.Common;
using System.Xml.Serialization;
using Ellavan.Common;

namespace Ellavan.ADA.SitServiceWorkflow.DataRiskAssessment
{
    [Serializable]
    [XmlInclude(typeof(StringPropertyCondition))]
    [XmlInclude(typeof(IntPropertyCondition))]
    [XmlInclude(typeof(DateAgePropertyCondition))]
    [XmlInclude(typeof(CompositeCondition))]
    [XmlInclude(typeof(EmptyPrimaryMembershipCondition))]
    public class Calculation
    {
        string _friendlyName = string.Empty;

        public string FriendlyName
        {
            get { return _friendlyName; }
            set { _friendlyName = value; }
        }

        string _name = string.Empty;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Unlike Name and FriendlyName, this field starts as null, while CalculationResult's field
        /// of the same name starts as an empty string.
        /// </summary>
        string _totalCalculationName;

        public string TotalCalculationName
        {
            get { return _totalCalculationName; }
            set { _totalCalculationName = value; }
        }

        Condition _condition;

        public Condition Condition
        {
            get { return _condition; }
            set { _condition = value; }
        }

        AttributeScopeQuery _attributeScopeQuery;

        public AttributeScopeQuery AttributeScopeQuery
        {
            get { return _attributeScopeQuery; }
            set { _attributeScopeQuery = value; }
        }
    }

    public class CalculationResult
    {
        string _name = string.Empty;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        int _result;

        public int Result
        {
            get { return _result; }
            set { _result = value; }
        }

        string _totalCalculationName = string.Empty;

        public string TotalCalculationName
        {
            get { return _totalCalculationName; }
            set { _totalCalculationName = value; }
        }

        /// <summary>
        /// Stays DateTime.MinValue until a time is assigned.
        /// </summary>
        DateTime _collectionTime = DateTime.MinValue;

        public DateTime CollectionTime
        {
            get { return _collectionTime; }
            set { _collectionTime = value; }
        }
    }
}
