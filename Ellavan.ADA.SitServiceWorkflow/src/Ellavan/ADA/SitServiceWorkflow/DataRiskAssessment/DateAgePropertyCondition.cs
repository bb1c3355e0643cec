/*
 * Describes a date property test by an operator and an age in whole days; AgeDays defaults to 0
 * and accepts any int, negatives included, with no check.
 */
using System.Xml.Serialization;
using System.Linq.Expressions;

namespace Ellavan.ADA.SitServiceWorkflow.DataRiskAssessment
{
    public class DateAgePropertyCondition : PropertyCondition
    {
        DateAgeOperator _operator;

        public DateAgeOperator Operator
        {
            get { return _operator; }
            set { _operator = value; }
        }

        int _ageDays;

        public int AgeDays
        {
            get { return _ageDays; }
            set { _ageDays = value; }
        }
    }
}
