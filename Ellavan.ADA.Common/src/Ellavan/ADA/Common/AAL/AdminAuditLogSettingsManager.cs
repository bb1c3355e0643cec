/*
 * Loads and caches one domain's AAL settings from AALsettings.xml in that domain's data folder.
 * Initialize must set the domain first, or LoadSettings and SaveSettings throw. GetOrLoadSettings
 * reads the file once and caches the result. When the file does not exist, it writes the loaded or
 * default settings out so the file exists afterward.
 */
using Ellavan.Common.Services;
using Ellavan.ADA.Common.EllavanLists;

using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;

namespace Ellavan.ADA.Common.AAL
{
	public class AdminAuditLogSettingsManager : Singleton<AdminAuditLogSettingsManager>
	{
		// Singleton<T> creates its one instance through a non-public parameterless constructor.
		private AdminAuditLogSettingsManager() { }

		/// <summary>
		/// This is set by Initialize and is used as the name of a subfolder under the default data
		/// folder.
		/// </summary>
		private string domain;
		/// <summary>
		/// This stays null until the first GetOrLoadSettings call, and the cached object is reused
		/// from then on.
		/// </summary>
		private AdminAuditLogSettings settings;

		public void Initialize(string domain)
		{
			this.domain = domain;
		}

		private AdminAuditLogSettings LoadSettings()
		{
			ThrowHelper.ThrowIfNullOrEmpty(domain, "domain");
			string settingsFile = Path.Combine(Path.Combine(FileFolderOperations.GetDefaultDataFolder(eSessionProvider.espADCR, EllaVanFolders.Data), domain), "AALsettings.xml");
			// A missing file, or any read or deserialization error, falls back to new default
			// settings. Read errors are only traced as warnings.
			if (File.Exists(settingsFile))
			{
				try
				{
					using (FileStream fs = new FileStream(settingsFile, FileMode.Open, FileAccess.Read, FileShare.Read))
					{
						XmlSerializer serializer = new XmlSerializer(typeof(AdminAuditLogSettings));
						return (AdminAuditLogSettings) serializer.Deserialize(fs);
					}
				}
				catch(Exception e)
				{
                    Trace.TraceWarning("AdminAuditLogSettingsManager.LoadSettings: setting file is not available {0}\r\n{1}", settingsFile, e);
				}
			}

			return new AdminAuditLogSettings();
		}

		/// <summary>
		/// Creates the domain folder when needed. Any I/O or serialization error is traced rather
		/// than thrown.
		/// </summary>
		private void SaveSettings()
		{
			ThrowHelper.ThrowIfNullOrEmpty(domain, "domain");
			string settingsFile = Path.Combine(FileFolderOperations.GetDefaultDataFolder(eSessionProvider.espADCR, EllaVanFolders.Data), domain);
			string settingsFilePath = Path.Combine(settingsFile, "AALsettings.xml");
			try
			{
				if (!Directory.Exists(settingsFile))
				{
					Directory.CreateDirectory(settingsFile);
				}
				using (FileStream fs = new FileStream(settingsFilePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read))
				{
					XmlSerializer serializer = new XmlSerializer(typeof(AdminAuditLogSettings));
					// The settings are already cached at this point, so GetOrLoadSettings returns
					// them without calling back into SaveSettings.
					serializer.Serialize(fs, this.GetOrLoadSettings());
				}
			}
			catch(Exception e)
			{
                Trace.TraceWarning("AdminAuditLogSettingsManager.SaveSettings: can not save setting file {0}\r\n{1}", settingsFilePath, e);
			}
		}

		internal AdminAuditLogSettings GetOrLoadSettings()
		{
			if (settings != null)
				return settings;
			// The value is cached before SaveSettings runs, so that the save serializes these
			// settings.
			settings = LoadSettings();
			string settingsFile = Path.Combine(Path.Combine(FileFolderOperations.GetDefaultDataFolder(eSessionProvider.espADCR, EllaVanFolders.Data), domain), "AALsettings.xml");
			if (!File.Exists(settingsFile))
			{
				SaveSettings();
			}
			return settings;
		}
	}
}
