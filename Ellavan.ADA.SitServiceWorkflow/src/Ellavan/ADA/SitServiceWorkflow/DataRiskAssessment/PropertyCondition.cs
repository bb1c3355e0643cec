/*
 * Base Condition that names one property. The parameterless constructor leaves PropertyName null
 * until it is set, while the other constructor assigns it directly.
 */
namespace Ellavan.ADA.SitServiceWorkflow.DataRiskAssessment
{
    public class PropertyCondition : Condition
    {
        private string _propertyName;

        public PropertyCondition()
        {
        }

        public PropertyCondition(string propertyName)
        {
            PropertyName = propertyName;
        }

        public string PropertyName
        {
            get
            {
                return _propertyName;
            }

            set
            {
                _propertyName = value;
            }
        }
    }
}
