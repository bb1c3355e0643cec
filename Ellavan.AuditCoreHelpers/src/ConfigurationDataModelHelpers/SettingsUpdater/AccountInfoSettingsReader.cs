/*
 * Reads the effective user name and password for a pair of Guids. Each GetAccountInfo call builds
 * a new EffectiveAccountInfoLoader over the stored config server and Guids, reads both values from
 * it and wraps them in an AccountInfo.
 */
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using System;
using System.Security;

namespace Ellavan.AuditCoreHelpers.ConfigurationDataModelHelpers.SettingsUpdater
{
	public sealed class AccountInfoSettingsReader
	{
		private readonly IConfigServer _configServer;
		private readonly Guid _sourceItem;
		private readonly Guid _gridMo;
		private readonly Guid _container;

		/// <summary>
		/// Passes its two Guids, in the order given, to the internal constructor along with the
		/// shared config server instance.
		/// </summary>
		public AccountInfoSettingsReader(Guid containerGuid, Guid scopeItemGuid)
			: this(ConfigServerFactory.GetInstance(), containerGuid, scopeItemGuid)
		{
		}

		internal AccountInfoSettingsReader(IConfigServer configServer, Guid gridMo, Guid container)
		{
			_configServer = configServer;
			_gridMo = gridMo;
			_container = container;
		}

		public AccountInfo GetAccountInfo()
		{
			var loader = new EffectiveAccountInfoLoader(_configServer, _gridMo, _container);
			loader.ReadAccountInfo(out var accName, out var accPassword);

			return new AccountInfo { UserName = accName, Password = accPassword };
		}
	}
}
