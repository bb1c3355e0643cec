// Written from its callers (001 EllavanIntegration): the part of the product's
// AccessInformationCenter.Model.ConfigurationFile that this part uses; the Model library is missing
// from the tree. The file is AccessInformationCenter.config beside this assembly, in the .NET
// configuration format: the connection string named "AccessInformationCenter" and the appSettings
// key "InstallVersion". The members from InitializeConfiguration on are written from the callers in
// 002 (AccessInformationCenter.Service) and AccessInformationCenter.Web: the appSettings key "BindingUrl"
// and the other settings of the web layer.
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.IO;

namespace AccessInformationCenter.Model
{
    public static class ConfigurationFile
    {
        public const string FileName = "AccessInformationCenter.config";
        public const string ConnectionStringName = "AccessInformationCenter";
        public const string InstallVersionKey = "InstallVersion";

        /// <summary>
        /// Read from the file on each call; null when the file does not give it.
        /// </summary>
        public static string InstallVersion
        {
            get
            {
                KeyValueConfigurationElement setting = Open().AppSettings.Settings[InstallVersionKey];
                return setting?.Value;
            }
        }

        /// <summary>
        /// Splits the Data Source of the connection string ([protocol:]host[\instance][,port]) and
        /// takes the Initial Catalog. Returns false when the connection string is absent or cannot be
        /// parsed; a missing or unreadable file throws.
        /// </summary>
        public static bool TryParseConnectionString(out string hostName, out string instanceName, out string databaseName, out int? port)
        {
            hostName = null;
            instanceName = null;
            databaseName = null;
            port = null;

            ConnectionStringSettings settings = Open().ConnectionStrings.ConnectionStrings[ConnectionStringName];
            if (settings == null || string.IsNullOrWhiteSpace(settings.ConnectionString))
            {
                return false;
            }

            SqlConnectionStringBuilder builder;
            try
            {
                builder = new SqlConnectionStringBuilder(settings.ConnectionString);
            }
            catch (ArgumentException)
            {
                return false;
            }

            string dataSource = builder.DataSource.Trim();
            int protocolEnd = dataSource.IndexOf(':');
            if (protocolEnd >= 0)
            {
                dataSource = dataSource.Substring(protocolEnd + 1);
            }

            int portStart = dataSource.IndexOf(',');
            if (portStart >= 0)
            {
                if (!int.TryParse(dataSource.Substring(portStart + 1).Trim(), out int parsedPort))
                {
                    return false;
                }
                port = parsedPort;
                dataSource = dataSource.Substring(0, portStart);
            }

            int instanceStart = dataSource.IndexOf('\\');
            if (instanceStart >= 0)
            {
                instanceName = dataSource.Substring(instanceStart + 1).Trim();
                dataSource = dataSource.Substring(0, instanceStart);
            }

            hostName = dataSource.Trim();
            if (hostName.Length == 0)
            {
                return false;
            }
            databaseName = builder.InitialCatalog;
            return true;
        }

        public const string BindingUrlKey = "BindingUrl";

        /// <summary>
        /// The URL the web server listens on, as read by the last InitializeConfiguration.
        /// </summary>
        public static string BindingUrl { get; private set; }

        /// <summary>
        /// Reads the settings the service keeps for its run; a missing or unreadable file throws.
        /// </summary>
        public static void InitializeConfiguration()
        {
            BindingUrl = Open().AppSettings.Settings[BindingUrlKey]?.Value;
        }

        /// <summary>
        /// The connection string of the AccessInformationCenter database; null when the file does not give it.
        /// </summary>
        public static string ConnectionString
        {
            get { return Open().ConnectionStrings.ConnectionStrings[ConnectionStringName]?.ConnectionString; }
        }

        /// <summary>
        /// Read from the file on each call; null when the file does not give it.
        /// </summary>
        public static string GetAppSetting(string key)
        {
            return Open().AppSettings.Settings[key]?.Value;
        }

        /// <summary>
        /// Writes the setting into the file, adding it when absent.
        /// </summary>
        public static void SetAppSetting(string key, string value)
        {
            Configuration configuration = Open();
            configuration.AppSettings.Settings.Remove(key);
            configuration.AppSettings.Settings.Add(key, value);
            configuration.Save(ConfigurationSaveMode.Modified);
        }

        private static Configuration Open()
        {
            // CodeBase, not Location: a shadow-copied assembly still finds the file where it was installed.
            string directory = Path.GetDirectoryName(new Uri(typeof(ConfigurationFile).Assembly.CodeBase).LocalPath);
            string path = Path.Combine(directory, FileName);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Configuration file not found", path);
            }
            var map = new ExeConfigurationFileMap { ExeConfigFilename = path };
            return ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
        }
    }
}
