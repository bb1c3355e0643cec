/*
 * Maps a collected tenant into a snapshot Tenant, copying its flags, converting its sharing enums
 * and stripping fixed literals from the tenant id string.
 */
using Ellavan.Spa.Common.Converter;
using Ellavan.O365.Spa.Sit.Collect.ObjectModel;

namespace Ellavan.O365.Spa.Sit.Snapshot.Adapter.Converter
{
    internal class TenantConverter : IConverter<Tenant, Snapshot.Entity.Common.Tenant>
    {
        public Snapshot.Entity.Common.Tenant Convert(Tenant tenant)
        {
            return new Snapshot.Entity.Common.Tenant(
                tenant.Url,
                tenant.Name,
                ExtractGuidTenantId(tenant.Id),
                tenant.ShowAllUsersClaim,
                tenant.ShowEveryoneClaim,
                tenant.AllowGuestsToAccessO365GroupContent,
                EnumsConverter.Convert(tenant.SharingCapability),
                EnumsConverter.Convert(tenant.ODBSharingCapability),
                EnumsConverter.Convert(tenant.SharingDomainRestrictionMode));
        }

        /// <summary>
        /// Each Replace removes every occurrence of its literal anywhere in the string, so an id
        /// like "i:0#.f|membership|abc@tenant" becomes "abc". An id containing none of the literals
        /// comes back unchanged, and a null id throws NullReferenceException.
        /// </summary>
        private static string ExtractGuidTenantId(string tenantId)
        {
            return tenantId
                .Replace("i:0#.f|membership|", string.Empty)
                .Replace("urn:federation:microsoftonline", string.Empty)
                .Replace("@tenant", string.Empty);
        }
    }
}
