/*
 * Opens Exchange Online PowerShell sessions for a scope. Each public entry point fixes its own
 * list of commands to import and passes it to one shared builder. The builder loads the
 * permission-collection and connection settings from the short-term archive path and fills in
 * connection and command options. It then connects either by app certificate or by user name and
 * password, and opens the session before returning it. On the certificate path, the app is
 * verified first. Then, under a wait handle named for the scope, the code installs the module,
 * reuses or replaces the stored certificate, verifies the app again with it and creates the
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Services.Certificates;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.MsGraphConnectionHelper;
using Ellavan.Common.Powershell;
using Ellavan.Common.Powershell.Exchange;
using Ellavan.Common.Services.Security;
using Ellavan.Common.Services.Threading;
using Ellavan.O365.AzureAd.ConfigurationDataModel;
using Ellavan.O365.ExchangeAuditServices;
using Ellavan.O365.ExchangeAuditServices.MailboxAudit;
using Ellavan.O365.ExchangeOnline;
using Ellavan.O365.ExchangeOnlineResources;

namespace Ellavan.O365.MailboxAudit
{
    public class PsConnectionsCreator
    {
        /// <summary>
        /// Imports only what mailbox audit needs: the audit-log configuration setter, the mailbox
        /// setter and the wildcard pattern that matches every LogClient verb.
        /// </summary>
        public static IPowershellConnection CreateConnectionForMailboxAudit(BaseSettings settings, ILogger logger)
        {
            Trace.TraceInformation("Mailbox audit. Create powershell client");
            IList<string> commandsToImport = new List<string>
            {
                "Set-AdminAuditLogConfig",     // Updates admin audit log settings.
                "*-LogClient",                 // Stub command - all methods are replaced by Ellavan realization
                "Set-Mailbox"                  // Updates the settings of an existing mailbox				
            };
            return Create(settings, commandsToImport, logger);
        }

        /// <summary>
        /// Builds the widest command list: the read commands for mailboxes, permissions, users,
        /// roles and domains, then ExchangeWorker.LogCollectorCmdlets, then Set-Mailbox added last.
        /// </summary>
        public static IPowershellConnection CreateConnectionForPermissions(BaseSettings settings, ILogger logger)
        {
            List<string> commandsToImport = new List<string>
            {
                "Set-AdminAuditLogConfig",     // Updates admin audit log settings.
                "Get-Mailbox",                 // Gets the settings of an mailbox
	            "Get-MailboxPermission",       // Gets the permissions on an mailbox
	            "Get-RecipientPermission",     // Gets the permissions that a user or security group (trustee) has on the specified mailbox
	            "Get-User",                    // Gets a single user from the Active Directory.
	            "Get-AccountPartition",        // Gets information about Exchange Active Directory Polled Update Cycle Partitions
	            "Get-AcceptedDomain",          // Gets the accepted domains for the current organization
	            "Get-AdminRoles",              // Gets the admin roles and AD container properties for Microsoft Exchange
	            "Get-Role",                    // Gets a single role for the current organization
	            "Get-AdminAuditLogConfig",     // Gets the audit logging settings for the current organization.
                "*-LogClient"                  // Stub command - all methods are replaced by Ellavan realization
            };

            commandsToImport.AddRange(ExchangeWorker.LogCollectorCmdlets);
            commandsToImport.Add("Set-Mailbox"); // Updates the settings of an existing mailbox

            return Create(settings, commandsToImport, logger);
        }

        /// <summary>
        /// The smallest connection, which imports only Get-User.
        /// </summary>
        public static IPowershellConnection CreateConnection(BaseSettings settings, ILogger logger)
        {
            IList<string> commandsToImport = new List<string>
            {
	            "Get-User",                    // Gets a single user from the Active Directory.
			};

            return Create(settings, commandsToImport, logger);
        }

        /// <summary>
        /// Every public entry point goes through this method. It reads the two settings files, sets
        /// the retry, timeout, throttling and tracing options, picks the certificate or password
        /// path from the credentials type and returns a connection that is already open.
        /// </summary>
        private static IPowershellConnection Create(
            BaseSettings settings, 
            IList<string> commandsToImport, 
            ILogger logger)
        {
            // The throttling manager is created per scope id and name, and its ExecutionAction
            // becomes the callback for every command run on this connection.
            var throttlingManager = new ThrottlingManager(settings.ScopeSettings.Id,
                                                                            settings.ScopeSettings.Name,
                                                                            logger);

            var repositoryPathManager = new RepositoryPathManager(settings.ScopeSettings.Id, settings.CommonSettings.AuditArchive.ShortTermArchivePath);
            // The permission settings file lives under a per-scope mailbox permissions path inside
            // the short-term archive. It provides CommandsToRetry and the certificate lifetime and
            // renewal days used below.
            var permissionSettingsManager = new PermissionCollectionSettingsManager(repositoryPathManager.GetMailboxPermissionsPath());
            PermissionCollectionSettings permCollectionSettings;
            permissionSettingsManager.TryLoad(out permCollectionSettings);

            // The connection settings are read from the short-term archive path itself, not from a
            // per-scope path, so every scope uses the same retry count and retry timeout.
            var connectSettingsManager = new PowershellConnectionSettingsManager(settings.CommonSettings.AuditArchive.ShortTermArchivePath);
            PowershellConnectionSettings powershellConnectionSettings;
            connectSettingsManager.TryLoad(out powershellConnectionSettings);

            var connectionOptions = new ExchangeOnlineConnectionOptions();
            // The idle timeout is fixed at 120000 ms, which is two minutes, and ignores the loaded
            // settings.
            connectionOptions.IdleTimeoutMs = 120000;
            connectionOptions.CommandsToImport.AddRange(commandsToImport.Select(x => x));
            connectionOptions.ConnectionRetryCount = powershellConnectionSettings.ConnectionRetryCount;
            // The retry timeout has a floor of 30000 ms. A stored 10000 becomes 30000, while a
            // stored 45000 stays 45000.
            connectionOptions.ConnectionRetryTimeoutMs = powershellConnectionSettings.ConnectionRetryTimeoutMs < 30000
                ? 30000
                : powershellConnectionSettings.ConnectionRetryTimeoutMs;

            var commandOptions = new ExchangeOnlineCommandOptions
            {
                ExecutionCallback = throttlingManager.ExecutionAction,
                TraceCommands = Common.Services.TraceHelper.TraceLevel > Common.Services.RichTraceLevel.Info,
                TraceResponse = Common.Services.TraceHelper.TraceLevel > Common.Services.RichTraceLevel.Info
            };

            // The comma list is split without trimming, so "Get-User, Get-Role" adds " Get-Role"
            // with a leading space, and an empty string adds one empty entry.
            foreach (var command in permCollectionSettings.CommandsToRetry.Split(','))
            {
                commandOptions.CommandsToRetry.Add(command);
            }

            IPowershellConnection powershellConnection;

            // Only CertificateBased goes down the certificate path; every other credentials
            // type signs in with user name and password.
            if (settings.ScopeSettings.CredentialsType == CredentialsType.CertificateBased)
            {
                
                Trace.TraceInformation($"--Connect via certificate with AppId {settings.ScopeSettings.AppAccountInfo.AppId}");
                powershellConnection = CreateForCertificate(
                    settings.ScopeSettings,
                    permCollectionSettings,
                    connectionOptions,
                    commandOptions,
                    logger,
                    settings.CommonSettings.AuditArchive.ShortTermArchivePath);
            }
            else
            {
                // The password path resolves the national-cloud endpoint from the archive path and
                // scope id, just as the certificate path does inside CreateForCertificate.
                var apiEndpointConfig = Common.NationalClouds.ApiEndpointConfigFactory.Create(
                    settings.CommonSettings.AuditArchive.ShortTermArchivePath,
                    settings.ScopeSettings.Id);

                connectionOptions.ExchangeOnlinePowerShellEndpoint =
                    apiEndpointConfig.ExchangeOnlinePowerShellEndpoint;

                Trace.TraceInformation($"--Connect with user {settings.ScopeSettings.AccountInfo.UserName}");
                // The SecureString password is turned into a plain string for this call.
                powershellConnection = ExchangeOnlinePowershellConnection.Create(
                    settings.ScopeSettings.AccountInfo.UserName,
                    SecureStringServices.SecureStringToString(settings.ScopeSettings.AccountInfo.Password),
                    connectionOptions,
                    commandOptions);
            }

            // This callback is assigned after the connection object has been created from
            // connectionOptions and just before Open is called.
            connectionOptions.ConnectionOpened = MailboxLogConnectionCreator.ConnectionCreationAdditionalAction;
            // Open is called here, so callers always receive an opened connection, and an error
            // while opening reaches the caller of the public method.
            powershellConnection.Open();
            Trace.TraceInformation("--Powershell client connected");

            return powershellConnection;
        }

        /// <summary>
        /// Connects by app id and certificate thumbprint. The certificate lives in the current
        /// user's store under a subject built from the scope name, and is reused until it needs
        /// renewal.
        /// </summary>
        private static IPowershellConnection CreateForCertificate(
            ScopeCommonSettings settings,
            PermissionCollectionSettings permCollectionSettings,
            ExchangeOnlineConnectionOptions connectionOptions,
            ExchangeOnlineCommandOptions commandOptions,
            ILogger logger,
            string shortTermArchivePath)
        {
            // The certificate name is the resource base name, an underscore and the scope name.
            // For a scope named Tenant1 it is the base name followed by "_Tenant1".
            string certificateName = $"{CollectorResources.ExchangeOnlineCertificateNameBase}_{settings.Name}";
            var moduleInstaller = new ExchangeOnlineModuleInstaller();
            IPowershellConnection powershellConnection = null;

            var apiEndpointConfig = Common.NationalClouds.ApiEndpointConfigFactory.Create(shortTermArchivePath, settings.Id);
            connectionOptions.ExchangeOnlinePowerShellEndpoint = apiEndpointConfig.ExchangeOnlinePowerShellEndpoint;

            connectionOptions.ExchangeOnlineManagementModuleInfo = ExchangeOnlineModuleInstaller.ExchangeOnlineModuleInfo;

            var applicationMetadata =
                ModernAuthMetadataFactory.GetMetadata(Common.AzureApiHelper.AzureApplicationType.ExchangeOnline, apiEndpointConfig);
            // The app id and secret are checked against the application metadata before any module
            // install or certificate work, so bad app credentials stop the method early.
            ModernAuthConnectionFactory.VerifyConnection(
                settings.Name, 
                settings.AppAccountInfo.AppId, 
                settings.AppAccountInfo.AppSecret, 
                applicationMetadata, 
                apiEndpointConfig);

            // The module install, certificate handling and connection creation run under a wait
            // handle whose name holds the scope id and name. Runs for the same scope therefore
            // share one handle. The connection is assigned inside this block and returned after
            // it.
            SynchronizationHelper.SynchronousRun(() =>
            {
                moduleInstaller.InstallModule();

                var certificateStorage = new CertificateStorage(StoreLocation.CurrentUser, AuditCoreResources.CertificateStorageName);
                var certificateGenerator = new PsCertificateGenerator();
                // The new certificate is valid from now until now plus CertificateDurationDays.
                // For a value of 365, it expires one year after creation.
                var certificateRequest = new ExchangeAuditServices.CertificateRequest(
                            certificateName,
                            DateTime.UtcNow,
                            DateTime.UtcNow.AddDays(permCollectionSettings.CertificateDurationDays));
                X509Certificate2 certificate;

                // The store is searched by subject distinguished name, which is the Active
                // Directory certificate base name followed by the certificate name.
                if (certificateStorage.TryGetCertificates(Common.AuditCore.ConfigurationDataModel.DataSourceResources.ActiveDirectoryCertificateNameBase + certificateName,
                                                        X509FindType.FindBySubjectDistinguishedName,
                                                        false,
                                                        out ICollection<X509Certificate2> certificates))
                {
                    // The certificate is replaced when more than one certificate matches, or when
                    // the first one expires within RenewCertificateBeforeDays. With 30 renewal
                    // days, a certificate that expires in 20 days is replaced, and one that
                    // expires in 40 days is kept.
                    if (certificates.Count > 1 || certificates.First().NotAfter <= DateTime.UtcNow.AddDays(permCollectionSettings.RenewCertificateBeforeDays))
                    {
                        // Every certificate with that subject is removed before the new one is
                        // generated and added, so only one remains afterwards.
                        certificateStorage.RemoveCertificateByDistinguishedName(Common.AuditCore.ConfigurationDataModel.DataSourceResources.ActiveDirectoryCertificateNameBase + certificateName,
                                                    X509FindType.FindBySubjectDistinguishedName,
                                                    false);

                        certificate = certificateGenerator.GenerateCertificate(certificateRequest);
                        certificateStorage.AddCertificate(certificate);
                        Trace.TraceInformation($"--Replaced certificate {certificate.Thumbprint} has been generated and added to certificate storage");
                    }
                    else
                    {
                        certificate = certificates.First();
                        Trace.TraceInformation($"--Last generated certificate {certificate.Thumbprint} has been found in certificate storage");
                    }
                }
                else
                {
                    certificate = certificateGenerator.GenerateCertificate(certificateRequest);
                    certificateStorage.AddCertificate(certificate);
                    Trace.TraceInformation($"--New certificate {certificate.Thumbprint} has been generated and added to certificate storage");
                }

                var certificateMetadata =
                    ModernAuthMetadataFactory.GetExchangeOnlineCertificateMetadata(certificate);
                // A second check, this time with certificate metadata, confirms that the app
                // accepts the chosen certificate before the PowerShell connection is created with
                // its thumbprint.
                ModernAuthConnectionFactory.VerifyConnection(
                    settings.Name,
                    settings.AppAccountInfo.AppId,
                    settings.AppAccountInfo.AppSecret,
                    certificateMetadata,
                    apiEndpointConfig);

                Trace.TraceInformation($"--Office365 app registration with certificate {certificate.Thumbprint} has been authorized");

                powershellConnection = ExchangeOnlinePowershellConnection.Create(
                    settings.AppAccountInfo.AppId,
                    certificate.Thumbprint,
                    settings.Name,
                    connectionOptions,
                    commandOptions);

            }, SynchronizationHelper.CreateGlobalWaitHandleName($"CreateConnection.{settings.Id}.{settings.Name}"), true);

            return powershellConnection;
        }
    }
}
