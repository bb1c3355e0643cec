/*
 * Implements ICommonSettingsUpdater by filling four sections of a CommonSettings object in place:
 * audit archive, email notifications, meta data and product license state. Each section is read by
 * its own loader created on the stored configuration server. The sections are independent, since
 * each helper writes only its own sub-object. Only the meta section uses the audited-system GUID.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.ConfigurationDataModelHelpers;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public class CommonSettingsUpdater : ICommonSettingsUpdater
    {
        #region Constructors

        public CommonSettingsUpdater(IConfigServer configServer, Guid auditSystem)
        {
            _dataSource = auditSystem;
            _configServer = configServer;
        }

        #endregion
        #region ICommonSettingsUpdater Members

        public void UpdateCommonSettings(CommonSettings settings)
        {
            // The four sub-objects of settings are written into, not replaced, so each must
            // already exist.
            UpdateAuditArchiveSettings(_configServer, settings.AuditArchive);
            UpdateEmailNotificationSettings(_configServer, settings.EmailNotifications);
            UpdateMetaSettings(_configServer, _dataSource, settings.Meta);
            UpdateProductState(_configServer, settings.ProductLicenseState);
        }

        #endregion
        #region Private Static Methods

        private static void UpdateEmailNotificationSettings(IConfigServer configServer,
                                                            EmailNotificationsSettings settings)
        {
            var loader = new EmailNotificationsLoader(configServer);
            settings.ImplicitSsl = loader.ImplicitSsl;
            settings.Password = loader.Password;
            settings.PortNumber = loader.PortNumber;
            settings.SenderAddress = loader.SenderAddress;
            settings.SmtpAuthentication = loader.SmtpAuthentication;
            settings.SmtpServer = loader.SmtpServer;
            settings.Ssl = loader.Ssl;
            settings.UserName = loader.UserName;
        }

        private static void UpdateAuditArchiveSettings(IConfigServer configServer,
                                                       AuditArchiveSettings settings)
        {
            var loader = new AuditArchiveConfigurationLoader(configServer);
            // Tokens like %ProgramData% are replaced with their values, and unknown names are left
            // unchanged. For example, "%ProgramData%\Archive" becomes "C:\ProgramData\Archive"
            // when ProgramData is "C:\ProgramData". A null path would make this call throw
            // ArgumentNullException.
            settings.Path = Environment.ExpandEnvironmentVariables(loader.Path);
            settings.RetentionPeriodForAuditedData = loader.RetentionPeriodForAuditedData;
            settings.RetentionPeriodForSessions = loader.RetentionPeriodForSessions;
            // Left null here. CommonSettingsUpdaterAccumulated fills it after this update returns,
            // so the order of those two steps matters.
            settings.ShortTermArchivePath = null;
            settings.UseCustomAccount = loader.UseCustomAccount;
            // These two come from the long-term-archive node, while the fields above come from the
            // audit-archive node.
            settings.Account = loader.Account;
            settings.Password = loader.Password;
        }

        private static void UpdateMetaSettings(IConfigServer configServer, Guid guid, MetaSettings settings)
        {
            var loader = new MetaConfigurationLoader(configServer, guid);
            settings.ActivityRecordUploadBatchSize = loader.ActivityRecordUploadBatchSize;
            settings.AuditCoreCopyRetryCount = loader.AuditCoreCopyRetryCount;
            settings.AuditCoreCopyRetryDelayMilliseconds = loader.AuditCoreCopyRetryDelayMilliseconds;
            settings.AuditCoreCopyRetryDelayMultiplier = loader.AuditCoreCopyRetryDelayMultiplier;
            // The product id is taken from the DatabaseCollectorCode attribute.
            settings.ProductId = loader.DatabaseCollectorCode;
            settings.DatabaseVersion = loader.DatabaseVersion;
        }

        private static void UpdateProductState(IConfigServer configServer, ProductLicenseState state)
        {
            ProductLicenseStateLoader loader = new ProductLicenseStateLoader(configServer);
            // Only the risk assessment flag is copied into the license state.
            state.RiskAssessmentEnabled = loader.RiskAssessmentEnabled;
        }

        #endregion
        #region Fields

        /// <summary>
        /// Holds the GUID given as auditSystem; it is passed only to MetaConfigurationLoader.
        /// </summary>
        private readonly Guid _dataSource;

        private readonly IConfigServer _configServer;

        #endregion
    }
}
