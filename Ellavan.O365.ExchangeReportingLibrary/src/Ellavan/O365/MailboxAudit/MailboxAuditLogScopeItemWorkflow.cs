/*
 * Decides, for one mailbox audit scope item, which executor runs, or that none runs. The executor
 * is null when the audited system is disabled or the Exchange Online license check fails. With a
 * valid license, the scope's collector settings pick the path. PowerShellWithMaapi yields a tuner
 * executor when the workflow was built audit-only; otherwise it yields a MAAPI executor, built
 * after authenticating to the tenant and recording its name. Every other collection type yields
 * the real-time executor.
 */
using System;
using System.Diagnostics;

using Ellavan.Auditing.Services;
using Ellavan.Auditing.Workflow.Interfaces.Workflow;
using Ellavan.AuditCoreHelpers.LicenseHelper;
using Ellavan.Common.Services.Threading;
using Ellavan.O365.AzureAd;
using Ellavan.O365.AzureAd.AzureAdHelper;
using Ellavan.O365.AzureAd.ManagementApi.Converter;
using Ellavan.O365.ExchangeOnline;
using Ellavan.O365.ExchangeReportingLibrary.Helpers;
using Ellavan.O365.MailboxAudit.ConfigurationServerHelpers;
using Ellavan.O365.MailboxAudit.Model;
using Ellavan.O365.CloudServices;
using Ellavan.O365.CloudServices.DataCollectionSettings;

using System.Collections.ObjectModel;
using Ellavan.O365.CloudServices.TenantMetadata;
using Ellavan.O365.ExchangeAuditServices.AdminAuditLog;
using Ellavan.O365.ExchangeOnline.Settings;
using Ellavan.O365.AzureAd.ConfigurationDataModel;
using Ellavan.Common.NationalClouds;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApiHelper;
using RepositoryPathManager = Ellavan.O365.ExchangeOnline.RepositoryPathManager;

namespace Ellavan.O365.MailboxAudit
{
    public class MailboxAuditLogScopeItemWorkflow : MailboxAuditScopeItemWorkflow
    {
        /// <summary>
        /// Set only by the constructor. When it is true and the collection type is
        /// PowerShellWithMaapi, the tuner executor is returned before any authentication or
        /// metadata write.
        /// </summary>
        private bool _auditOnly = false;

        public MailboxAuditLogScopeItemWorkflow(Guid containerId, Guid scopeItemId, bool auditOnly = false)
            : base(new MailboxAuditWorkflowConfiguration(containerId, scopeItemId))
        {
            _auditOnly = auditOnly;
        }

        /// <summary>
        ///     [override] Creates new <see cref="SynchronizedExecutor" />.
        /// </summary>
        /// <returns>An instance of <see cref="SynchronizedExecutor" /> workflow component.</returns>
        protected override SynchronizedExecutor CreateExecutor()
        {
            // A disabled scope item returns null before the license is checked, so no collector
            // settings are read.
            if (!WorkflowConfiguration.Configuration.AuditSystemSettings.Enabled)
            {
                Trace.TraceInformation($"[{GetType().Name}] Scope item has been disabled.");
                return null;
            }

            if (new LicenseVerifier().CheckLicense(NombaOnlineConfigurationProvider.ExchangeOnlineAuditedSystemGuid))
            {
                var collectedSettings =
                    ExchangeOnlineCollectorsSettingsProvider.ProvideAndSave(
                        WorkflowConfiguration.Configuration.ScopeSettings,
                        WorkflowConfiguration.Configuration.CommonSettings.AuditArchive.ShortTermArchivePath);

                // Only PowerShellWithMaapi takes the MAAPI branch; None and every other type fall
                // through to the real-time executor below.
                if (collectedSettings.AuditLogDataCollectionType == AuditLogDataCollectionType.PowerShellWithMaapi)
                {
                    if (_auditOnly)
                    {
                        Trace.TraceInformation($"[{GetType().Name}] Running a tuner audit collection component.");
                        return new
                            MailboxAuditTunerWorkflowExecutor(
                            WorkflowConfiguration.Configuration,
                            WorkflowConfiguration.Logger);
                    }

                    // The MAAPI settings list two event origins, MAAPI and the admin audit log,
                    // built from the same common, scope and audited-system settings the other
                    // executors receive.
                    var tenantSettings = new MaapiExchangeSettings(
                        WorkflowConfiguration.Configuration.CommonSettings,
                        WorkflowConfiguration.Configuration.ScopeSettings,
                        WorkflowConfiguration.Configuration.AuditSystemSettings)
                                             {
                                                 CollectedTypes = new Collection<ExchangeEventOrigin>
                                                                      {
                                                                          ExchangeEventOrigin.Maapi,
                                                                          ExchangeEventOrigin.AdminAuditLog
                                                                      }
                                             };

                    // The admin audit log repository path, keyed by scope id under the short-term
                    // archive, is where the tenant metadata is stored below.
                    var exchangeOnlinePathManager =
                        new AdminAuditLogRepositoryPathManager(
                            WorkflowConfiguration.Configuration.ScopeSettings.Id,
                            WorkflowConfiguration.Configuration.CommonSettings.AuditArchive.ShortTermArchivePath);

                    var endpointConfig = ApiEndpointConfigFactory.Create(WorkflowConfiguration.Configuration.CommonSettings.AuditArchive.ShortTermArchivePath,
                                                                         WorkflowConfiguration.Configuration.ScopeSettings.Id);

                    var azureAdManagementConnectionManager =
                        RepositoryPathManager.GetAzureAdRepositoryPathManager();

                    // Authenticates with default Graph connection settings and the
                    // DatabaseCollection application type. The client's TenantName feeds both the
                    // metadata write and the bookmark provider, so an exception here stops the
                    // MAAPI executor from being created.
                    var authenticatedClient = AuthenticatedClientManager.CreateAuthenticatedClient
                        (
                            tenantSettings.ScopeSettings,
                            GraphApiConnectionSettings.Default(),
                            endpointConfig,
                            azureAdManagementConnectionManager.GetConnectionCacheFile(),
                            AzureApplicationType.DatabaseCollection
                        );

                    // The using block disposes the storage right after its single write, before
                    // the bookmark provider and executor are built.
                    using (var tenantMetadataStorage = TenantMetadataStorage.Create(
                        WorkflowConfiguration.Configuration.ScopeSettings.Id,
                        exchangeOnlinePathManager.GetRepositoryPath()))
                    {
                        tenantMetadataStorage.Write(
                            new TenantMetadataContainer
                                {
                                    OrganizationalUnit = authenticatedClient.TenantName
                                });
                    }

                    // Bookmarks are keyed by tenant name together with scope id, so the same scope
                    // id under a different tenant name gets a separate bookmark.
                    IEventBookmarkProvider eventBookmarkProvider = new MaapiMailboxAuditEventBookmarkProvider(
                        authenticatedClient.TenantName,
                        WorkflowConfiguration.Configuration.ScopeSettings.Id);

                    return new MaapiLogWorkflowExecutor(
                        tenantSettings,
                        eventBookmarkProvider,
                        WorkflowConfiguration.Logger);
                }

                // Reached with a valid license whenever the collection type is not
                // PowerShellWithMaapi, whatever the value of _auditOnly.
                return new RealTimeMailboxAuditLogWorkflowExecutor(
                    WorkflowConfiguration.Configuration,
                    WorkflowConfiguration.Logger);
            }
            return null; // turn-off agent execution
        }
    }
}
