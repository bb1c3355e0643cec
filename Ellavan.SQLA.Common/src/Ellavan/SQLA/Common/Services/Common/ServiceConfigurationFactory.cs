// Written from its callers (DataClassificationService, HostServiceProvider, ClientBaseEx); the
// original factory was lost.
using System.Configuration;
using System.IO;
using System.Reflection;
using Ellavan.SQLA.Common.Services.DataClassification;

namespace Ellavan.SQLA.Common.Services.Common
{
    /// <summary>
    /// The SQLA WCF services and their clients share one configuration file, the one of this
    /// assembly (Ellavan.SQLA.Common.dll.config), so every process that loads the assembly sees the
    /// same endpoints whatever its own application config holds.
    /// </summary>
    public static class ServiceConfigurationFactory
    {
        public static string GetPath()
        {
            return Path.GetFullPath(typeof(ServiceConfigurationFactory).Assembly.Location + ".config");
        }

        public static Configuration GetConfiguration()
        {
            return ConfigurationHelper.OpenConfiguration(GetPath());
        }

        public static DataClassificationClient GetDataClassificationClient()
        {
            return new DataClassificationClient();
        }
    }
}
