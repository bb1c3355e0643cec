/*
 * Stores objects as XML files keyed by file path, writing each save to a side file and then moving
 * it into place, and restoring that side file on load when the main file is missing.
 */
namespace Ellavan.Spa.Common.Core.Storage
{
    using System.IO;

    using Ellavan.Spa.Common.Core.Configurations;
    using Ellavan.Spa.Common.Storage;

    public class XmlFileContextStorage<T> : IContextStorage<string, T> where T: class
    {
        private static readonly string _oldFile = ".old";

        private static readonly string _tmpFile = @".tmp\";

        public T Load(string filename) => LoadConfig(filename);

        public void Save(T instance, string filename)
        {
            SaveConfig(instance, filename);
        }

        private static T LoadConfig(string configPath)
        {
            var fileWithOldVersion = configPath + _oldFile;

            // Recovers from a save that stopped after deleting the main file: "a.xml.old" is moved
            // back to "a.xml", but only when "a.xml" is absent.
            if (File.Exists(fileWithOldVersion))
            {
                if (!File.Exists(configPath))
                {
                    File.Move(fileWithOldVersion, configPath);
                }
            }

            var tmpCfgFolder = $"{configPath}{_tmpFile}{_tmpFile}";

            if (File.Exists(tmpCfgFolder))
            {
                File.Delete(tmpCfgFolder);
            }

            return ManagedObjectConfigurationHelper.LoadXmlConfiguration<T>(configPath);
        }

        private static void SaveConfig(T config, string configPath)
        {
            var configFolder = Path.GetDirectoryName(configPath);
            if (!Directory.Exists(configFolder))
            {
                Directory.CreateDirectory(configFolder);
            }

            // For an existing "a.xml" the new content goes to "a.xml.old"; for a first save it
            // goes to "a.xml.tmp\.old".
            var configFilePostfix = File.Exists(configPath) ? _oldFile : _tmpFile + _oldFile;
            var tempConfigPath = $"{configPath}{configFilePostfix}";

            XmlUtils.SaveObject(tempConfigPath, config);

            // The current file is deleted before the move because File.Move does not overwrite an
            // existing target.
            if (File.Exists(configPath))
            {
                File.Delete(configPath);
            }

            File.Move(tempConfigPath, configPath);
        }
    }
}
