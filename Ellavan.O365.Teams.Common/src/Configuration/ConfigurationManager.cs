/*
 * Loads typed settings from the configuration server and assembles a monitoring plan from them.
 * Each getter looks up one node by path and hands it to a static reader. Missing report or meta
 * nodes yield default objects, while missing archive or plan nodes raise
 * ConfigurationReadException. GetMonitoringPlan reads the plan node and its Options child, then
 * merges in the common report settings and the meta settings through further server lookups, and
 * releases the nodes it fetched before returning.
 */
using Ellavan.AuditCore;
using Ellavan.O365.Teams.Common.Configuration.Model;
using Ellavan.O365.Teams.Common.Configuration.ModelReaders;
using Ellavan.O365.Teams.Common.Utils.Extensions;

namespace Ellavan.O365.Teams.Common.Configuration
{
    public class ConfigurationManager
    {
        private readonly IConfigServer _configServer;
        public ConfigurationManager(IConfigServer configServer)
        {
            _configServer = configServer;
        }

        public ReportingSettings GetCommonReportSettings()
        {
            var reportsSettingsNode = _configServer.RetrieveByPathIfExists(ConfigurationPaths.ReportSettings);
            // Without this node, reporting comes back disabled. Through ApplyDefaults this turns
            // off reporting for every plan, because each plan's Enabled flag is AND-ed with this
            // value.
            if (reportsSettingsNode != null)
                return ReportingSettingsReader.Read(reportsSettingsNode);
            else
                return new ReportingSettings { Enabled = false };
        }

        public MetaSettings GetMetaSettings()
        {
            var parameters = _configServer.RetrieveByPathIfExists(ConfigurationPaths.MetaSettings);
            if (parameters != null)
                return MetaSettingsReader.Read(parameters);
            else
                return new MetaSettings();
        }

        public AuditArchiveSettings GetAuditArchiveSettings()
        {
            var parametersNode = ConfigurationPaths.IntegrationParameters;
            var parameters = _configServer.RetrieveByPathIfExists(parametersNode);
            if (parameters == null)
                throw new ConfigurationReadException(parametersNode + " node is missing in the Configuration Server", null);

            return AuditArchiveSettingsReader.Read(parameters);
        }
        public MonitoringPlan GetMonitoringPlan(string planId)
        {
            // These are declared outside the try block so the finally block can dispose whichever
            // nodes were actually obtained; null ones are skipped.
            IACNode node = null;
            IACNode optionsNode = null;
            IACNode scopesNode = null;

            try
            {
                node = _configServer.RetrieveByPathIfExists(ConfigurationPaths.MonitoringPlans + planId);
                if (node == null)
                    throw new ConfigurationReadException($"Monitoring Plan node MonitoringPlanName='{planId}' is missing in the Configuration Server", planId);

                optionsNode = node.GetChildNodeByPath(ConfigurationPaths.Options, IACNodeRead.ReadOnly);
                if (optionsNode == null)
                    throw new ConfigurationReadException($"Monitoring Plan node MonitoringPlanName='{planId}' Options is missing in the Configuration Server", planId);

                var monitoringPlan = MonitoringPlanReader.Read(node, optionsNode);
                // The common settings are fetched again on each call, so building one plan makes
                // two more server lookups, one for report settings and one for meta settings.
                monitoringPlan.ReportSettings.ApplyDefaults(GetCommonReportSettings());
                monitoringPlan.MetaSettings = GetMetaSettings();

                return monitoringPlan;
            }
            finally
            {
                // Disposes the child node before its parent, and runs even when a read throws.
                scopesNode?.Dispose();
                optionsNode?.Dispose();
                node?.Dispose();
            }
            
        }
    }
}
