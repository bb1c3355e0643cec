/*
 * Keeps omit lists of type TOmitList per host item key, with update and remove by key.
 */
using Ellavan.Spa.Common.Core.Configurations;

namespace Ellavan.O365.Spa.Core.DataClassification
{
    public interface IOmitHolder<TOmitList>
    {
        void UpdateOmits(TOmitList omits, HostItemKey itemKey);
        void RemoveOmits(HostItemKey itemKey);
    }
}
