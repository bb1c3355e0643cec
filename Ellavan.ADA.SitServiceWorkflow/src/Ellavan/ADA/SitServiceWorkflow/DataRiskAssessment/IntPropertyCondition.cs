/*
 * Pairs the inherited property name with an integer and an IntOperator such as Equals, NotEquals,
 * HaveFlag or NotHaveFlag. The class only stores these three values and holds no logic to apply
 * them.
 */
namespace Ellavan.ADA.SitServiceWorkflow.DataRiskAssessment
{
    public class IntPropertyCondition : PropertyCondition
    {
        private IntOperator _intOperator;
        private int _propertyValue;

        public IntOperator IntOperator
        {
            get
            {
                return _intOperator;
            }

            set
            {
                _intOperator = value;
            }
        }
        
        public int PropertyValue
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
