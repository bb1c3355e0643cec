/*
 * Saves and loads the collection bookmark as an XML file named AalDataCollectionSettings.xml
 * inside a given directory. TryLoad and Save both build the path through ConfigFilePath, so they
 * always agree on the file location.
 */
using System.IO;
using System.Xml.Serialization;

namespace Ellavan.ADA.Common.Exchange2010.DataCollection
{
    public class AalDataCollectionSettingsFileManager
    {
        public const string ConfigFileName = "AalDataCollectionSettings.xml";

        private readonly string directory;

        public AalDataCollectionSettingsFileManager(string directory)
        {
            this.directory = directory;
        }

        /// <summary>
        /// Returns false with a null result when the file does not exist; a file that exists but
        /// cannot be parsed throws from Deserialize instead of returning false.
        /// </summary>
        public bool TryLoad(out AalDataCollectionSettings settings)
        {
            var filePath = this.ConfigFilePath();
            if (File.Exists(filePath))
            {
                using (var reader = new StreamReader(filePath))
                {
                    // The XmlSerializer(Type) constructor is used so that the generated serializer
                    // assembly is cached and reused across loads and saves.
                    var ser =
                        new XmlSerializer(typeof (AalDataCollectionSettings));
                    settings = (AalDataCollectionSettings) ser.Deserialize(reader);
                }
                return true;
            }

            settings = null;
            return false;
        }

        public void Save(AalDataCollectionSettings settings)
        {
            // A null argument is ignored, and any existing file keeps its contents.
            if (settings == null)
                return;

            // Opening a StreamWriter on a path replaces whatever the file held before.
            using (var writer = new StreamWriter(ConfigFilePath()))
            {
                var ser =
                    new XmlSerializer(typeof (AalDataCollectionSettings));
                ser.Serialize(writer, settings);
            }
        }

        private string ConfigFilePath()
        {
            return Path.Combine(this.directory, ConfigFileName);
        }
    }
}
