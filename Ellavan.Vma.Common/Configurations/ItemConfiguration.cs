// Part of Ellavan.Vma.Common, missing from the tree and written from its callers (176's
// CollectorHost): the configuration of one scope item collector run. The run names its item by the
// folder id 177 starts it with ("<current folder>_<outdated folder>", two GUIDs); the item is the
// child of \Vma\Installations\<installation id>\ScopeItems whose name is that id or starts with the
// current folder's GUID. Optional item attribute: Omitted (bool). What the run reports back:
//   \Vma\Omits\<installation id>\<item id>            Objects, Details, Omitted, Time
//   \Vma\ScopeItemsMetadata\<installation id>\<item id>  Name, Time
using System;
using System.IO;
using System.Linq;
using Ellavan.AuditCore;

namespace Ellavan.Vma.Common.Configurations
{
    public interface IConfigurationManager
    {
        TaskInfo GetConfiguration(string currentSnapshotFolder, string outdatedSnapshotFolder, bool collectMode);
    }

    public static class AuditConfiguration
    {
        /// <summary>A scope item of a managed object whose data is (or is no longer) left out of the audit.</summary>
        public sealed class OmitRecord
        {
            public OmitRecord(Guid moGuid, Guid scopeItemId)
            {
                MOGuid = moGuid;
                ScopeItemId = scopeItemId;
            }

            public Guid MOGuid { get; }
            public Guid ScopeItemId { get; }
        }
    }

    public partial class ConfigurationManager
    {
        public const string OmitsPath = CollectorConfigStorePaths.ConfigurationRoot + @"\Omits";
        public const string ScopeItemsMetadataPath = CollectorConfigStorePaths.ConfigurationRoot + @"\ScopeItemsMetadata";
        public const string OmittedAttribute = "Omitted";

        /// <summary>The managed object (installation) name of the item's folder; throws when no installation holds it.</summary>
        public string GetManagedObjectName(string snapshotFolderName)
        {
            using (var installation = FindInstallation(snapshotFolderName, out _))
                return installation.GetAttributeString(CollectorConfigStorePaths.ManagedObjectNameAttribute, installation.Name);
        }

        public TaskInfo GetConfiguration(string currentSnapshotFolder, string outdatedSnapshotFolder, bool collectMode)
        {
            using (var installation = FindInstallation(currentSnapshotFolder, out IACNode item))
            {
                string installationId = installation.Name;
                string ownPath = CollectorConfigStorePaths.GetCollectorOwnPath(_storePath);
                var task = new TaskInfo
                {
                    ManagedObjectGuid = Guid.TryParse(installationId, out Guid mo) ? mo : Guid.Empty,
                    ManagedObjectName = installation.GetAttributeString(CollectorConfigStorePaths.ManagedObjectNameAttribute, installationId),
                    ScopeItemId = Guid.Parse(currentSnapshotFolder),
                    ScopeItemName = item.GetAttributeString(CollectorConfigStorePaths.NameAttribute, item.Name),
                    FolderName = currentSnapshotFolder,
                    OutdatedFolderName = outdatedSnapshotFolder,
                    SavePath = Path.Combine(ownPath, installationId),
                    IsSit = installation.CheckChildByName(CollectorConfigStorePaths.StateInTimeNode)?.GetAttributeBool(CollectorConfigStorePaths.EnabledAttribute, false) ?? false,
                };
                task.ServerName = task.ScopeItemName;
                task.SitSavePath = task.IsSit ? Path.Combine(CollectorConfigStorePaths.GetCollectorSitPath(_storePath), installationId, currentSnapshotFolder) : null;
                if (item.AttributeExists(OmittedAttribute))
                {
                    var record = new AuditConfiguration.OmitRecord(task.ManagedObjectGuid, task.ScopeItemId);
                    (item.GetAttributeBool(OmittedAttribute, false) ? task.OmitRecords : task.DontOmitRecords).Add(record);
                }
                return task;
            }
        }

        public void TraceOmittedRecord(string managedObjectId, string scopeItemId, string objects, string details, bool omitting)
        {
            var node = ACNodeFactory.CreateNode(scopeItemId);
            node.Path = OmitsPath + @"\" + managedObjectId + @"\" + scopeItemId;
            node.SetAttribute("Objects", objects ?? string.Empty);
            node.SetAttribute("Details", details ?? string.Empty);
            node.SetAttribute(OmittedAttribute, omitting);
            node.SetAttribute("Time", DateTime.UtcNow.ToString("o"));
            _configServer.Store(node, EnumStoreMode.CreateAll);
        }

        public void TraceScopeItem(Guid managedObjectGuid, Guid scopeItemId, string scopeItemName)
        {
            var node = ACNodeFactory.CreateNode(scopeItemId.ToString());
            node.Path = ScopeItemsMetadataPath + @"\" + managedObjectGuid + @"\" + scopeItemId;
            node.SetAttribute("Name", scopeItemName ?? string.Empty);
            node.SetAttribute("Time", DateTime.UtcNow.ToString("o"));
            _configServer.Store(node, EnumStoreMode.CreateAll);
        }

        private IACNode FindInstallation(string folderId, out IACNode scopeItem)
        {
            // Not disposed here: the installation returned is one of its children.
            var installations = _configServer.RetrieveByPathIfExists(CollectorConfigStorePaths.InstallationsPath);
            {
                if (installations == null)
                    throw new ManagedObjectNotFoundException("No VMA installation is configured (" + CollectorConfigStorePaths.InstallationsPath + ")");
                foreach (var installation in installations.ChildrenDict.Values)
                {
                    var items = installation.CheckChildByName(CollectorConfigStorePaths.ScopeItemsNode);
                    scopeItem = items?.ChildrenDict.Values.FirstOrDefault(i =>
                        i.Name.Equals(folderId, StringComparison.OrdinalIgnoreCase) || i.Name.StartsWith(folderId + "_", StringComparison.OrdinalIgnoreCase));
                    if (scopeItem != null)
                        return installation;
                }
            }
            throw new ScopeItemNotFoundException("No VMA scope item has the folder " + folderId);
        }
    }
}
