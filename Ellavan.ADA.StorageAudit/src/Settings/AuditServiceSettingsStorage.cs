/*
 * Loads and saves AuditServiceSettings as a file named storageaudit.settings in the given
 * directory. If the file cannot be loaded, Load uses defaults and tries to write them back, so the
 * next Load reads a file.
 */
using System;
using System.Diagnostics;
using System.IO;
using Ellavan.Auditing.Services;
using static Ellavan.AuditCoreHelpers.ConfigurationDataModel.CommonSettings;
using Ellavan.ADA.Common.Repository;

namespace Ellavan.ADA.StorageAudit.Settings
{
    public class AuditServiceSettingsStorage
    {
        public static readonly string FileName = "storageaudit.settings";

        /// <summary>
        /// File sharing of ReadWrite is passed to the underlying storage for every load and save.
        /// </summary>
        private readonly SettingsFileStorage<AuditServiceSettings> mStorage = new SettingsFileStorage<AuditServiceSettings>(FileShare.ReadWrite);

        public AuditServiceSettingsStorage(string directory)
        {
            mDefaultFilePath = Path.Combine(directory, FileName);
        }

        private readonly string mDefaultFilePath;

        public AuditServiceSettings Load()
        {
            AuditServiceSettings content;

            // When the load fails, the defaults are returned even if saving them fails; that
            // failure is only traced.
            if (!mStorage.TryLoad(mDefaultFilePath, out content))
            {
                content = SettingsDefaults.CreateAuditServiceSettings();
                try
                {
                    Save(content);
                }
                catch(Exception ex)
                {
                    Trace.TraceError("Failed to save default settings "+ex);
                }
            }

            return content;
        }

        public void Save(AuditServiceSettings result)
        {
            mStorage.Save(mDefaultFilePath, result);
        }

    }
}
