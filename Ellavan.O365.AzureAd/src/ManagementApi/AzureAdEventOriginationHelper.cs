/*
 * Reports whether a property list marks an object as synced from on-premises. That is the case
 * when a property named Resources.CurrentValue_KeepAzureADUserLinked, ignoring case, has a first
 * current value equal to Resources.True.
 */
#region Usings

using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Services;

#endregion

namespace Ellavan.O365.AzureAd.ManagementApi
{
    internal class AzureAdEventOriginationHelper
    {
        public static bool IsSyncedFromOnPrem(IList<MaapiProperty> properties)
        {
            // A null list counts as not synced, and properties with no current values are passed
            // over.
            if (properties == null) return false;
            return properties.FirstOrDefault(predicate: property =>
                property.CurrentValue.Count > 0 &&
                property.Name.EqualsOrdinalIgnoreCase(other: Resources.CurrentValue_KeepAzureADUserLinked) &&
                property.CurrentValue[0].EqualsOrdinalIgnoreCase(other: Resources.True)) != null;
        }
    }
}
