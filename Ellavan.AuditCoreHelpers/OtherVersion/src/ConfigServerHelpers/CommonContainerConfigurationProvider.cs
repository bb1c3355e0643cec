/*
 * Assembles a CommonContainerConfiguration for one container and audited system. First come common
 * settings, filled through the accumulated updater that also sets the short-term archive path.
 * Then come audit-system settings and reporting settings, and finally, optionally, one
 * ScopeCommonSettings per scope item found. The loadScopes callback receives the configuration
 * after the first three sections are filled and decides whether the scope loop runs.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    /// <summary>
    /// Class providing common container configuration from configserver database.
    /// </summary>
    public class CommonContainerConfigurationProvider
    {
        #region Constructors

        public CommonContainerConfigurationProvider(Guid containerGuid, Guid auditedSystemId, IConfigServer configServer)
        {
            _containerGuid = containerGuid;
            _auditedSystemId = auditedSystemId;
            _configServer = configServer;
        }

        #endregion
        #region Public Anonymous Methods

        /// <summary>
        /// Passing null loads scopes unconditionally. A caller could, for example, return false
        /// when AuditSystemSettings.Enabled is false to skip the scope loop entirely.
        /// </summary>
        public CommonContainerConfiguration GetConfiguration(Func<CommonContainerConfiguration, bool> loadScopes = null)
        {
            var commonContainerConfiguration = new CommonContainerConfiguration(_containerGuid, _auditedSystemId);
            // The plain updater is wrapped so that its update runs first and the wrapper then sets
            // ShortTermArchivePath, which the plain updater leaves null.
            var commonSettings = new CommonSettingsUpdater(_configServer, _auditedSystemId);
            var commonSettingsAccumulated = new CommonSettingsUpdaterAccumulated(_auditedSystemId, commonSettings);
            commonSettingsAccumulated.UpdateCommonSettings(commonContainerConfiguration.CommonSettings);

            var auditSystemCommonSettingsUpdater = new AuditSystemCommonSettingsUpdater(_configServer, _auditedSystemId, _containerGuid);
            auditSystemCommonSettingsUpdater.UpdateAuditSystemCommonSettings(commonContainerConfiguration.AuditSystemSettings);

            ReportingSettingsUpdater reportingUpdater = new ReportingSettingsUpdater(_configServer, _containerGuid);
            reportingUpdater.UpdateSettings(commonContainerConfiguration.ReportingSettings);

            if (loadScopes == null || loadScopes(commonContainerConfiguration))
            {
                // Each scope GUID gets a fresh settings object and updater, and the results are
                // appended in the order FindScopeItems yields them.
                foreach (Guid scopeId in ScopeItemsHelper.FindScopeItems(_configServer, _containerGuid, _auditedSystemId))
                {
                    ScopeCommonSettings scopeSettings = new ScopeCommonSettings();
                    ScopeCommonSettingsUpdater scopeSettingsUpdater =
                        new ScopeCommonSettingsUpdater(_configServer, _containerGuid, _auditedSystemId,
                                                                        scopeId);
                    scopeSettingsUpdater.UpdateSettings(scopeSettings);

                    commonContainerConfiguration.ScopeCommonSettings.Add(scopeSettings);
                }
            }
            return commonContainerConfiguration;
        }

        #endregion
        #region Fields

        private readonly Guid _containerGuid;

        private readonly Guid _auditedSystemId;

        /// <summary>
        /// This initializer runs before the constructor body, which then replaces the value with
        /// the configServer argument even when that argument is null.
        /// </summary>
        private IConfigServer _configServer = ConfigServerFactory.GetInstance();

        #endregion
    }
}
