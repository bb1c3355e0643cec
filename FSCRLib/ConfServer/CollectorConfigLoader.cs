// Part of FSCRLib, missing from the tree and written from its caller (091 Pleione.Upgrade).
// The store layout follows Ellavan.AuditCoreHelpers (028): managed objects (monitoring plans) stand
// under ConfigServerNames.ManagedObjectsPath with node type "ManagedObject", each audited system
// under its AuditedSystems child with node type "AuditedSystem", named by the system's Guid, and a
// collector's own sections are children of its audited-system node (as StateInTimeReporting, or
// the Exchange collector's Nomba node in 015/099). The File Servers audited system is the
// {285BDBE2-1007-477d-9DF7-DB01E4B72221} of 028's CollectorTextLookup ("FileStorageScomText").
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers.ConfigServerHelpers;

namespace FSCRLib.ConfServer
{
    /// <summary>
    /// Reads and writes the File Server Auditing collector configuration in the configuration store:
    /// \Configuration\ManagedObjects\{managed object}\AuditedSystems\{File Servers}\{section}, one
    /// attribute per setting.
    /// </summary>
    public class CollectorConfigLoader
    {
        /// <summary>The sections of a managed object's collector configuration; each is a node of that name.</summary>
        public enum ConfSection
        {
            CollectorSettings,
        }

        /// <summary>The File Servers audited system (028, CollectorTextLookup).</summary>
        public static readonly Guid FileServersAuditedSystemGuid = new Guid("{285BDBE2-1007-477d-9DF7-DB01E4B72221}");

        /// <summary>
        /// The managed objects that audit file servers: those with a File Servers audited-system node.
        /// None when the store holds no managed objects.
        /// </summary>
        public IEnumerable<Guid> EnumerateFsaManagedObjects()
        {
            var result = new List<Guid>();
            using (var root = ConfigServerFactory.GetInstance().RetrieveByPathIfExists(ConfigServerNames.ManagedObjectsPath))
            {
                if (root == null)
                    return result;
                foreach (var managedObject in root.Children)
                {
                    if (!string.Equals(managedObject.NodeType, ConfigServerNames.ManagedObjectNodeType, StringComparison.OrdinalIgnoreCase)
                        || !Guid.TryParse(managedObject.Name, out Guid id))
                        continue;
                    var systems = managedObject.CheckChildByName(ConfigServerNames.AuditedSystemsRootName);
                    if (systems == null)
                        continue;
                    foreach (var system in systems.Children)
                    {
                        if (string.Equals(system.NodeType, ConfigServerNames.AuditSystemNodeType, StringComparison.OrdinalIgnoreCase)
                            && Guid.TryParse(system.Name, out Guid systemId) && systemId == FileServersAuditedSystemGuid)
                        {
                            result.Add(id);
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>The collector configuration of the managed object; settings not stored read as false.</summary>
        public CollectorConfig ReadFromCs(Guid managedObjectId)
        {
            var conf = new CollectorConfig();
            using (var settings = ConfigServerFactory.GetInstance().RetrieveByPathIfExists(SectionPath(managedObjectId, ConfSection.CollectorSettings)))
            {
                if (settings != null)
                {
                    conf.DaclReporting = settings.GetAttributeBool(nameof(CollectorConfig.DaclReporting), false);
                    conf.DaclWithShareLevelReporting = settings.GetAttributeBool(nameof(CollectorConfig.DaclWithShareLevelReporting), false);
                }
            }
            return conf;
        }

        /// <summary>
        /// Writes one section of the configuration over the stored one (other stored values stay).
        /// The managed object's File Servers node must exist; the section node is created when missing.
        /// </summary>
        public void WriteConfToCs(Guid managedObjectId, CollectorConfig conf, ConfSection section)
        {
            var node = ACNodeFactory.CreateNode(section.ToString());
            node.SetPath(SectionPath(managedObjectId, section));
            switch (section)
            {
                case ConfSection.CollectorSettings:
                    node.SetAttribute(nameof(CollectorConfig.DaclReporting), conf.DaclReporting);
                    node.SetAttribute(nameof(CollectorConfig.DaclWithShareLevelReporting), conf.DaclWithShareLevelReporting);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(section), section, null);
            }
            ConfigServerFactory.GetInstance().Store(node, EnumStoreMode.Merge);
        }

        static string SectionPath(Guid managedObjectId, ConfSection section)
        {
            return string.Format(ConfigServerNames.AuditedSystemConstrustedPath, managedObjectId, FileServersAuditedSystemGuid)
                + ConfigServerNames.Splitter + section;
        }
    }
}
