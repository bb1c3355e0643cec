// Part of Ellavan.Vma.Common, missing from the tree and written from its callers (177): the host's
// list of its scope item folders (HostConfiguration.xml in the store folder), the map file and the
// folder names around them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace Ellavan.Vma.Common.Configurations.Host
{
    public class HostItemKey
    {
        public string ContainerId { get; set; }
        public string ItemValue { get; set; }
        public string ItemId { get; set; }
    }

    public class HostItemConfiguration<TKey> where TKey : class
    {
        public TKey Key { get; set; }
        public string FolderName { get; set; }
        public string DisplayName { get; set; }
        public int Version { get; set; }
    }

    [XmlRoot("HostConfiguration")]
    public class HostConfiguration
    {
        [XmlArray("Items"), XmlArrayItem("Item")]
        public List<HostItemConfiguration<HostItemKey>> Items { get; set; } = new List<HostItemConfiguration<HostItemKey>>();
    }

    public sealed class HostConfigurationManager
    {
        private readonly string _fileName;

        public HostConfigurationManager(string fileName)
        {
            _fileName = fileName;
        }

        /// <summary>The stored items; none when the file is missing.</summary>
        public IEnumerable<HostItemConfiguration<HostItemKey>> GetItems()
        {
            if (!File.Exists(_fileName))
                return new HostItemConfiguration<HostItemKey>[0];
            using (var stream = File.OpenRead(_fileName))
                return ((HostConfiguration)new XmlSerializer(typeof(HostConfiguration)).Deserialize(stream)).Items;
        }
    }

    public static class HostConfigurationHelper
    {
        public const string HostConfigurationFileName = "HostConfiguration.xml";

        public static HostConfigurationManager CreateHostConfigurationManager(string rootFolderPath)
        {
            return new HostConfigurationManager(Path.Combine(rootFolderPath, HostConfigurationFileName));
        }
    }
}

namespace Ellavan.Vma.Common.Configurations.Host.Constants
{
    public static class MapFile
    {
        /// <summary>Written by a collector while item data is pending; its presence asks for a cleanup.</summary>
        public const string FileName = "Map.xml";
        public const string MutexName = "VmaMapFileMutex";
    }

    public static class Paths
    {
        public const string CollectLogs = "CollectLogs";
    }
}
