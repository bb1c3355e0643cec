/*
 * Stores LicenseUsageSettings in "Usage.settings" inside the given directory. It uses a
 * SettingsFileBackupStorage wrapped in a SynchronizedSettingsFileStorage, which is given a SHA-1
 * hash of the full settings path. TryLoad always hands back a usable object, even when it returns
 * false.
 */
using System.Data.SqlTypes;
using Ellavan.Auditing.Services;
using Ellavan.Common.Services.Security;
using System.IO;

namespace Ellavan.O365.AzureAd
{
	internal class LicenseUsageStatisticsManager
	{
		private readonly string _settingsPath;
		private ISettingsStorage<LicenseUsageSettings> _storage;

		public LicenseUsageStatisticsManager(string directory)
		{
			_settingsPath = Path.Combine(directory, "Usage.settings");
			_storage = new SynchronizedSettingsFileStorage<LicenseUsageSettings>(
					new SettingsFileBackupStorage<LicenseUsageSettings>(),
					Hash.CreateSHA1Hash(_settingsPath));
		}

		public bool TryLoad(out LicenseUsageSettings data)
		{
			if(!_storage.TryLoad(_settingsPath, out data))
			{
				// On failure the caller receives a default object whose UsageTimestamp is
				// DateTime.MinValue, together with false.
				data = new LicenseUsageSettings();
				return false;
			}

			return true;
		}

		public void Save(LicenseUsageSettings data)
		{
			_storage.Save(_settingsPath, data);
		}
	}
}
