/*
 * Resolves data folders for logs, short-term files and temporary files. Each call gets a fresh
 * resolver, preferring the registry-based one and falling back to the default resolver on any
 * exception. Paths based on the short-term folder have environment variables expanded before
 * subfolders are joined.
 */
using System;
using System.IO;
using Ellavan.Common.DataPathResolver;
using Ellavan.SQLA.Common.ScopeProvider;


namespace Ellavan.SQLA.Common.Helpers
{
    public static class ConfigurationHelper
    {
        public static string GetLogPath()
        {
            // The log path is requested with a trailing backslash and, unlike the short-term
            // paths, is returned without environment-variable expansion.
            return GetDataPathResolver().ResolveDataPath(WellKnownDataPath.Logs + "\\");
        }

        public static string GetShortTermPath()
        {
            return GetDataPathResolver().ResolveDataPath(WellKnownDataPath.ShortTerm ?? string.Empty);
        }

        private static IDataPathResolver GetDataPathResolver()
        {
            IDataPathResolver resolver;
            try
            {
                resolver = RegistryDataPathResolver.CreateInstance();
            }
            catch (Exception)
            {
                resolver = DefaultDataPathResolver.Instance;
            }

            return resolver;
        }

        public static string GetDataClassificationPath(string moId)
        {
            string classificationDataFolder = Environment.ExpandEnvironmentVariables(GetShortTermPath());
            // The folder name is a fixed prefix followed by moId, placed under the expanded
            // short-term path.
            return Path.Combine(classificationDataFolder, $"#lorvera_8E8E771D-9AA7-4E74-9C75-F1BA48C09EC0_{moId}");
        }

        public static string GetTempPath()
        {
            return Path.Combine(Environment.ExpandEnvironmentVariables(GetShortTermPath()), "TempFiles");
        }

        public static string GetSQLiteTempPath()
        {
            // Yields the short-term path followed by TempFiles\Sqlite.
            return Path.Combine(GetTempPath(), "Sqlite");
        }
    }
}
