/*
 * Base class for scope item execution managers that run one Active Directory scope item and tag
 * their records as Active Directory ones. It loads the scope's AD configuration and the
 * container's common configuration only when each is first asked for, then caches them. The AD
 * configuration also serves as the base class's common settings.
 */
using System;
using Ellavan.ADA.ActiveDirectory.Configuration;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.ActiveDirectoryModules;
using Ellavan.ADA.Workflow.Common;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;

namespace Ellavan.ADA.ActiveDirectory.Workflow
{
    public abstract class AdCommonScopeItemExecutionManager : CommonScopeItemExecutionManager
    {
        private ActiveDirectorySettings configuration;
        private CommonContainerConfiguration commonContainerConfiguration;

        /// <summary>
        /// The derived managers run one AD scope item; their records are tagged as Active Directory ones.
        /// </summary>
        protected AdCommonScopeItemExecutionManager(Guid containerId, Guid scopeId, string errorFileName, IServiceRecordsLoggerFactory serviceRecordsLoggerFactory = null)
            : base(containerId, scopeId, Ellavan.ADA.Common.Logging.ChangeProviderType.ActiveDirectory, errorFileName, serviceRecordsLoggerFactory)
        {
        }

        protected ActiveDirectorySettings Configuration
        {
            get
            {
                // Loaded from containerId and scopeItemId on first access, then cached; if the
                // provider returns null, the next access loads it again.
                return configuration ?? (configuration = new ActiveDirectorySettingsProvider(containerId, scopeItemId).GetConfiguration());
            }
        }

        protected CommonContainerConfiguration CommonContainerConfiguration
        {
            get
            {
                // Built from the container id and the Active Directory change subsystem id, and
                // cached in the same way as Configuration.
                return commonContainerConfiguration ?? (commonContainerConfiguration = new CommonContainerConfigurationProvider(containerId, new Guid(Resources.AuditCoreHelpersRes.ActiveDirectoryChangeSubsystem)).GetConfiguration());
            }
        }

        protected override ActiveDirectoryCommonSettings CommonSettings
        {
            get
            {
                // Returns the same cached object as Configuration, so reading CommonSettings first
                // also loads and caches the full AD configuration.
                return Configuration;
            }
        }
    }
}
