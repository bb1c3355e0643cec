/*
 * Fills the common settings for one audit system from the configuration server, one section at a
 * time: audit archive, email notifications, meta settings, license state and usage statistics.
 * Each section has its own static method that builds a loader and copies its values into the
 * matching nested object. The settings object must therefore already hold these nested objects.
 */
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using System;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public class CommonSettingsUpdater : ICommonSettingsUpdater
    {
        private readonly Guid auditSystem;
        private readonly IConfigServer configServer;

        public CommonSettingsUpdater(IConfigServer configServer, Guid auditSystem)
        {
            this.auditSystem = auditSystem;
            this.configServer = configServer;
        }

        public void UpdateCommonSettings(CommonSettings settings)
        {
            // No step catches exceptions, so a loader that throws stops the sequence and leaves
            // later sections unchanged.
            UpdateAuditArchiveConfiguration(configServer, settings.AuditArchive);
            UpdateEmailNotifications(configServer, settings.EmailNotifications);
            UpdateMetaConfiguration(configServer, auditSystem, settings.Meta);
            UpdateAccountInfo(configServer, settings.ProductLicenseState);
            UpdateUsageStatistics(configServer, settings.UsageStatisticsSettings);
        }

        /// <summary>
        /// Copies eight values one to one; each loader property is read once here.
        /// </summary>
        private static void UpdateEmailNotifications(IConfigServer configServer, EmailNotificationsSettings emailNotifications)
        {
            var emailNotificationsLoader = new EmailNotificationsLoader(configServer);
            emailNotifications.ImplicitSsl = emailNotificationsLoader.ImplicitSsl;
            emailNotifications.Password = emailNotificationsLoader.Password;
            emailNotifications.PortNumber = emailNotificationsLoader.PortNumber;
            emailNotifications.SenderAddress = emailNotificationsLoader.SenderAddress;
            emailNotifications.SmtpAuthentication = emailNotificationsLoader.SmtpAuthentication;
            emailNotifications.SmtpServer = emailNotificationsLoader.SmtpServer;
            emailNotifications.Ssl = emailNotificationsLoader.Ssl;
            emailNotifications.UserName = emailNotificationsLoader.UserName;
        }

        /// <summary>
        /// Public and static, so the archive section can be refreshed alone with any configuration
        /// server.
        /// </summary>
        public static void UpdateAuditArchiveConfiguration(IConfigServer configServer, AuditArchiveSettings auditArchive)
        {
            var auditArchiveConfigurationLoader = new AuditArchiveConfigurationLoader(configServer);
            // Environment variables in the stored path are expanded, so %ProgramData%\Archive
            // becomes that folder's actual path on this machine.
            auditArchive.Path = Environment.ExpandEnvironmentVariables(auditArchiveConfigurationLoader.Path);
            auditArchive.RetentionPeriodForAuditedData = auditArchiveConfigurationLoader.RetentionPeriodForAuditedData;
            auditArchive.RetentionPeriodForSessions = auditArchiveConfigurationLoader.RetentionPeriodForSessions;

            // The short-term path is cleared here, so any value for it must come from an updater
            // that runs after this one.
            auditArchive.ShortTermArchivePath = null;
            auditArchive.UseCustomAccount = auditArchiveConfigurationLoader.UseCustomAccount;
            auditArchive.Account = auditArchiveConfigurationLoader.Account;
            auditArchive.Password = auditArchiveConfigurationLoader.Password;
        }

        private static void UpdateMetaConfiguration(IConfigServer configServer, Guid auditSystem, MetaSettings meta)
        {
            var metaConfigurationLoader = new MetaConfigurationLoader(configServer, auditSystem);
            meta.ActivityRecordUploadBatchSize = metaConfigurationLoader.ActivityRecordUploadBatchSize;
            meta.AuditCoreCopyRetryCount = metaConfigurationLoader.AuditCoreCopyRetryCount;
            meta.AuditCoreCopyRetryDelayMilliseconds = metaConfigurationLoader.AuditCoreCopyRetryDelayMilliseconds;
            meta.AuditCoreCopyRetryDelayMultiplier = metaConfigurationLoader.AuditCoreCopyRetryDelayMultiplier;
            // The product identifier is taken from the loader's database collector code.
            meta.ProductId = metaConfigurationLoader.DatabaseCollectorCode;
            meta.DatabaseVersion = metaConfigurationLoader.DatabaseVersion;
        }

        private static void UpdateAccountInfo(IConfigServer configServer, ProductLicenseState accountInfo)
        {
            var accountInfoLoader = new ConfigurationDataModelHelpers.ProductLicenseStateLoader(configServer);
            // Only the risk assessment flag of the license state is filled; other members keep
            // their values.
            accountInfo.RiskAssessmentEnabled = accountInfoLoader.RiskAssessmentEnabled;
        }

        private static void UpdateUsageStatistics(IConfigServer configServer, UsageStatisticsSettings settings)
        {
            var usageStatisticsSettingsLoader = new UsageStatisticsSettingsLoader(configServer);
            settings.Enabled = usageStatisticsSettingsLoader.Enabled;
        }
    }
}
