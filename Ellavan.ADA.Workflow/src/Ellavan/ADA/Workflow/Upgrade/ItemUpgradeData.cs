// Missing from the tree; written from its callers (UpgradeManager, RenvatiaUpgrader): the upgrade state
// of one scope item, kept in an XML file in the item's folder.
using System;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;

namespace Ellavan.ADA.Workflow.Upgrade
{
    /// <summary>The version done, and the version in progress with the time it was begun.</summary>
    [Serializable]
    public class ItemUpgradeData
    {
        public double Version { get; set; }
        public double UpgradeVersion { get; set; }
        public DateTime UpgradeTimestamp { get; set; }

        public override string ToString()
        {
            return string.Format("Version={0}, UpgradeVersion={1}, UpgradeTimestamp={2:o}", Version, UpgradeVersion, UpgradeTimestamp);
        }
    }

    /// <summary>Reads and writes the item's upgrade data file in the given directory.</summary>
    public class ItemUpgradeDataManager
    {
        private const string FileName = "ItemUpgradeData.xml";
        private readonly string filePath;

        public ItemUpgradeDataManager(string directory)
        {
            filePath = Path.Combine(directory, FileName);
        }

        /// <summary>False, with data null, when the file is missing or unreadable.</summary>
        public bool TryLoad(out ItemUpgradeData data)
        {
            data = null;
            try
            {
                if (!File.Exists(filePath))
                    return false;
                using (var stream = File.OpenRead(filePath))
                    data = (ItemUpgradeData)new XmlSerializer(typeof(ItemUpgradeData)).Deserialize(stream);
                return data != null;
            }
            catch (Exception ex)
            {
                Trace.TraceWarning("Upgrade data {0} not read: {1}", filePath, ex.Message);
                data = null;
                return false;
            }
        }

        public void Save(ItemUpgradeData data)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));
            using (var stream = File.Create(filePath))
                new XmlSerializer(typeof(ItemUpgradeData)).Serialize(stream, data);
        }
    }
}
