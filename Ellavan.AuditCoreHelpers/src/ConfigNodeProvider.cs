/*
 * Lazily fetches a settings node from the configuration server and reports whether its Enabled
 * attribute is set, treating a missing attribute as false.
 */
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;

internal sealed class ConfigNodeProvider
{
    protected IConfigServer configServer;
    protected IACNode settingsNode;

    public ConfigNodeProvider(IConfigServer configServer)
    {
        this.configServer = configServer;
    }

    public IACNode GetSettingsNode()
    {
        // Fetched on first use and kept for later calls.
        if (settingsNode == null)
            settingsNode = EllavanAuditorNodesProvider.GetDataClassificationSettingsNode(configServer);
        return settingsNode;
    }

    public bool IsEnabled()
    {
        return GetSettingsNode().GetAttributeBool(ConfigServerNames.Enabled, false);
    }
}
