using System.IO;
using Ellavan.Auditing.Services;

namespace Ellavan.O365.AzureAd.Upgrade
{
	/// <summary>
	/// Reads and writes UpgradeData as a file named "upgrade.data" in the given directory.
	/// </summary>
	public class UpgradeDataManager
	{
		public static readonly string FileName = @"upgrade.data";
		
		private readonly string _fullFileName;
		private readonly SettingsFileStorage<UpgradeData> _fileStorage = new SettingsFileStorage<UpgradeData>();

		public UpgradeDataManager(string directory)
		{
			_fullFileName = Path.Combine(directory, FileName);
		}


		/// <summary>
		/// Returns false instead of throwing when the file cannot be loaded, so callers can treat
		/// this as no recorded upgrade.
		/// </summary>
		public bool TryLoad(out UpgradeData result)
		{
			return _fileStorage.TryLoad(_fullFileName, out result);
		}

		public void Save(UpgradeData result)
		{
			_fileStorage.Save(_fullFileName, result);
		}
	}
}
