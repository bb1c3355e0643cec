// Part of EllaVan.ChangeReporterConfigurator, missing from the tree and written from its caller (164
// VMware VI3 provider): the folder of the Change Reporter's configuration repository, where the
// providers keep their sessions (<repository>\Sessions\<managed object>\<provider>\).
using System;
using System.IO;

namespace EllaVan.ChangeReporterConfigurator
{
    public static class Repository
    {
        /// <summary>The product's folder in the machine's common data (common) or in the user's data.</summary>
        public static string GetConfigurationRepositary(bool common)
        {
            return Path.Combine(Environment.GetFolderPath(common ? Environment.SpecialFolder.CommonApplicationData : Environment.SpecialFolder.ApplicationData), "EllaVan");
        }
    }
}
