/*
 * Contract building extra property values for an AD object; the change element is optional,
 * default null.
 */
using System.Collections.Generic;

namespace Ellavan.ADA.Common.DBReporting
{
    public interface IAdditionalPropertiesCreator
    {
        IEnumerable<IPropertyValue> CreateAdditionalProperties(ADObject adObject, ADChangeElem adChangeElem = null);
    }
}
