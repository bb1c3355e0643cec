using System.IO;
using System.Xml.Serialization;

namespace Ellavan.O365.ExchangeOnline
{
    /// <summary>
    /// Stores and restores Exchange Online scheduled tasks collection settings with XML serialization.
    /// </summary>
    public class DataCollectionSettingsManager
    {
        /// <summary>
        /// Resolves the per-object folder that holds the settings file.
        /// </summary>
        private RepositoryPathManager m_PathManager;
        private DataCollectionSettings m_Settings;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataCollectionSettingsManager"/> class.
        /// </summary>
        /// <param name="managedObjectGuid"> Specified managed object GUID. </param>
        /// <param name="shortTermArchivePath"> Specified short-term archive path. </param>
        public DataCollectionSettingsManager(System.Guid managedObjectGuid, string shortTermArchivePath)
        {
            this.m_PathManager = new RepositoryPathManager(managedObjectGuid, shortTermArchivePath);
        }

        /// <summary>
        /// Gets Exchange Online scheduled task collection settings.
        /// </summary>
        public DataCollectionSettings Settings
        {
            get
            {
                // Null until Load has run; callers must call Load first.
                return this.m_Settings;
            }
        }

        private void SetSettings(DataCollectionSettings settings)
        {
            this.m_Settings = settings;
        }

        /// <summary>
        /// Loads settings.
        /// </summary>
        public void Load()
        {
            // A missing file means a first run: default settings give a null identity and
            // DateTime.MinValue dates, so no event matches and everything is read.
            XmlSerializer reader;

            // The settings storage file path.
            string filePath = this.SettingsFilePath;

            // Check if this file exsits.
            if (File.Exists(filePath))
            {
                // Create a new file stream for reading the settings file.
                using (StreamReader fileStream = new StreamReader(filePath))
                {
                    // Create a new XML serializer.
                    reader = new XmlSerializer(typeof(DataCollectionSettings));

                    // Deserialize content of the settings file to a settings object.
                    SetSettings((DataCollectionSettings) reader.Deserialize(fileStream));
                }
            }
            else
            {
                // Return a new settings object with default values.
                SetSettings(new DataCollectionSettings());
            }
        }

        /// <summary>
        /// Saves settings.
        /// </summary>
        public void Save()
        {
            // Check if the current settings value is set.
            if (this.Settings == null)
            {
                // Without a prior Load there is nothing to write, so the existing file is left
                // unchanged.
                return;
            }

            // The settings storage file path.
            string filePath = this.SettingsFilePath;

            // Create a new file stream for writing to the settings file.
            using (StreamWriter fileStream = new StreamWriter(filePath))
            {
                // Create a new XML serializer.
                XmlSerializer writer = new XmlSerializer(typeof(DataCollectionSettings));

                // Serialize and write the current settings to the settings file.
                writer.Serialize(fileStream, this.Settings);
            }
        }

        /// <summary>
        /// The StreamWriter in Save truncates the file, so a failed Serialize can leave a partial
        /// file that makes the next Deserialize throw.
        /// </summary>
        private string SettingsFilePath
        {
            get
            {
                // Return the settings file path.
                return Path.Combine(this.m_PathManager.GetBaseManagedObjectPath(), p.da(-2100827961));
            }
        }
    }
}
