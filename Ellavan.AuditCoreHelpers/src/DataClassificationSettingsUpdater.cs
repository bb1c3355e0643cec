/*
 * Refreshes a DataClassificationSettings object from the config server. Each UpdateSettings call
 * builds a new ConfigNodeProvider over the stored server and copies its IsEnabled result into
 * Enabled.
 */
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;

namespace Ellavan.AuditCoreHelpers
{
    public class DataClassificationSettingsUpdater
    {
        readonly IConfigServer _configServer;
        public DataClassificationSettingsUpdater(IConfigServer configServer)
        {
            _configServer = configServer;
        }

        public void UpdateSettings(DataClassificationSettings settings)
        {
            var nodeProvider = new ConfigNodeProvider(_configServer);
            settings.Enabled = nodeProvider.IsEnabled();
        }
    }
}
