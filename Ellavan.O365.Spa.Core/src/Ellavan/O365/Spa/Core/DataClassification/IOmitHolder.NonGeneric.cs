/*
 * Contract for updating or removing the set of omit strings kept for each host item key.
 */
using System.Collections.Generic;
using Ellavan.Spa.Common.Core.Configurations;

namespace Ellavan.O365.Spa.Core.DataClassification
{
    public interface IOmitHolder
    {
        void UpdateOmits(HashSet<string> omits, HostItemKey itemKey);
        void RemoveOmits(HostItemKey itemKey); 
    }
}
