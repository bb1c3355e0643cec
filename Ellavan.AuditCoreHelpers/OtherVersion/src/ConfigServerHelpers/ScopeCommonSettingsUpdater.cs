/*
 * Fills a ScopeCommonSettings object with a scope item's identity and account credentials, then
 * writes the result to the trace. Identity comes from a ScopeConfigurationLoader and credentials
 * from an AccountInfoSettingsReader, both built from the same container, audited system and scope
 * item GUIDs. Both helpers are created anew on every call, so no configuration is cached between
 * calls.
 */
using System;
using System.Diagnostics;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigurationDataModelHelpers.SettingsUpdater;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public class ScopeCommonSettingsUpdater
    {
        protected readonly IConfigServer configServer;
        protected readonly Guid containerGuid;
        protected readonly Guid auditedSystemGuid;
        protected readonly Guid scopeItemsGuid;

        public ScopeCommonSettingsUpdater(IConfigServer configServer, Guid containerGuid, Guid auditedSystemGuid, Guid scopeItemsGuid)
        {
            this.configServer = configServer;
            this.containerGuid = containerGuid;
            this.auditedSystemGuid = auditedSystemGuid;
            this.scopeItemsGuid = scopeItemsGuid;
        }

        public void UpdateSettings(ScopeCommonSettings settings)
        {
            Trace.TraceInformation("ScopeManagerModel::GetScopeSettings");

            var loader = new ScopeConfigurationLoader(this.configServer, containerGuid, auditedSystemGuid, scopeItemsGuid);
            
            settings.Id = loader.ScopeItemId;
            settings.Name = loader.ScopeItemName;
            settings.Type = loader.ScopeItemType;
            // The container id is copied from the constructor argument, not read from
            // configuration.
            settings.ContainerId = containerGuid;

            // settings.AccountInfo must already exist; its fields are set in place rather than the
            // object being replaced.
            ReadAccountInfo(settings.AccountInfo);

            Trace.TraceInformation("scopeItem.Id: {0}", settings.Id);
            Trace.TraceInformation("scopeItem.Name: {0}", settings.Name);
            Trace.TraceInformation("scopeItem.Type: {0}", settings.Type);
            Trace.TraceInformation("scopeItem.ContainerGuid: {0}", settings.ContainerId);
            // Only the user name is traced; the password is not written out.
            Trace.TraceInformation("scopeItem.AccountUserName: {0}", settings.AccountInfo.UserName);
        }



        /// <summary>
        /// Copies the user name and password from the reader's result onto the supplied AccountInfo
        /// object.
        /// </summary>
        private void ReadAccountInfo(AccountInfo accountInfo)
        {
            var readerForAccountInfo = new AccountInfoSettingsReader(configServer, containerGuid, auditedSystemGuid, scopeItemsGuid);
            var account = readerForAccountInfo.GetAccountInfo();
            accountInfo.UserName = account.UserName;
            accountInfo.Password = account.Password;
        }
    }
}
