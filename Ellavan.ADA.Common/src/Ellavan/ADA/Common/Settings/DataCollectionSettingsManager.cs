/*
 * Locates a per-archive, per-scope settings file by combining the settings path built from the
 * archive and scope with a fixed file name supplied by a derived class. It can check that the file
 * exists or wrap it in a SettingsManager. The constructor is protected, so the class is used only
 * through subclasses.
 */
using System.IO;
using Ellavan.Auditing.Properties;
using Ellavan.Auditing.Services;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.Common.Settings
{
    public class DataCollectionSettingsManager<T> where T : new()
    {
        private readonly string file;

        protected DataCollectionSettingsManager(string file)
        {
            this.file = file;
        }

        /// <summary>
        /// The manager is returned even when the file does not exist yet.
        /// </summary>
        public SettingsManager<T> CreateSettingsManager(AuditArchiveSettings archiveSettings,
            ScopeCommonSettings scopeSettings)
        {
            var fileName = GetFullPath(archiveSettings, scopeSettings);
            return new SettingsManager<T>(fileName);
        }

        public virtual bool SettingsExist(AuditArchiveSettings archiveSettings, ScopeCommonSettings scopeSettings)
        {
            var fileName = GetFullPath(archiveSettings, scopeSettings);
            return File.Exists(fileName);
        }

        private string GetFullPath(AuditArchiveSettings archiveSettings, ScopeCommonSettings scopeSettings)
        {
            var settingsFolder = ADA.Common.Repository.RepositoryHelper.ConstructSettingsPath(archiveSettings, scopeSettings);

            return Path.Combine(settingsFolder, this.file);
        }
    }
}
