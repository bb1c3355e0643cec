/*
 * Fills a ScopeCommonSettings object for one scope item. Identity, type, credentials type and
 * audited system id come from a ScopeConfigurationLoader. User and application account credentials
 * come from their own settings readers, each built from the same container and scope item guids.
 * The nested AccountInfo and AppAccountInfo objects are updated in place, so the settings object
 * must already hold instances of both.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.ConfigurationDataModelHelpers.SettingsUpdater;
using Ellavan.AuditCoreHelpers.ConfigurationDataModelHelpers.ConfigurationLoaders;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public class ScopeCommonSettingsUpdater
    {
        protected readonly IConfigServer configServer;
        protected readonly Guid containerGuid;
        protected readonly Guid scopeItemsGuid;

        public ScopeCommonSettingsUpdater(IConfigServer configServer, Guid containerGuid, Guid scopeItemsGuid)
        {
            this.configServer = configServer;
            this.containerGuid = containerGuid;
            this.scopeItemsGuid = scopeItemsGuid;
        }

        public void UpdateSettings(ScopeCommonSettings settings)
        {
            ScopeConfigurationLoader loader = new ScopeConfigurationLoader(configServer, containerGuid, scopeItemsGuid);

            settings.Id = loader.ScopeItemId;
            settings.Name = loader.ScopeItemName;
            settings.Type = loader.ScopeItemType;
            // ContainerId is taken from the constructor argument, not read from the config server.
            settings.ContainerId = containerGuid;
            settings.CredentialsType = loader.ScopeItemCredentialsType;
            settings.AuditedSystemId = loader.AuditedSystemId;

            //update account information
            UpdateAccountInfo(settings.AccountInfo);
            //update application account information
            UpdateAppAccountInfo(settings.AppAccountInfo);
        }

        /// <summary>
        /// Only UserName and Password are copied into the existing object; its other members are
        /// left unchanged.
        /// </summary>
        private void UpdateAccountInfo(AccountInfo accountInfo)
        {
            AccountInfoSettingsReader accountInfoSettingsReader = new AccountInfoSettingsReader(configServer, containerGuid, scopeItemsGuid);
            AccountInfo reader = accountInfoSettingsReader.GetAccountInfo();

            accountInfo.UserName = reader.UserName;
            accountInfo.Password = reader.Password;
        }

        /// <summary>
        /// Only AppId and AppSecret are copied into the existing object; its other members are left
        /// unchanged.
        /// </summary>
        private void UpdateAppAccountInfo(AppAccountInfo appAccountInfo)
        {
            AppAccountInfoSettingsReader appAccountInfoSettingsReader = new AppAccountInfoSettingsReader(configServer, containerGuid, scopeItemsGuid);
            AppAccountInfo reader = appAccountInfoSettingsReader.GetAppAccountInfo();

            appAccountInfo.AppId = reader.AppId;
            appAccountInfo.AppSecret = reader.AppSecret;
        }
    }
}
