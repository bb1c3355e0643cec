/*
 * Satisfies IAdditionalPropertiesCreator with no properties: every call returns a new empty list
 * and ignores both arguments.
 */
using System.Collections.Generic;

namespace Ellavan.ADA.Common.DBReporting
{
    public class AdditionalPropertiesCreatorStub : IAdditionalPropertiesCreator
    {
        public IEnumerable<IPropertyValue> CreateAdditionalProperties(ADObject adObject, ADChangeElem adChangeElem = null)
        {
            return new List<IPropertyValue>();
        }
    }
}
