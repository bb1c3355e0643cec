using System.Collections.Generic;
using Ellavan.O365.AzureAdAuditDataModel;

namespace Ellavan.O365.AzureAd.DiffQuery.ChangesProcessors.ComplexPropertiesHandling
{
    /// <summary>
    /// DiffQuery feed provides some complex properties related to the change as a single unstructured piece of json text.
    /// The class translates such text to the <see cref="AzureAdChangeDetail" /> in specified cases. Otherwise it
    /// returns the same <see cref="AzureAdChangeDetail"/>.
    /// The cases are recognized by the <see cref="DiffQueryCommonChange.PropertyName"/>, and the <see cref="PropertyName"/> of the implementation
    /// </summary>
    internal interface IComplexPropertyProcessor
    {
        /// <summary>
        /// Complex property name e.g. 'pwdChangeDetails'
        /// </summary>
        string PropertyName { get; }
        /// <summary>
        /// Returns the same detail unchanged when the property name does not match. When it does
        /// match, one detail can expand into several.
        /// </summary>
        IEnumerable<AzureAdChangeDetail> HandleProperty(AzureAdChangeDetail detail);
    }
}
