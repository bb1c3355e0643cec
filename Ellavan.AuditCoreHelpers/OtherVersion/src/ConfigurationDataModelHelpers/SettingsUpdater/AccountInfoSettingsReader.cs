/*
 * Reads the effective account settings for one item within a container and scope. Each call
 * creates a fresh EffectiveAccountInfoLoader from the stored values and copies the user name and
 * password it returns into a new AccountInfo.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;

namespace Ellavan.AuditCoreHelpers.ConfigurationDataModelHelpers.SettingsUpdater
{
    public sealed class AccountInfoSettingsReader
    {
        readonly IConfigServer _cfgSrv;
        readonly Guid _itemGuid;
        readonly Guid _container;
        readonly Guid _scope;

        internal AccountInfoSettingsReader(IConfigServer cfgSrv, Guid itemGuid, Guid container, Guid scope)
        {
            _cfgSrv = cfgSrv;
            _itemGuid = itemGuid;
            _container = container;
            _scope = scope;
        }

        /// <summary>
        /// Nothing is cached here. Every call builds a new loader from the four constructor values
        /// and reads through it again, rather than reusing an earlier result.
        /// </summary>
        public AccountInfo GetAccountInfo()
        {
            EffectiveAccountInfoLoader loader = new EffectiveAccountInfoLoader(_cfgSrv,
                _itemGuid,
                _container,
                _scope);

            string userName;
            System.Security.SecureString password;

            loader.ReadAccountInfo(out userName, out password);
            AccountInfo result = new AccountInfo();
            result.UserName = userName;
            result.Password = password;
            return result;
        }
    }
}
