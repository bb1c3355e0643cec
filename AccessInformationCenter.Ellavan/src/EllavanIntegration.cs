/*
 * Gives COM clients the parsed database connection and the install version from the configuration
 * file. Each method catches any exception, logs it and returns null instead of throwing.
 */
using AccessInformationCenter.Model;
using System;
using System.Runtime.InteropServices;

namespace AccessInformationCenter.Ellavan
{
    [Guid("f363d153-4bba-4ff9-aad5-8bf1b4765359")]
    [ComVisible(true)]
    public class EllavanIntegration : IEllavanIntegration
    {
        /// <summary>
        /// Explicit interface implementation, so this is only callable through IEllavanIntegration.
        /// </summary>
        IEllavanDatabaseSettings IEllavanIntegration.GetDatabaseConnection()
        {
            try
            {
                bool isParsed = ConfigurationFile.TryParseConnectionString(
                    out string hostName, out string instanceName, out string databaseName, out int? port);
                // A failed parse is turned into an exception so it takes the same logging and
                // null-return path as other errors.
                if (!isParsed)
                {
                    throw new InvalidOperationException("Unable to parse connection string in configuration file");
                }
                var result = new EllavanDatabaseSettings()
                {
                    DatabaseName = databaseName,
                    HostName = hostName,
                    InstanceName = instanceName,
                    Port = port ?? 0
                };
                return result;

            }
            catch (Exception e)
            {
                LogException(e);
                return null;
            }
        }

        string IEllavanIntegration.GetVersion()
        {
            try
            {
                string version = AccessInformationCenter.Model.ConfigurationFile.InstallVersion;
                return version;
            }
            catch (Exception e)
            {
                LogException(e);
                return null;
            }
        }

        private static void LogException(Exception e)
        {
            // The logger is initialized before every write to the integration log.
            LogWriter.Initialize("integration.log", "Ellavan");
            LogWriter.Write(e);
        }
    }
}
