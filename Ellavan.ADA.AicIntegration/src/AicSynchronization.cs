/*
 * Keeps the AIC reporting database in line with the AIC snapshots in the repository. Synchronize
 * stops early when integration is disabled or the license check fails. When the connection
 * settings or newer snapshots call for it, it reloads the database host list. It then removes
 * hosts that have no configuration and uploads membership for configurations whose snapshot is
 * newer than the host's scan time. The database configuration and the upload cache settings live
 * in fields, so state carries over between calls on the same instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Ellavan.Auditing.Services.Utilities;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Security;

namespace Ellavan.ADA.AicIntegration
{
    class AicSynchronization
    {
        /// <summary>
        /// Null until the first rebuild; holds the hosts last read from the database.
        /// </summary>
        private AicDatabaseConfiguration databaseConfiguration;
        private readonly IAicSettingsReader settingsReader;
        /// <summary>
        /// Loaded from disk only on the first call; later calls reuse the copy held in memory.
        /// </summary>
        private UploadCacheSettings uploadCacheSettings;

        public AicSynchronization(IAicSettingsReader aicSettingsReader)
        {
            settingsReader = aicSettingsReader;
        }

        public void Synchronize()
        {
            var connectionSettings = settingsReader.ReadConnectionSettings();

            if (!connectionSettings.IsIntegrationEnabled())
            {
                TraceHelper.TraceVerbose("AIC/Aud+ integration is disabled");
                return;
            }

            var commonSettings =
                CommonSettingsUpdaterAccumulated.CreateDefaultCommonSettings(Data.ConfigServerAgentId);

            var licenseVerifier = new AicLicenseVerifier(commonSettings.AuditArchive);

            if (!licenseVerifier.Validate())
            {
                TraceHelper.TraceVerbose("AIC/Aud+ integration is unavailable by license");
                return;
            }

            var manager = new UploadCacheSettingsManager(
                    AicRepository.GetAicSettingsPath(commonSettings.AuditArchive));

            // TryLoad runs only while the field is still null.
            if (uploadCacheSettings == null)
            {
                manager.TryLoad(out uploadCacheSettings);
            }

            var configuration = new AicRepositoryConfiguration(settingsReader, connectionSettings);
            configuration.Load();
            
            // Rebuilds on the first run, when any connection field differs, or when an enabled
            // scope has a snapshot newer than the saved update time; Equals here resolves to the
            // private two-argument overload below. Afterwards UpdateTime is moved to now, so the
            // same snapshots do not trigger a rebuild again.
            if (databaseConfiguration == null || !Equals(databaseConfiguration.ConnectionSettings, connectionSettings)
                || HasChanged(configuration, uploadCacheSettings))
            {
                Trace.TraceInformation("AIC/Aud+ integration configuration has been changed");

                databaseConfiguration = new AicDatabaseConfiguration(connectionSettings);
                databaseConfiguration.Load();

                Trace.TraceInformation("Creating AIC/Aud+ database settings");
                uploadCacheSettings.UpdateTime = DateTime.UtcNow;
                manager.Save(uploadCacheSettings);
            }

            // Runs on every call, using the database configuration kept from this or an earlier
            // run.
            DeleteHosts(databaseConfiguration, configuration);
        }

        /// <summary>
        /// Returns true at the first enabled scope whose Active Directory snapshot is newer than
        /// UpdateTime; for example, UpdateTime 09:00 and a snapshot at 09:30 return true, and
        /// disabled scopes are ignored.
        /// </summary>
        private static bool HasChanged(AicRepositoryConfiguration configuration,
            UploadCacheSettings uploadCacheSettings)
        {
            foreach (var scopeSettings in configuration.Configurations)
            {
                if (!scopeSettings.Enabled)
                {
                    continue;
                }

                if (uploadCacheSettings.UpdateTime < scopeSettings.ActiveDirectorySnapshot.TimeOfSnapshot)
                {
                    return true;
                }
            }

            return false;
        }

        private static void DeleteHosts(AicDatabaseConfiguration databaseConfiguration,
            AicRepositoryConfiguration configuration)
        {
            var outdatedHosts = GetOutdatedHosts(databaseConfiguration, configuration);
            var outdatedConfigurations = GetOutdatedConfigurations(databaseConfiguration, configuration);

            // The database writer is opened only when there is something to delete or upload.
            if (outdatedHosts.Any() || outdatedConfigurations.Any())
            {
                using (var writer = new AicGroupMembershipSqlDataWriter(configuration.ConnectionSettings))
                {
                    AicSnapshotDatabaseUploader.Open(writer, configuration.ConnectionSettings);
                    foreach (var host in outdatedHosts)
                    {
                        Trace.TraceInformation("Erasing '{0}' host from the database.", host.HostName);
                        AicDatabaseOutdatedHostValidator.DeleteHost(writer, host.HostName);
                    }

                    foreach (var configurationSettings in outdatedConfigurations)
                    {
                        // A failure for one configuration is traced and the loop moves on to the
                        // next.
                        try
                        {
                            Trace.TraceInformation($"Uploading membership snapshot on database for '{configurationSettings.Name}'. Time of creation of a snapshot: {configurationSettings.AicSnapshot.TimeOfSnapshot}");

                            var groupData = AicSnapshotDatabaseUploader.ReadMembership(
                                configurationSettings.Name,
                                configurationSettings.AicSnapshot);

                            AicSnapshotDatabaseUploader.UploadMembership(writer, groupData);
                        }
                        catch (Exception e)
                        {
                            Trace.TraceError($"Aud+AIC: error during the uploading process, settings:{configurationSettings.Name}. {e}");
                        }
                    }

                    // Reloading refreshes the in-memory host list after the deletes and uploads
                    // above.
                    databaseConfiguration.Load();
                }
            }
        }

        /// <summary>
        /// A configuration with an AIC snapshot is outdated when no host has its name, ignoring
        /// case, or when its snapshot time is later than the host's scan time. A scan time of 10:00
        /// with a snapshot at 10:05 is outdated, while equal times are not. Configurations without
        /// a snapshot are skipped.
        /// </summary>
        private static IEnumerable<AicScopeConfiguration> GetOutdatedConfigurations(
            AicDatabaseConfiguration databaseConfiguration, AicRepositoryConfiguration configuration)
        {
            var outdatedConfigurations = new List<AicScopeConfiguration>();

            foreach (var configurationSettings in configuration.Configurations)
            {
                if (configurationSettings.AicSnapshot == null)
                {
                    continue;
                }

                var host = databaseConfiguration.Hosts.FirstOrDefault(
                    h => h.HostName.Equals(configurationSettings.Name, StringComparison.OrdinalIgnoreCase));

                if (host == null)
                {
                    outdatedConfigurations.Add(configurationSettings);
                    continue;
                }

                if (configurationSettings.AicSnapshot.TimeOfSnapshot > host.ScanTime)
                {
                    outdatedConfigurations.Add(configurationSettings);
                }
            }

            return outdatedConfigurations;
        }

        /// <summary>
        /// A database host is outdated when no configuration, enabled or not, has its name,
        /// ignoring case.
        /// </summary>
        private static IEnumerable<AicHostData> GetOutdatedHosts(AicDatabaseConfiguration databaseConfiguration,
            AicRepositoryConfiguration configuration)
        {
            var outdatedHosts = new List<AicHostData>();


            foreach (var host in databaseConfiguration.Hosts)
            {
                if (configuration.Configurations.FirstOrDefault(
                    c => c.Name.Equals(host.HostName, StringComparison.OrdinalIgnoreCase)) != null)
                {
                    continue;
                }

                outdatedHosts.Add(host);
            }

            return outdatedHosts;
        }

        /// <summary>
        /// Compares database, server instance, Windows authentication flag and user name first, and
        /// converts both passwords to strings only when all of those match.
        /// </summary>
        private static bool Equals(AicConnectionSettings from, AicConnectionSettings to)
        {
            if (from.ReportingSettings.Database.Equals(to.ReportingSettings.Database, StringComparison.OrdinalIgnoreCase)
             && from.ReportingSettings.SqlServerInstance.Equals(to.ReportingSettings.SqlServerInstance, StringComparison.OrdinalIgnoreCase)
             && from.ReportingSettings.WindowsAuthentication == to.ReportingSettings.WindowsAuthentication
             && from.ReportingSettings.UserName.Equals(to.ReportingSettings.UserName, StringComparison.OrdinalIgnoreCase)
               )
            {
                return SecureStringServices.SecureStringToString(from.ReportingSettings.Password)
                    .Equals(SecureStringServices.SecureStringToString(to.ReportingSettings.Password),
                    StringComparison.OrdinalIgnoreCase);
            }
            return false;
        }
    }
}
