/*
 * Pairs a property name with a StringOperator and an optional text value. The only constructor
 * requires both the name and the operator.
 */
namespace Ellavan.ADA.SitServiceWorkflow.DataRiskAssessment
{
    public class StringPropertyCondition : PropertyCondition
    {
        private StringOperator _stringOperator;
        private string _propertyValue;

        /// <summary>
        /// propertyValue defaults to null. GetEmptySecurityGroupCalculation relies on this when it
        /// builds its Empty test from a name and operator only.
        /// </summary>
        public StringPropertyCondition(string propertyName, StringOperator stringOperator, string propertyValue = null)
            : base(propertyName)
        {
            this.StringOperator = stringOperator;
            this.PropertyValue = propertyValue;
        }

        public StringOperator StringOperator
        {
            get
            {
                return _stringOperator;
            }

            set
            {
                _stringOperator = value;
            }
        }
        
        public string PropertyValue
        {
            get
            {
                return _propertyValue;
            }

            set
            {
                _propertyValue = value;
            }
        }
    }
}
