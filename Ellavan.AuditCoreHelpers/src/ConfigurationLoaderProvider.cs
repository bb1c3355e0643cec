/*
 * Static factories that hand out configuration loaders, either for a whole container or for one
 * scope item inside it. Each loader is bound to the config server instance that
 * ConfigServerFactory.GetInstance returns at call time.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.ConfigurationDataModelHelpers;

namespace Ellavan.AuditCoreHelpers
{
	public static class ConfigurationLoaderProvider
	{
		public static ContainerConfigurationLoader GetContainerConfiguration(Guid container)
		{
			var consfigServer = ConfigServerFactory.GetInstance();
			return new ContainerConfigurationLoader(consfigServer, container);
		}
		/// <summary>
		/// A new loader is created on every call, and nothing is cached here.
		/// </summary>
		public static ScopeConfigurationLoader GetScopeItemConfiguration(Guid container, Guid scopeItem)
		{
			var consfigServer = ConfigServerFactory.GetInstance();
			return new ScopeConfigurationLoader(consfigServer, container, scopeItem);
		}
	}
}
