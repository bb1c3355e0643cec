/*
 * Builds an ItemTenantInfo from a tenant name and a host item key.
 */
using Ellavan.Spa.Common.Core.Configurations;

namespace Ellavan.O365.Spa.Core.DataClassification.Model
{
    public interface ITenantInfoFactory
    {
        ItemTenantInfo Create(string tenant, HostItemKey itemKey);
    }   
}
