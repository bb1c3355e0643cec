/*
 * Loads the auto-audit settings from one of two fixed file locations. A legacy-format file is
 * converted in place, and a default file is created when neither location yields settings. Every
 * FileObjectStore it opens is keyed with the same resource string, which the constructor stores
 * once and GetPassword hands out.
 */
using System.Diagnostics;
using System.IO;
using Ellavan.Auditing.Properties;
using Ellavan.Auditing.Services;

namespace Ellavan.ADA.Common.Settings
{
    public sealed class AutoAuditSettingsManager
    {
        private readonly CTaskInfo taskInfo;
        private string password;

        public AutoAuditSettingsManager(CTaskInfo taskInfo)
        {
            this.taskInfo = taskInfo;
            SetPassword(Properties.Resources.PasswordForStoringAutoAuditSettings);
        }

        private string GetPassword()
        {
            return password;
        }

        private void SetPassword(string password)
        {
            this.password = password;
        }

        /// <summary>
        /// Prefers the file under the repository base directory's common folder. Only if that
        /// yields null does it try the common repository's settings directory. When that is empty
        /// too, a default is written there, so later calls find it whenever the first location
        /// stays empty.
        /// </summary>
        public AutoAuditSettings GetSettings()
        {
            string file = Path.Combine(Path.Combine(taskInfo.Repository.BaseDirectory, Properties.Resources.CommonDirectoryName), Properties.Resources.AutoAuditSettingsFileName);
            AutoAuditSettings settings = GetSettings(file);

            if (settings == null)
            {
                file = Path.Combine(taskInfo.Repository.Common.SettingsDirectory, Properties.Resources.AutoAuditSettingsFileName);
                settings = GetSettings(file);
                if (settings == null)
                {
                    settings = new AutoAuditSettings();
                    SaveSettings(file, settings);
                }
            }

            return settings;
        }

        /// <summary>
        /// Reads the file as the legacy type first. A legacy load with a nonzero MaxLogSizeBytes is
        /// copied into MaxLogSizeKb and saved back over the same file in the current format, so
        /// later reads take the second path. A zero MaxLogSizeBytes falls through to a plain read,
        /// and the caller treats a null result as no settings.
        /// </summary>
        private AutoAuditSettings GetSettings(string file)
        {
            var manager = new FileObjectStore<AutoAuditLegacySettings>(file, GetPassword());

            if (manager.TryLoad(out var legacy) && legacy.MaxLogSizeBytes != 0)
            {
                Trace.TraceInformation(@"Found save setting with MaxLogSizeBytes {0}", legacy.MaxLogSizeBytes);
                AutoAuditSettings newSettings = new AutoAuditSettings { MaxLogSizeKb = legacy.MaxLogSizeBytes };
                SaveSettings(file, newSettings);
                return newSettings;
            }

            var managerNew = new FileObjectStore<AutoAuditSettings>(file, GetPassword());
            managerNew.TryLoad(out var settings);

            return settings;
        }

        private void SaveSettings(string file, AutoAuditSettings settings)
        {
            string targetFile = file;
            new FileObjectStore<AutoAuditSettings>(targetFile, GetPassword()).Save(settings);
        }
    }
}
