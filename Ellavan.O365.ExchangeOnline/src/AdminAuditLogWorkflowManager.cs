/*
 * Builds a workflow with a single ActionWorkItem whose delegate does one admin audit log pass for
 * a scope. The pass opens a PowerShell session with the scope's account and validates the account.
 * It then collects domain metadata to learn the organization name, collects admin audit log events
 * from a bookmark, and applies retention to the Maapi Exchange repository. The organization name
 * feeds both the bookmark provider and the Maapi path, so the metadata step must come before them.
 * The session is disposed whether the pass succeeds or throws.
 */
using Ellavan.Common.AzureAd.Authentication;
using Ellavan.Common.AzureAd;
using Ellavan.O365.ExchangeAuditServices;
using Ellavan.O365.ExchangeAuditServices.Validation;
using Ellavan.O365.ExchangeOnline.Settings;
using Ellavan.O365.CloudServices.TenantMetadata;
using Ellavan.O365.AzureAd;
using Ellavan.O365.AzureAd.ManagementApi;
using Ellavan.O365.AzureAd.ManagementApi.Converter;
using Ellavan.O365.ExchangeOnline.AdminAuditLogProvider;
using Ellavan.Common.NationalClouds;
using Ellavan.Common.Powershell;
using Ellavan.Common.Powershell.Exchange;
using Ellavan.Common.Services.Security;
using Ellavan.ADA.ExchangeServer.AdminAuditLog;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using System.Collections.Generic;
using System.Diagnostics;
using AdminAuditLog = Ellavan.O365.ExchangeAuditServices.AdminAuditLog;
using DomainMetadata = Ellavan.O365.ExchangeAuditServices.DomainMetadata;

namespace Ellavan.O365.ExchangeOnline
{
    public class AdminAuditLogWorkflowManager
    {
        public static IWorkflow CreateWorkflow(ExchangeOnlineSettings settings,
                                               ILogger logger, string statusFilePath)
        {
            Trace.TraceInformation("AdminAuditLogWorkflowManager: Start making workflow for scope Id '{0}'.",
                                   settings.ScopeSettings.Id);

            Ellavan.Auditing.Workflow.Workflow workflow = new Ellavan.Auditing.Workflow.Workflow(true);
            workflow.AddWorkItem(new ActionWorkItem(() =>
            {
                // Its ExecutionAction is handed to CreateSession as the action for executing
                // cmdlets.
                var cmdLetExecuter = new ThrottlingManager(settings.ScopeSettings.Id,
                                                            settings.ScopeSettings.Name,
                                                            logger);

                var exchangeOnlineSettings = ExchangeOnlineModuleSettingsManager.GetExchangeOnlineModuleSettings(settings.ScopeSettings.ContainerId);
                List<string> cmdlets = new List<string> { "Set-AdminAuditLogConfig", "Get-OrganizationConfig" };
                // The validator's ImportedCmdlets are appended because this same connection is
                // later given to ExchangeAccountValidator.
                cmdlets.AddRange(Ellavan.O365.ExchangeAuditServices.Validation.ExchangeAccountValidator.ImportedCmdlets);

                // Built from the short-term archive path and the scope id, and only its
                // ExchangeOnlinePowerShellEndpoint is used.
                ApiEndpointConfig endpointConfig =
                        ApiEndpointConfigFactory
                            .Create(settings.CommonSettings.AuditArchive.ShortTermArchivePath,
                                    settings.ScopeSettings.Id);

                // The password becomes a plain string for CreateSession, and the idle timeout and
                // retry count come from the container's module settings.
                IPowershellConnection connection = PowershellConnectionCreator.CreateSession(
                            settings.ScopeSettings.AccountInfo.UserName,
                            SecureStringServices.SecureStringToString(settings.ScopeSettings.AccountInfo.Password),
                            cmdlets, cmdLetExecuter.ExecutionAction,
                            exchangeOnlineSettings.ConnectionIdleTimeout,
                            exchangeOnlineSettings.CommandExecutionRetryCount,
                            endpointConfig.ExchangeOnlinePowerShellEndpoint);
                // The try starts after the connection exists, so a failure inside CreateSession
                // leaves nothing for finally to dispose.
                try
                {
                    if (connection.State != PowershellConnectionState.Open)
                        connection.Open();

                    var accountValidator = new ExchangeAccountValidator(
                                                    connection,
                                                    settings.ScopeSettings,
                                                    settings.CommonSettings.AuditArchive.ShortTermArchivePath);
                    // Validation runs before any collection. An exception here skips every later
                    // step, while finally still disposes the connection.
                    accountValidator.Validate();

                    var pathManager = new AdminAuditLog.AdminAuditLogRepositoryPathManager(settings.ScopeSettings.Id,
                                                                           settings.CommonSettings.AuditArchive.ShortTermArchivePath);


                    // The metadata storage is kept in the scope's admin audit log repository
                    // folder.
                    TenantMetadataStorage storage = TenantMetadataStorage.Create(settings.ScopeSettings.Id,
                                                                pathManager.GetRepositoryPath());
                    string orgName;

                    // The storage is disposed right after the organization name is read, before
                    // collection begins.
                    using (storage)
                    {
                        DomainMetadata.DomainMetadataCollector metaCollector =
                                 new DomainMetadata.DomainMetadataCollector(storage);
                        metaCollector.Collect(connection);
                        orgName = storage.Read().OrganizationalUnit;
                    }

                    // orgName is the OrganizationalUnit just collected. It serves as the tenant
                    // for this path manager and for the bookmark provider.
                    var mPathManager = new ExchangeMaapiRepositoryPathManager(orgName,
                                                             settings.ScopeSettings.Id);

                    var bookmarkProvider = new AdminAuditLogEventBookmarkProvider(
                                               orgName,
                                               settings.ScopeSettings.Id);

                    // The collector reuses the open connection and the bookmark provider built
                    // above.
                    var collector = AdminAuditLog.AdminAuditLogFactory.CreateAuditLogCollector(
                                         settings.ScopeSettings.AccountInfo,
                                         settings.ScopeSettings.Id, 
                                         settings.CommonSettings.AuditArchive.ShortTermArchivePath,
                                         connection,
                                         bookmarkProvider);
                    collector.CollectEvents();

                    // Retention is reached only when CollectEvents returns without throwing.
                    var eventRetentionManager = new MaapiEvtRetentionManager(
                                                    new MaapiRepositoryManager(
                                                                mPathManager.GetMaapiExchangePath()));
                    eventRetentionManager.PerformRetention();
                }
                finally
                {
                    if (connection != null)
                        connection.Dispose();
                }
            }));

            return workflow;
        }
    }
}
