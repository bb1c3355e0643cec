/*
 * Reports whether usage statistics are enabled by reading a global settings node at a fixed path,
 * which may not exist.
 */
using Ellavan.AuditCore;
using Ellavan.Common.Services;

namespace Ellavan.AuditCoreHelpers.ConfigServerHelpers
{
    public class UsageStatisticsSettingsLoader
    {
        private readonly IConfigServer configServer;
        private IACNode usageStatisticsSettingsNode;

        public UsageStatisticsSettingsLoader(IConfigServer configServer)
        {
            this.configServer = configServer;
        }

        /// <summary>
        /// False when the node is missing or its enabled attribute is absent or false.
        /// </summary>
        public bool Enabled => TryUsageStatisticsSettingsNode(out var usageStatisticsSettingsNode) && usageStatisticsSettingsNode.GetAttributeBool(ConfigServerNames.ContainerEnabled, false);

        /// <summary>
        /// Try pattern: a found node is cached and returned with true. A missing path returns false
        /// with a null out value and is not cached, so the next call looks it up again.
        /// </summary>
        public bool TryUsageStatisticsSettingsNode(out IACNode usageStatisticsSettingsNode)
        {
            if (this.usageStatisticsSettingsNode == null)
            {
                usageStatisticsSettingsNode = configServer.RetrieveByPathIfExists(ConfigServerNames.UsageStatisticsSettingsPath);
                if (usageStatisticsSettingsNode != null)
                {
                    this.usageStatisticsSettingsNode = usageStatisticsSettingsNode;
                    return true;
                }

                return false;
            }
            else
            {
                usageStatisticsSettingsNode = this.usageStatisticsSettingsNode;
                return true;
            }
        }
    }
}
