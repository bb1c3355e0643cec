/*
 * Builds a tenant metadata container for a scope. It reads the organizational unit from tenant
 * metadata storage in the scope's admin audit repository folder. When the stored value is null or
 * empty, it falls back to the valid scope name from the Office 365 naming handler. Only
 * OrganizationalUnit is set on the result.
 */
using Ellavan.O365.CloudServices.TenantMetadata;
using Ellavan.O365.ExchangeAuditServices.AdminAuditLog;

namespace Ellavan.O365.ExchangeAuditServices.DomainMetadata
{
    using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

    public static class TenantMetadataContainerProvider
    {
        public static TenantMetadataContainer GetTenantMetadataContainer(ScopeCommonSettings scopeSettings, string shortTermPath)
        {
            var ouName = string.Empty;
            var adminAuditLogRepositoryPathManager = new AdminAuditLogRepositoryPathManager(scopeSettings.Id, shortTermPath);
            // The using block disposes the storage as soon as the stored organizational unit has
            // been read.
            using (var tenantMetadataStorage = TenantMetadataStorage.Create(scopeSettings.Id, adminAuditLogRepositoryPathManager.GetRepositoryPath()))
            {
                var storage = tenantMetadataStorage.Read();
                ouName = storage.OrganizationalUnit;
            }

            // Null and empty both count as missing, so a stored empty string also triggers the
            // fallback name.
            if (string.IsNullOrEmpty(ouName))
            {
                ouName = new Office365ScopeNamingHandler().GetValidScopeName(scopeSettings);
            }

            return new TenantMetadataContainer
            {
                OrganizationalUnit = ouName,
};
        }
    }
}
