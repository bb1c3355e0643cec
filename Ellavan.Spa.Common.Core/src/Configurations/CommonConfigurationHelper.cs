/*
 * Static helpers that build the product data folder layout with Path.Combine and load the
 * repository configuration through a data path resolver. CommonConfiguration chains them in order:
 * repository path, product name, item folder, then fixed subfolders such as Health, Temp or SIT.
 */
using Ellavan.Common.DataPathResolver;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using System.IO;

namespace Ellavan.Spa.Common.Core.Configurations
{
	public static class CommonConfigurationHelper
	{
		/// <summary>
		/// Path.Combine drops earlier segments when a later one is rooted, so an absolute
		/// productName or folderName replaces the repository root.
		/// </summary>
		public static string GetProductDataPath(string repositoryRootPath, string productName) => Path.Combine(repositoryRootPath, productName);

		public static string GetManagedObjectDataPath(string rootRepositoryPath, string folderName, string productName) => Path.Combine(GetProductDataPath(rootRepositoryPath, productName), folderName);

		public static string GetHealthDataFolder(string dataPath) => Path.Combine(dataPath, "Health");

		public static string GetEmailDataFolder(string dataPath) => Path.Combine(dataPath, "Email");

		public static string GetTempDataFolder(string dataPath) => Path.Combine(dataPath, "Temp");

		public static string GetSitDataFolder(string dataPath) => Path.Combine(dataPath, "SIT");

		public static string GetAicDataFolder(string dataPath) => Path.Combine(dataPath, "AIC");

		/// <summary>
		/// The status file sits inside the Health folder, not directly under dataPath.
		/// </summary>
		public static string GetSitCollectionStatusFilename(string dataPath) => Path.Combine(GetHealthDataFolder(dataPath), "SitCollectionStatus.txt");

		public static RepositoryConfiguration GetRepositoryConfiguration(IDataPathResolver pathResolver)
		{
			// Starts from a default instance that ConfigurationHelper fills in place using the
			// resolver.
			RepositoryConfiguration configuration = new RepositoryConfiguration();
			new ConfigurationHelper().LoadRepositoryConfiguration(pathResolver, configuration);
			return configuration;
		}
	}
}
