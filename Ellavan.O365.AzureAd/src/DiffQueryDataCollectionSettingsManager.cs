/*
 * Loads, saves and deletes the data-collection settings as a file inside a given directory. Load
 * and Save go through a synchronized file storage that wraps a backup-file storage and carries a
 * plugin name. Drop bypasses that storage and deletes the main file and its backup path directly.
 */
using System.Diagnostics;
using System.IO;
using Ellavan.Auditing.Services;
using Ellavan.Common.Services;
using Ellavan.Common.Services.IO;

namespace Ellavan.O365.AzureAd
{
	public class DiffQueryDataCollectionSettingsManager
	{
		private readonly string m_settingsFilePath;

		/// <summary>
		/// The field initializer runs for each instance before the constructor body, so every
		/// manager gets its own storage object.
		/// </summary>
		private readonly ISettingsStorage<DiffQueryDataCollectionSettings> m_settingsStoreHelper = new SynchronizedSettingsFileStorage<DiffQueryDataCollectionSettings>(new SettingsFileBackupStorage<DiffQueryDataCollectionSettings>(), Strings.DqLinkProcessingPluginName);

		public DiffQueryDataCollectionSettingsManager(string directory)
		{
			m_settingsFilePath = Path.Combine(directory, Strings.DqDiffQueryChunkSettingsFileName);
		}

		public DiffQueryDataCollectionSettings Load()
		{
			// A failed load is not fatal. The path is logged, then a new settings object with both
			// times at their defaults is logged and returned in place of stored data.
			if (!m_settingsStoreHelper.TryLoad(m_settingsFilePath, out DiffQueryDataCollectionSettings diffQueryChunkSettings))
			{
				Trace.TraceError(Strings.RollbackDataCollectionSettingsLoadErrorTemplate, m_settingsFilePath);
				diffQueryChunkSettings = new DiffQueryDataCollectionSettings();
				Trace.TraceError(Strings.DiffQueryDataCollectionSettingsDefaultTemplate, diffQueryChunkSettings.ToString());
			}
			return diffQueryChunkSettings;
		}

		public void Drop()
		{
			// The backup path is derived from the main path by the same helper the storage type
			// uses, so both files for this directory are removed.
			FileHelper.DeleteFileSafe(m_settingsFilePath);
			FileHelper.DeleteFileSafe(SettingsFileBackupStorage<DiffQueryDataCollectionSettings>.CreateBackupFilePath(m_settingsFilePath));
		}

		public void Save(DiffQueryDataCollectionSettings settings)
		{
			// A null argument is skipped quietly, so nothing is written and any existing file is
			// kept.
			if (settings != null)
			{
				m_settingsStoreHelper.Save(m_settingsFilePath, settings);
			}
		}
	}
}
