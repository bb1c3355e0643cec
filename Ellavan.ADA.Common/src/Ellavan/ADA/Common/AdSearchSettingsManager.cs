/*
 * Loads and saves AdSearchSettings in a file named by FileNameConstants.AdapterSettings through
 * SettingsFileBackupStorage, preferring a per-item directory over a common one.
 */
using System.Diagnostics;
using System.IO;

using Ellavan.Auditing.Services;

namespace Ellavan.ADA.Common
{
    public class AdSearchSettingsManager
    {
        private readonly ISettingsStorage<AdSearchSettings> settingsStorage = new SettingsFileBackupStorage<AdSearchSettings>();
		private readonly string commonDir;
		private readonly string itemDir;

		public AdSearchSettingsManager(string commonDir, string itemDir)
		{
			this.commonDir = commonDir;
			this.itemDir = itemDir;
		}

		/// <summary>
		/// Tries the item directory's file, then the common directory's file, then falls back to a
		/// new instance with DcLocatorUsage 1, tracing each fallback.
		/// </summary>
		public AdSearchSettings Load()
		{
			string itemFileName = Path.Combine(itemDir, FileNameConstants.AdapterSettings);
			AdSearchSettings settings;
			if (settingsStorage.TryLoad(itemFileName, out settings))
				return settings;
			Trace.TraceWarning("Failed to load search settings from '{0}', trying to load common settings", itemFileName);
			string commonFileName = Path.Combine(commonDir, FileNameConstants.AdapterSettings);
			if (settingsStorage.TryLoad(commonFileName, out settings))
				return settings;
			Trace.TraceWarning("Failed to load common search settings from '{0}', using defaults", commonFileName);
			settings = new AdSearchSettings();
			Trace.TraceInformation("Using default AD search settings: {0}", settings);
			return settings;
        }

        public void Save(AdSearchSettings settings)
        {
			// Writes into the common directory, so a saved value is read back by Load only when
			// the item file fails to load.
			string itemFileName = Path.Combine(commonDir, FileNameConstants.AdapterSettings);
        	settingsStorage.Save(itemFileName, settings);
        }
    }
}
