/*
 * Builds an ItemTenantInfo from a tenant string and the endpoint configured for the item, or
 * returns null when either part cannot be resolved.
 */
using System;
using Ellavan.O365.Spa.Core.Common;
using Ellavan.O365.Spa.Core.Services;
using Ellavan.Spa.Common.Core.Configurations;

namespace Ellavan.O365.Spa.Core.DataClassification.Model
{
    public class TenantInfoFactory : ITenantInfoFactory
    {
        public ItemTenantInfo Create(string tenant, HostItemKey itemKey)
        {
            // ReSharper disable once RedundantAssignment
            string tenantHostname = null, domain = null;
            // ItemId must be a GUID string, or this throws; the domain is the endpoint's
            // SharePoint domain, null when no endpoint is configured.
            var endpoint = ServiceHelper.GetEndpointConfig(new Guid(itemKey.ItemId))?.SharepointDomain;
            var tenantName = RequestHelper.GetDomainNameFromTenant(tenant);
            if (tenantName != null && endpoint != null)
            {
                tenantHostname = tenantName;
                domain = endpoint;
                return new ItemTenantInfo(tenantHostname, domain);
            }
            else
            {
                return null;
            }
        }
    }
}
