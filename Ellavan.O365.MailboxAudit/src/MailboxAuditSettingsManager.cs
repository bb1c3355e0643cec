/*
 * Generic XML-backed settings store for T, kept as the file ConfigFileName inside the managed
 * object's Auditing folder. Load deserializes that file, or uses a new default T when the file is
 * missing. Save writes Settings back and creates the folder first. Settings keeps its default
 * value until Load or a subclass sets it.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Ellavan.O365.MailboxAudit
{
    class MailboxAuditSettingsManager<T>
    {
        private readonly MailboxAuditRepositoryPathManager _repositoryManager;
        protected string ConfigFileName = string.Empty;
        private T _settings; 

        public MailboxAuditSettingsManager(System.Guid managedObjectId, string shortTermArchivePath, string configFileName)
        {
            _repositoryManager = new MailboxAuditRepositoryPathManager(managedObjectId, shortTermArchivePath);
            ConfigFileName = configFileName;
        }

        public virtual T Settings { get => _settings; protected set => _settings = value; }

        public virtual void Load()
        {
            string settingsPath = GetPath();
            if (File.Exists(settingsPath))
            {
                using (var file = new StreamReader(settingsPath))
                using (var reader = XmlReader.Create(file, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    var ser = new XmlSerializer(typeof(T));
                    this.Settings = (T) ser.Deserialize(reader);
                }
            }
            else
            {
                // CreateInstance<T> needs a public parameterless constructor on T and throws
                // otherwise.
                this.Settings = System.Activator.CreateInstance<T>();
            }
        }

        public virtual void Save()
        {
            // Nothing is written while Settings is null, for example before Load when T is a
            // reference type.
            if (Settings == null)
            {
                return;
            }

            string settingsPath = GetPath();

            if (!Directory.Exists(Path.GetDirectoryName(settingsPath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(settingsPath));
            }

            // StreamWriter replaces any existing file at this path.
            using (var file = new StreamWriter(settingsPath))
            {
                var ser = new XmlSerializer(typeof(T));
                ser.Serialize(file, Settings);
            }
        }

        private string GetPath()
        {
            string settingsPath = Path.Combine(_repositoryManager.GetBaseManagedObjectPath(), ConfigFileName);
            return settingsPath;
        }
    }
}
