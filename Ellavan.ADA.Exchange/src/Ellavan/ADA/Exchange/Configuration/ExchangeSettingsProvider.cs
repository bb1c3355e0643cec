/*
 * Builds an ExchangeSettings object by reading values from the configuration server into its parts
 * in a fixed order. Common settings are keyed by the audited-system GUID. Audit-system, scope and
 * reporting settings are keyed by the agents container GUID, and scope also by the scope-items
 * GUID. A final mapping step then runs on the filled object and traces the resulting task info.
 */
using Ellavan.ADA.Common.ConfigurationDataModel;
using Ellavan.ADA.Exchange;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using System;
using System.Diagnostics;

namespace Ellavan.ADA.Exchange.Configuration
{
    public class ExchangeSettingsProvider
    {
        public static readonly Guid ExchangAuditedSystemGuid = ExchangeSettings.ExchangAuditedSystemGuid;

        private readonly Guid agentsContainerGuid_;
        private Guid agentScopeItemsGuid_;
        public ExchangeSettingsProvider(Guid containerGuid, Guid scopeItemsGuid)
        {
            agentsContainerGuid_ = containerGuid;
            agentScopeItemsGuid_ = scopeItemsGuid;
        }
        public ExchangeSettings GetConfiguration()
        {
            // One configuration server instance is shared by every updater in this call.
            var configServer = ConfigServerFactory.GetInstance();

            var result = new ExchangeSettings();

            var general = new CommonSettingsUpdater(configServer, ExchangAuditedSystemGuid);
            new CommonSettingsUpdaterAccumulated(ExchangAuditedSystemGuid, general).UpdateCommonSettings(result.CommonSettings);

            
            var adSettingsProvider = new NombaSettingsApplier(configServer, agentsContainerGuid_);
            adSettingsProvider.LoadNombaSettings(result.AuditSystemSettings);
            new ScopeCommonSettingsUpdater(configServer, agentsContainerGuid_, agentScopeItemsGuid_)
                .UpdateSettings(result.ScopeSettings);

            new ReportingSettingsUpdater(configServer,agentsContainerGuid_).UpdateSettings(result.ReportingSettings);

             


            // Runs last so the mapper sees all values loaded above; the task info traced
            // afterwards is read from the mapped result.
            SetCompatabilitySettings(result);
            return result;
        }

        private void SetCompatabilitySettings(ExchangeSettings result)
        {
            var settingsProvider = new ExchangeSettingsMapper();
            settingsProvider.ApplySettings(result);

            Trace.TraceInformation("===Updated configuration===");

            Trace.TraceInformation(result.TaskInfo.ToString());

        }
    }
}
