/*
 * Resolves per-addon data and log folders through a resolver chosen once in the static
 * constructor, creating each folder if it is missing before returning its path. ProductPath
 * instead reports the folder holding this assembly.
 */
using System;
using System.IO;
using System.Reflection;
using Ellavan.Common.DataPathResolver;

namespace Ellavan.CommonAPI.Common
{
	public static class AddonDataPathAccessor
	{

		private static IDataPathResolver s_dataPathResolver;

        static AddonDataPathAccessor()
        {
            // If creating the registry-based resolver throws for any reason, the default resolver
            // is used, so later path lookups still have one.
            try
            {
                RegistryDataPathResolver registryDataPathResolver = RegistryDataPathResolver.CreateInstance();
                s_dataPathResolver = registryDataPathResolver;
            }
            catch (Exception)
            {
                s_dataPathResolver = DefaultDataPathResolver.Instance;
            }
        }

		public static string ProductPath
		{
			get { return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); }
		}

		public static string ProductProgramDataPath(string addonProductFolderName)
		{
			string result = Path.Combine(s_dataPathResolver.GetBaseDataPath(), addonProductFolderName);
			EnsureDirectoryExists(result);
			return result;
		}

        public static string ProductLogsPath(string addonProductFolderName)
        {
            // Logs are resolved as a relative path under the well-known logs location, not
            // combined with the base data path.
            string result = s_dataPathResolver.ResolveDataPath(
                Path.Combine(WellKnownDataPath.Logs, addonProductFolderName));
			EnsureDirectoryExists(result);
			return result;
		}

		private static void EnsureDirectoryExists(string folderPath)
		{
			if (!Directory.Exists(folderPath))
				Directory.CreateDirectory(folderPath);
		}
	}
}
