/*
 * Adds a backup copy to another settings storage. Each save that reads back is copied to a backup
 * path, and a load that fails on the main file retries from that backup. When neither loads, the
 * caller gets a new T and false.
 */
using System;
using System.IO;
using Ellavan.Common.Services.IO;

namespace Ellavan.Auditing.Services
{
    // Loads settings from backupfile in case of absence of current settings
    public class SettingsFileBackupStorage<T> : ISettingsStorage<T> where T : new()
    {
        private readonly ISettingsStorage<T> _settingsStorage;

        public SettingsFileBackupStorage()
            : this(new SettingsFileStorage<T>())
        {
        }

        public SettingsFileBackupStorage(ISettingsStorage<T> settingsStorage)
        {
            if (settingsStorage == null)
            {
                throw new ArgumentNullException(nameof(settingsStorage));
            }

            _settingsStorage = settingsStorage;
        }

        public bool TryLoad(string filePath, out T settings)
        {
            if (_settingsStorage.TryLoad(filePath, out settings))
            {
                return true;
            }

            var backupFilePath = CreateBackupFilePath(filePath);
            if (_settingsStorage.TryLoad(backupFilePath, out settings))
            {
                return true;
            }

            // The new() constraint lets a fresh object replace the default out value on failure.
            settings = new T();
            return false;
        }

        public void Save(string filePath, T settings)
        {
            _settingsStorage.Save(filePath, settings);

            // The copy happens only after the saved file loads again, so a write that cannot be
            // read back leaves the previous backup in place; File.Copy overwrites the old backup.
            if (_settingsStorage.TryLoad(filePath, out var _))
            {
                var backupFilePath = CreateBackupFilePath(filePath);

                File.Copy(filePath, backupFilePath, true);
            }
        }

        public static string CreateBackupFilePath(string filePath) => FileHelper.CreateBackupFileName(filePath);
    }
}
