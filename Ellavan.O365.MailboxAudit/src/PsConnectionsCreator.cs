/*
 * Builds and opens Exchange Online PowerShell sessions for mailbox audit and permission
 * collection. Each public entry point assembles its own list of cmdlets to import and hands it to
 * CreateConnection. CreateConnection loads stored per-scope and shared connection settings from
 * the short-term archive path, fills connection and command options, and chooses certificate-based
 * or user-name-and-password sign-in by the scope's credential type. On the certificate path,
 * CreateConnectionForLicensedApp verifies the app, reuses or replaces a certificate in the current
 * user's store, verifies again with that certificate and creates the connection under a named
 * global wait handle. The connection is opened before it is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Ellavan.AuditCore.Options;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Services.Certificates;
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApiHelper;
using Ellavan.Common.MsGraphConnectionHelper;
using Ellavan.Common.Powershell;
using Ellavan.Common.Powershell.Exchange;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Security;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.NationalClouds;
using Ellavan.O365.ExchangeAuditServices;
using Ellavan.O365.ExchangeAuditServices.MailboxAudit;
using Ellavan.O365.ExchangeOnline;
using Ellavan.O365.ExchangeOnlineResources;
using Ellavan.O365.MailboxAudit.Resources.ExchangeOnline;
using Ellavan.AuditCore.ConfigServer;
using ILogger = Ellavan.Auditing.Services.EllavanLogging.ILogger;

namespace Ellavan.O365.MailboxAudit
{
    public class PsConnectionsCreator
    {
        /// <summary>
        /// Imports only the audit-config and audit-log search cmdlets plus the shared retry
        /// cmdlets, and returns a connection on which Open has already been called.
        /// </summary>
        public static IPowershellConnection CreateConnectionForMailboxAudit(NombaOnlineSettings settings, ILogger logger)
        {
            IPowershellConnection connection = null;

            System.Diagnostics.Trace.TraceInformation("Define commands required for data collection ...");
            List<string> commands = new List<string>
                {
                    "Set-AdminAuditLogConfig",
                    "Search-MailboxAuditLog"
                };
            // The cmdlets listed in ExchangeOnlineCommands.RetryCommands are imported too, so the
            // session can run them.
            commands.AddRange(ExchangeOnlineCommands.RetryCommands);

            connection = CreateConnection(settings, commands, logger);
            
            return connection;
        }

        /// <summary>
        /// Adds mailbox, permission, management-role, role-group and unified-group cmdlets, plus
        /// the worker's log-collector cmdlets. Overlaps between these lists are not removed here.
        /// </summary>
        public static IPowershellConnection CreateConnectionForPermissions(NombaOnlineSettings settings, ILogger logger)
        {
            List<string> commands = new List<string>
                {
                    "Set-AdminAuditLogConfig",
                    //data collection
                    "Get-EXOMailbox",
                    "Get-EXOMailboxPermission",
                    "Get-ManagementRoleEntry",
                    "Get-RoleGroup",
                    "Get-UnifiedGroup",
                    "Get-UnifiedGroupLinks",
                    //download logs
                    "Search-MailboxAuditLog"
                };
            commands.AddRange(ExchangeAuditServices.MailboxAudit.ExchangeWorker.LogCollectorCmdlets);
            commands.AddRange(ExchangeOnlineCommands.RetryCommands);

            IPowershellConnection connection = CreateConnection(settings, commands, logger);

            return connection;
        }

        private static IPowershellConnection CreateConnection(NombaOnlineSettings settings, IList<string> commandsToImport, ILogger logger)
        {
            IPowershellConnection connection = null;

            ThrottlingManager throttlingManager = new ThrottlingManager(settings.ScopeSettings.Id, settings.ScopeSettings.Name, logger);
            RepositoryPathManager pathManager = new RepositoryPathManager(settings.ScopeSettings.Id, settings.CommonSettings.AuditArchive.ShortTermArchivePath);

            // The permission-collection settings come from a per-scope path under the archive.
            // They supply the retry list and the certificate lifetime and renewal window.
            var currentConnectionManager = new PermissionCollectionSettingsManager(pathManager.GetMailboxPermissionsPath());
            PermissionCollectionSettings currentConnectionSettings;
            currentConnectionManager.TryLoad(out currentConnectionSettings);

            var connectionSettingsManager = new PowershellConnectionSettingsManager(settings.CommonSettings.AuditArchive.ShortTermArchivePath);
            PowershellConnectionSettings connectionSettings;
            connectionSettingsManager.TryLoad(out connectionSettings);

            ExchangeOnlineConnectionOptions connectionOptions = new ExchangeOnlineConnectionOptions();
            // The idle timeout is fixed at 120000 ms, which is two minutes.
            connectionOptions.IdleTimeoutMs = 120000;
            connectionOptions.CommandsToImport.AddRange(commandsToImport.Select(c => c));
            connectionOptions.ConnectionRetryCount = connectionSettings.ConnectionRetryCount;
            // The stored retry timeout has a floor of 30000 ms. A stored 10000 becomes 30000,
            // while a stored 45000 stays 45000.
            connectionOptions.ConnectionRetryTimeoutMs = connectionSettings.ConnectionRetryTimeoutMs < 30000 ? 30000 : connectionSettings.ConnectionRetryTimeoutMs;

            // Every command execution is routed through the throttling manager's callback. Command
            // and response tracing are enabled only when the trace level is Verbose or higher.
            ExchangeOnlineCommandOptions commandOptions = new ExchangeOnlineCommandOptions()
            {
                ExecutionCallback = throttlingManager.ExecutionAction,
                TraceCommands = TraceHelper.TraceLevel >= Common.Services.RichTraceLevel.Verbose,
                TraceResponse = TraceHelper.TraceLevel >= Common.Services.RichTraceLevel.Verbose,
            };
            // CommandsToRetry is stored as one comma-separated string, and each piece is added
            // as-is without trimming. "A, B" yields "A" and " B", and an empty string yields a
            // single empty entry.
            foreach (string commandToRetry in currentConnectionSettings.CommandsToRetry.Split(','))
            {
                commandOptions.CommandsToRetry.Add(commandToRetry);
            }

            // Certificate-based scopes sign in with the app ID and a certificate. Every other
            // credential type takes the user-name-and-password branch.
            if (settings.ScopeSettings.CredentialsType == CredentialsType.CertificateBased)
            {
                System.Diagnostics.Trace.TraceInformation("Create an Exchange Online PowerShell connection for the tenant ID " + settings.ScopeSettings.AppAccountInfo.AppId);

                connection = CreateConnectionForLicensedApp(settings.ScopeSettings, currentConnectionSettings, connectionOptions, commandOptions, logger, settings.CommonSettings.AuditArchive.ShortTermArchivePath);
            }
            else //User credentials
            {
                // The PowerShell endpoint is resolved from the archive path and the scope ID, the
                // same way the certificate branch resolves it.
                ApiEndpointConfig apiEndpoints = ApiEndpointConfigFactory.Create(settings.CommonSettings.AuditArchive.ShortTermArchivePath, 
                    settings.ScopeSettings.Id);
                connectionOptions.ExchangeOnlinePowerShellEndpoint = apiEndpoints.ExchangeOnlinePowerShellEndpoint;

                System.Diagnostics.Trace.TraceInformation("Create an Exchange Online PowerShell connection for the account name " + settings.ScopeSettings.AccountInfo.UserName);

                // The password is turned from a SecureString into a plain string because this
                // overload of Create takes it as a string.
                connection = ExchangeOnlinePowershellConnection.Create(
                    settings.ScopeSettings.AccountInfo.UserName, 
                    Common.Services.Security.SecureStringServices.SecureStringToString(settings.ScopeSettings.AccountInfo.Password), 
                    connectionOptions, 
                    commandOptions);
            }
            // This hook is set after Create has already received this same options instance, and
            // before Open is called.
            connectionOptions.ConnectionOpened = MailboxLogConnectionCreator.ConnectionCreationAdditionalAction;

            // Open establishes the session. Any exception it throws reaches the caller, so the
            // success trace below is written only when Open completes.
            connection.Open();

            System.Diagnostics.Trace.TraceInformation("All commands are successfully imported.");

            return connection;
        }

        /// <summary>
        /// The certificate name is the resource base name, an underscore and the scope name, so a
        /// scope named Sales gets "&lt;base&gt;_Sales". The module installer is created here, but
        /// the module is installed only inside the locked section.
        /// </summary>
        private static IPowershellConnection CreateConnectionForLicensedApp(ScopeCommonSettings scope, PermissionCollectionSettings currentConnectionSettings,
            ExchangeOnlineConnectionOptions connectionOptions, ExchangeOnlineCommandOptions commandOptions, ILogger logger, string arcPath)
        {
            var certificateName = CollectorResources.ExchangeOnlineCertificateNameBase + "_" + scope.Name;
            var managementModule = new ExchangeOnlineModuleInstaller();

            ApiEndpointConfig apiEndpoints = ApiEndpointConfigFactory.Create(arcPath,
                    scope.Id);
            connectionOptions.ExchangeOnlinePowerShellEndpoint = apiEndpoints.ExchangeOnlinePowerShellEndpoint;
            connectionOptions.ExchangeOnlineManagementModuleInfo = ExchangeOnlineModuleInstaller.ExchangeOnlineModuleInfo;

            // The first verification uses the app secret and the endpoint metadata. It runs before
            // the certificate store or the module is touched.
            MsGraphApplicationMetadata msGraphMetadata = ModernAuthMetadataFactory.GetMetadata(AzureApplicationType.ExchangeOnline, apiEndpoints);
            ModernAuthConnectionFactory.VerifyConnection(
                scope.Name, scope.AppAccountInfo.AppId, scope.AppAccountInfo.AppSecret, msGraphMetadata, apiEndpoints);

            IPowershellConnection connection = null;
            // The connection is assigned inside the delegate and returned after SynchronousRun
            // completes. The wait-handle name combines a fixed GUID with the scope ID and name, so
            // only work for the same scope shares the handle.
            SynchronizationHelper.SynchronousRun(() =>
            {
                ICollection<X509Certificate2> certificateList;
                X509Certificate2 certificate;

                managementModule.InstallModule();
                var certificateStorage = new CertificateStorage(StoreLocation.CurrentUser, AuditDiagnosticsConstants.EllavanAuditEncryptionStore);
                var certGenerator = new PsCertificateGenerator();

                // The certificate is valid from now (UTC) until CertificateDurationDays later.
                ExchangeAuditServices.CertificateRequest certificateOptions = new ExchangeAuditServices.CertificateRequest(certificateName, DateTime.UtcNow,
                    DateTime.UtcNow.AddDays(currentConnectionSettings.CertificateDurationDays));

                if (certificateStorage.TryGetCertificates($"CN={certificateName}",
                        X509FindType.FindBySubjectDistinguishedName, false, out certificateList))
                {
                    // With a single match, the certificate is renewed when NotAfter falls within
                    // RenewCertificateBeforeDays of now. For example, with a 14-day window a
                    // certificate expiring in 10 days is renewed, and one expiring in 20 days is
                    // kept. More than one match always forces renewal.
                    var renewCertificate = certificateList.Count <= 1 ? certificateList.First().NotAfter <= DateTime.UtcNow.AddDays(currentConnectionSettings.RenewCertificateBeforeDays) : true;

                    if (renewCertificate)
                    {
                        // Every certificate with this subject is removed before the new one is
                        // added, so the next lookup finds exactly one.
                        certificateStorage.RemoveCertificateByDistinguishedName($"CN={certificateName}", X509FindType.FindBySubjectDistinguishedName, false);
                        certificate = certGenerator.GenerateCertificate(certificateOptions);
                        certificateStorage.AddCertificate(certificate);
                        System.Diagnostics.Trace.TraceInformation(string.Format(MailboxAuditResources.CreateNewCertificateNotificationFormat, certificate.Thumbprint));
                    }
                    else
                    {
                        // The existing certificate is reused as-is, without adding it to the store
                        // again.
                        certificate = certificateList.First();
                        System.Diagnostics.Trace.TraceInformation(String.Format(MailboxAuditResources.ExistingCertificateNotificationFormat, certificate.Thumbprint));
                    }
                }
                else
                {
                    certificate = certGenerator.GenerateCertificate(certificateOptions);
                    certificateStorage.AddCertificate(certificate);
                    System.Diagnostics.Trace.TraceInformation(string.Format(MailboxAuditResources.CreateNewCertificateNotificationFormat, certificate.Thumbprint));
                }

                // The second verification uses metadata built from the chosen certificate. It runs
                // before the session is created by thumbprint.
                MsGraphApplicationMetadata certificateMetadata = ModernAuthMetadataFactory.GetExchangeOnlineCertificateMetadata(certificate);
                ModernAuthConnectionFactory.VerifyConnection(
                    scope.Name, scope.AppAccountInfo.AppId, scope.AppAccountInfo.AppSecret, certificateMetadata, apiEndpoints);

                System.Diagnostics.Trace.TraceInformation("Create an Exchange Online PowerShell connection with the certificate thumbprint " + certificate.Thumbprint);
                connection = ExchangeOnlinePowershellConnection.Create(scope.AppAccountInfo.AppId, certificate.Thumbprint, scope.Name, 
                    connectionOptions, commandOptions);
            }, Ellavan.Common.Services.Threading.SynchronizationHelper.CreateGlobalWaitHandleName($"{{09ACBC76-89D5-4A90-B1BD-D9AA8146DA1F}}_{scope.Id}_{scope.Name}"), true);

            // This is the connection created inside the synchronized delegate. CreateConnection
            // opens it.
            return connection;
        }
    }
}
