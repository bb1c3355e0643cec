// Part of EllaVan.ChangeReporterSnapIn, missing from the tree and written from its caller 089 (ELM
// provider, ICustomizableSyslogPlatforms.GetSyslogNode): the console node of the syslog platforms'
// settings; it carries the console's configuration in its Tag.
using Microsoft.ManagementConsole;
using EllaVan.ChangeReporterConfigurator;

namespace EllaVan.ChangeReporterSnapIn
{
    public class NodeSyslog : ScopeNode
    {
        public NodeSyslog(ChangeReporterConfiguration configuration)
        {
            DisplayName = "Syslog";
            Tag = configuration;
        }
    }
}
