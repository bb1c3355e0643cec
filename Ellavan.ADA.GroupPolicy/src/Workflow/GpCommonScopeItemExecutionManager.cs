/*
 * Shared base for Group Policy scope item execution managers. It passes the GroupPolicy change
 * provider type to the common base and loads the scope's Group Policy settings on demand.
 * Configuration builds the settings from the container and scope item ids on first read and caches
 * them. CommonSettings returns that same object.
 */
using System;
using Ellavan.ADA.GroupPolicy.Configuration;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ConfigurationChange;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Settings;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.Workflow.Common;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Auditing.Services.MarkDescriptors;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.Structures.ExceptionBase;

namespace Ellavan.ADA.GroupPolicy.Workflow
{
	/// <summary>
	/// Base class for SI upload workflow builders
	/// </summary>
	public abstract class GpCommonScopeItemExecutionManager : CommonScopeItemExecutionManager
	{
		protected GpCommonScopeItemExecutionManager(Guid containerId, Guid scopeId, string errorFileName, IServiceRecordsLoggerFactory serviceRecordsLoggerFactory)
			: base(containerId, scopeId, ChangeProviderType.GroupPolicy, errorFileName, serviceRecordsLoggerFactory)
		{
		}

		private GroupPolicySettings configuration;
		protected GroupPolicySettings Configuration
		{
			get
			{
				// If the provider returns null, the field stays null and the next read loads
				// again.
				if (configuration == null)
				{
					GroupPolicySettingsProvider cfgProvider = new GroupPolicySettingsProvider(containerId, scopeItemId);
					configuration = cfgProvider.GetConfiguration();
				}
				return configuration;
			}
		}
		
		protected override ActiveDirectoryCommonSettings CommonSettings
		{
			get
			{
				return Configuration;
			}
		}
	}
}
