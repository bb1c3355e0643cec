/*
 * Decides whether a scope uses a legacy repository. It looks for a tenant metadata file named
 * after the scope's container GUID in brace form under the module path. The answer is true only
 * when that file exists and its stored organizational unit matches the scope's valid name,
 * ignoring case with ordinal comparison. The public constructor makes its own path manager with
 * Guid.Empty, which works because GetModulePath does not use the id. The internal constructor
 * reuses an existing manager, as AdminAuditLogRepositoryPathManager does when it passes itself.
 */
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services;
using Ellavan.O365.CloudServices.TenantMetadata;
using Ellavan.O365.ExchangeAuditServices.AdminAuditLog;
using System;
using System.IO;

namespace Ellavan.O365.ExchangeAuditServices
{
    public class ExchangeOnlineLegacyRepositoryValidator : LegacyRepositoryValidator
    {
        private readonly AdminAuditLogRepositoryPathManager pathManager;

        public ExchangeOnlineLegacyRepositoryValidator(string shortTermArchivePath)
        {
            pathManager = new AdminAuditLogRepositoryPathManager(Guid.Empty, shortTermArchivePath);
        }

        internal ExchangeOnlineLegacyRepositoryValidator(AdminAuditLogRepositoryPathManager pathManager)
        {
            this.pathManager = pathManager;
        }

        public override bool IsLegacyRepository(ScopeCommonSettings scopeSettings, CommonContainerConfiguration containerConfiguration)
        {
            Guid containerId = default;
            string modulePath = pathManager.GetModulePath();
            Guid scopeContainerId = scopeSettings.ContainerId;
            containerId = scopeContainerId;
            // ToString("B") gives the braces form, so the file is expected at modulePath plus a
            // name such as {guid digits}, with modulePath being the archive root joined with
            // AAL_Status.xml.
            string aalFile = Path.Combine(modulePath, containerId.ToString("B"));
            if (File.Exists(aalFile))
            {
                using (TenantMetadataStorage storage = new TenantMetadataStorage(aalFile, scopeSettings.ContainerId))
                {
                    TenantMetadataContainer container = storage.Read();
                    Office365ScopeNamingHandler handler = new Office365ScopeNamingHandler();
                    bool result = container.OrganizationalUnit.EqualsOrdinalIgnoreCase(handler.GetValidScopeName(scopeSettings));
                    return result;
                }
            }

            // A missing file means the repository is not treated as legacy, and no storage is
            // opened.
            return false;
        }
    }
}
