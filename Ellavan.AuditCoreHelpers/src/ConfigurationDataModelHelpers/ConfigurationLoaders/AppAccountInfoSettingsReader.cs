/*
 * Wraps AppAccountInfoLoader for one container and scope item, packaging the id and secret it
 * reads as an AppAccountInfo. Its internal constructor means only this assembly can create it.
 */
namespace Ellavan.AuditCoreHelpers.ConfigurationDataModelHelpers.ConfigurationLoaders
{
    using System;

    using Ellavan.AuditCore;
    using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

    public sealed class AppAccountInfoSettingsReader
    {
        private readonly IConfigServer _configServer;

        private readonly Guid _containerGuid;

        private readonly Guid _scopeItemGuid;

        internal AppAccountInfoSettingsReader(IConfigServer configServer, Guid containerGuid, Guid scopeItemGuid)
        {
            this._configServer = configServer;
            this._containerGuid = containerGuid;
            this._scopeItemGuid = scopeItemGuid;
        }

        public AppAccountInfo GetAppAccountInfo()
        {
            // A new loader is made on every call, so each call reads from the config server again
            // and nothing is cached.
            var appAccountInfoLoader = new AppAccountInfoLoader(_configServer, _containerGuid, _scopeItemGuid);
            appAccountInfoLoader.ReadAppAccountInfo(out var appId, out var appSecret);
            return new AppAccountInfo { AppId = appId, AppSecret = appSecret };
        }
    }
}
