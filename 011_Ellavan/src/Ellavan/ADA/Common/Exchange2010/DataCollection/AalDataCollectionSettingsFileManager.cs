using System.IO;
using System.Xml.Serialization;

namespace Ellavan.ADA.Common.Exchange2010.DataCollection
{
    /// <summary>
    /// Reads and writes the settings as XML in a fixed file name inside the given directory.
    /// </summary>
    public class AalDataCollectionSettingsFileManager
    {
        public const string ConfigFileName = "AalDataCollectionSettings.xml";

        private readonly string directory;

        public AalDataCollectionSettingsFileManager(string directory)
        {
            this.directory = directory;
        }

        /// <summary>
        /// Returns false with null settings only when the file is absent; a file that exists but is
        /// unreadable or malformed throws instead of returning false.
        /// </summary>
        public bool TryLoad(out AalDataCollectionSettings settings)
        {
            var filePath = this.ConfigFilePath();
            if (File.Exists(filePath))
            {
                using (var reader = new StreamReader(filePath))
                {
                    // FromTypes is used so that a deserializer is obtained for the settings type;
                    // it is created on each load and each save.
                    var ser =
                        XmlSerializer.FromTypes(new[] {typeof (AalDataCollectionSettings)})[0];
                    settings = (AalDataCollectionSettings) ser.Deserialize(reader);
                }
                return true;
            }

            settings = null;
            return false;
        }

        public void Save(AalDataCollectionSettings settings)
        {
            // A null argument leaves any existing file unchanged.
            if (settings == null)
                return;

            // StreamWriter overwrites the whole file on each save.
            using (var writer = new StreamWriter(ConfigFilePath()))
            {
                var ser =
                    XmlSerializer.FromTypes(new[] {typeof (AalDataCollectionSettings)})[0];
                ser.Serialize(writer, settings);
            }
        }

        private string ConfigFilePath()
        {
            return Path.Combine(this.directory, ConfigFileName);
        }
    }
}
