/*
 * Redistributes one item's short-term data from its old folder into the repositories of the items
 * that now own it. The archive pass handles three container GUIDs. For each one it targets the
 * item's own repository when the GUID equals the audit system's Id, and otherwise the first scope
 * found for that container. It then moves the top-level archive files whose extension
 * ExtentionMetaData gives for that GUID. The real-time pass moves *.settings.xml files and one
 * resource-named file into either the item's own real-time folder or that of the first scope under
 * RealTimeSATGuid1. Same-named targets are deleted before every move.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ellavan.ADA.Common;
using static Ellavan.ADA.Common.Configuration;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Properties;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.Workflow.Upgrade
{
    public class ShortTermNewNamesMigration
    {
        readonly string _oldItemPath;
        readonly AuditSystemCommonSettings _auditSystemSettings;
        readonly ScopeCommonSettings _itemSettings;
        readonly string _newStaPath;

        /// <summary>
        /// The three container GUIDs whose archive files are split out, processed in this order.
        /// Each GUID selects its own file extension, so each loop pass moves a distinct set of
        /// files.
        /// </summary>
        readonly List<Guid> _containersWithItemRemoved = new List<Guid>()
        {
            new Guid(Constants.RealTimeSATGuid1),
            new Guid(Constants.RealTimeSATGuid2),
            new Guid(Constants.RealTimeSATGuid4_IIS)
        };

        public ShortTermNewNamesMigration(string oldItemPath,
            string newStaPath, ScopeCommonSettings itemSettings, AuditSystemCommonSettings auditSystemSettings)
        {
            _oldItemPath = oldItemPath;
            _newStaPath = newStaPath;
            _itemSettings = itemSettings;
            _auditSystemSettings = auditSystemSettings;
        }

        public void Migrate()
        {
            MigrateAuditArchive();
            MigrateRealTimeDirectory();
        }

        /// <summary>
        /// Does nothing when the old folder has no AuditArchive subfolder. Otherwise it builds one
        /// target repository per container GUID under the new archive root.
        /// </summary>
        void MigrateAuditArchive()
        {
            var archivePath = Path.Combine(_oldItemPath, UntranslatableRes.AuditArchiveDirectoryName);
            if (!Directory.Exists(archivePath))
            {
                Trace.TraceInformation(Resources.Archive_Directory + archivePath + Resources.Doesnt_Exist);
                return;
            }

            Trace.TraceInformation(Resources.Migration_StaPath_Migrate_Long_Term_Files + archivePath + ".");

            foreach (var containerItem in _containersWithItemRemoved)
            {
                Repository newRepository;
                // When the audit system is this container, the files stay with the same item name
                // and id, only under the new archive root.
                if (containerItem == _auditSystemSettings.Id)
                {
                    newRepository = RepositoryFactory.CreateRepository(_newStaPath, _itemSettings.Name, _itemSettings.Id);
                }
                else
                {
                    // Looks up scopes for this container GUID under the audit system's container.
                    // No match skips just this GUID; several matches use the first, after a
                    // warning.
                    var containerItems = CommonContainerScopes.GetScopesForContainer(_itemSettings, _auditSystemSettings.ContainerId, containerItem);
                    if (containerItems.Count == 0)
                    {
                        Trace.TraceInformation(string.Format(Resources.Upgrade_Item_With_Different_Guid_Container_Parent_Item_not_Found, _itemSettings.Name, containerItem) + Resources.Archives_Files_Will_Not_Be_Migrated);
                        continue;
                    }
                    if (containerItems.Count > 1)
                    {
                        Trace.TraceWarning(string.Format(Resources.Upgrade_More_Than_Item_With_Different_Guid_Container_On_Parent_Item_Found_choose_First, containerItem, _itemSettings.Name));
                    }

                    Trace.TraceInformation(string.Format(Resources.Upgrade_Item_With_Different_Guid_Container_Parent_Item_Found, _itemSettings.Id, containerItem));
                    newRepository = RepositoryFactory.CreateRepository(_newStaPath, containerItems[0].Name, containerItems[0].Id);
                }

                var newArchivePath = newRepository.AuditArchiveDirectory;
                MigrateAuditArchive(archivePath, newArchivePath, containerItem);
            }
        }

        /// <summary>
        /// Only top-level files with the container's extension are moved. For an extension "x" the
        /// filter is "*.x". Nothing is created at the target when no file matches.
        /// </summary>
        void MigrateAuditArchive(string oldArchivePath, string newArchivePath, Guid containerItemId)
        {
            if (!Directory.Exists(oldArchivePath))
            {
                return;
            }

            string fileExtention = ExtentionMetaData.GetFBufferFileExtention(containerItemId);
            string fileFilter = "*." + fileExtention;

            var nwfFileNames = Directory.GetFiles(oldArchivePath, fileFilter, SearchOption.TopDirectoryOnly).ToList();
            if (nwfFileNames.Count == 0)
            {
                Trace.TraceInformation(Resources.Archive_Directory + oldArchivePath + Resources.Doesnt_Contains_Filtered_by + fileFilter + Resources.Aal_Upgrade_Directory_no_Aal_Files_and_file_not_Found);
                return;
            }

            if (!Directory.Exists(newArchivePath))
            {
                Directory.CreateDirectory(newArchivePath);
            }

            foreach (var oldArchiveFileName in nwfFileNames)
            {
                var newArchiveFileName = System.IO.Path.Combine(newArchivePath, System.IO.Path.GetFileName(oldArchiveFileName));
                Trace.TraceInformation(Resources.Moving_Archive_File + oldArchiveFileName + "=>" + newArchiveFileName + Resources.Dot);
                if (File.Exists(newArchiveFileName))
                {
                    File.Delete(newArchiveFileName);
                }

                File.Move(oldArchiveFileName, newArchiveFileName);
            }
        }

        private void MigrateRealTimeDirectory()
        {
            string oldRealtimeDirectory = System.IO.Path.Combine(_oldItemPath, UntranslatableRes.RealTimeDirectoryName);
            if (!Directory.Exists(oldRealtimeDirectory))
            {
                Trace.TraceInformation(Resources.RealTimeDirectory + oldRealtimeDirectory + Resources.Doesnt_Exist);
                return;
            }

            Repository newRepository = null;
            // Only an audit system whose Id is RealTimeSATGuid1 keeps real-time data in the item's
            // own repository. Any other Id sends it to the first scope found under the
            // RealTimeSATGuid1 container.
            if (_auditSystemSettings.Id == new Guid(Constants.RealTimeSATGuid1))
            {
                Trace.TraceInformation(string.Format(Resources.Upgrade_Local_Info_Is_In_Existing_Item, _itemSettings.Id));
                newRepository = RepositoryFactory.CreateRepository(_newStaPath, _itemSettings.Name, _itemSettings.Id);
            }
            else
            {
                Trace.TraceInformation(string.Format(Resources.Upgrade_New_Types_Is_In_Existing_Item, _itemSettings.Id));
                Trace.TraceInformation(Resources.Parent_Item + _itemSettings.Name + Resources.Dot);
                var parentItems = CommonContainerScopes.GetScopesForContainer(_itemSettings, _auditSystemSettings.ContainerId, new Guid(Constants.RealTimeSATGuid1));
                if (parentItems.Count == 0)
                {
                    // Without such a parent scope there is no target, so the real-time folder is
                    // left as it is.
                    Trace.TraceInformation(Resources.Upgrade_Parent + _itemSettings.Name + Resources.Not_Found_Nothing_To_Migrate);
                    return;
                }
                else
                {
                    if (parentItems.Count > 1)
                    {
                        Trace.TraceWarning(Resources.Upgrade_More_Than_One_Scope + _itemSettings.Name + Resources.Upgrade_More_Than_One_Scope_choose_first);
                    }
                    newRepository = RepositoryFactory.CreateRepository(_newStaPath, parentItems[0].Name, parentItems[0].Id);
                }
            }
            var newRealtimeDirectory = newRepository.RealTimeDirectory;
            MigrateRealTimeDirectory(oldRealtimeDirectory, newRealtimeDirectory);
        }

        /// <summary>
        /// Unlike the archive move, this continues when no *.settings.xml file matches, so the
        /// single resource-named file is still moved.
        /// </summary>
        private static void MigrateRealTimeDirectory(string oldRealtimeDirectory, string newRealtimeDirectory)
        {
            Trace.TraceInformation(Resources.Upgrade_Realtime_At + oldRealtimeDirectory + Resources.Upgrade_Realtime_To + newRealtimeDirectory);
            if (!Directory.Exists(oldRealtimeDirectory))
            {
                return;
            }

            var nwfFileNames = Directory.GetFiles(oldRealtimeDirectory, "*.settings.xml", SearchOption.TopDirectoryOnly);
            if (nwfFileNames.Length == 0)
            {
                Trace.TraceInformation(Resources.Aal_Upgrade_Directory_no_Aal_Files_and_file_not_Found);
            }

            if (!Directory.Exists(newRealtimeDirectory))
            {
                Directory.CreateDirectory(newRealtimeDirectory);
            }

            foreach (var oldRealTimeFileName in nwfFileNames)
            {
                var newRealTimeName = System.IO.Path.Combine(newRealtimeDirectory, System.IO.Path.GetFileName(oldRealTimeFileName));
                Trace.TraceInformation(Resources.Moving_Realtime_File + oldRealTimeFileName + Resources.Upgrade_Realtime_To + newRealTimeName);
                if (File.Exists(newRealTimeName))
                {
                    File.Delete(newRealTimeName);
                }

                File.Move(oldRealTimeFileName, newRealTimeName);
            }
            Trace.TraceInformation(Resources.Migrating_Realtime + oldRealtimeDirectory + Resources.Upgrade_Realtime_To + newRealtimeDirectory);

            Trace.TraceInformation(Resources.Geting_Last_File_From_Recent_Eventlogs_Folder);
            // A single file at a resource-defined path relative to the old real-time folder, moved
            // to the same relative path under the new folder.
            var recentFilePath = Path.Combine(oldRealtimeDirectory, ResourceStrings.LookupString(2110823388));
            if (!File.Exists(recentFilePath))
            {
                Trace.TraceInformation(ResourceStrings.LookupString(2110822970) + recentFilePath);
            }
            else
            {
                // The RecentFilesDirectory folder is created under the new real-time folder before
                // the file is moved.
                var destArchive = Path.Combine(newRealtimeDirectory, Constants.RecentFilesDirectory);
                if (!Directory.Exists(destArchive))
                {
                    Directory.CreateDirectory(destArchive);
                }

                var destFileName = Path.Combine(newRealtimeDirectory, ResourceStrings.LookupString(2110823388));
                if (File.Exists(destFileName))
                {
                    File.Delete(destFileName);
                }

                File.Move(recentFilePath, destFileName);
            }
            Trace.TraceInformation(ResourceStrings.LookupString(2110827724));
        }
    }
}
