/*
 * Group Policy snapshot retention for a repository. First, each GPO directory is offered to a
 * callback that removes it only when its collection info says Daily. Then temporary GPO files and
 * GPO directories are trimmed by the date parsed from their names, and finally the common
 * retention runs. Collection info is read through the injected collect-info manager.
 */
using System;
using System.Diagnostics;
using System.IO;
using Ellavan.ADA.Common.Snapshot;
using Ellavan.ADA.Common.Resources;
using Ellavan.Common.Services.IO;

namespace Ellavan.ADA.Common.Repository
{
    public class GroupPolicyRepositoryRetentionPolicy : RepositoryRetentionPolicy
    {
        private readonly ISnapshotInformationManager snapshotInformationManager;
        private readonly IGroupPolicySnapshotCollectInfoManager snapshotCollectInfoManager;

        public GroupPolicyRepositoryRetentionPolicy(ISnapshotInformationManager snapshotInformationManager, IGroupPolicySnapshotCollectInfoManager snapshotCollectInfoManager, Repository repository, int retentionPeriod) : base(repository, retentionPeriod)
        {
            this.snapshotInformationManager = snapshotInformationManager;
            this.snapshotCollectInfoManager = snapshotCollectInfoManager;
        }

        public override void PerformRetentionCore()
        {
            Trace.TraceInformation("Executing GPO repository retention policy");
            PerformRetentionForGpoDirectories();
            PerformFileRetention(Repository.BaseDirectory, UntranslatableRes.TmpFilesForGpoFileTemplate, ADSnaps_Shared_functions.TryParseSnapshotDateTime);
            PerformDirectoryRetention(Repository.BaseDirectory, UntranslatableRes.PartOfName_GPO, ADSnaps_Shared_functions.TryParseSnapshotDateTime);
            PerformCommonRetentionInternal();
        }

        private void PerformRetentionForGpoDirectories()
        {
            // Passes the Daily-only delete as the per-directory action and DateTime.MaxValue as
            // the date argument.
            PerformDirectoryRetention(Repository.BaseDirectory, UntranslatableRes.PartOfName_GPO, ADSnaps_Shared_functions.TryParseSnapshotDateTime, DeleteDirectoryIfOnlyDailyCollectionTypeInside, DateTime.MaxValue);
        }

        private void DeleteDirectoryIfOnlyDailyCollectionTypeInside(string directory)
        {
            GroupPolicySnapshotCollectInfoContainer infoContainer;
            // A directory whose collection info cannot be loaded is treated as Daily, so it is
            // deleted.
            if (!snapshotCollectInfoManager.TryLoad(directory, out infoContainer))
            {
                infoContainer = new GroupPolicySnapshotCollectInfoContainer { CollectionType = DataCollectionType.Daily };
            }

            if (infoContainer.CollectionType == DataCollectionType.Daily)
            {
                // The directory is deleted first, then its make-snapshot-done marker file. The
                // trace line is written even if the directory delete failed, because that failure
                // is only traced.
                DeleteDirectory(directory);
                FileHelper.DeleteFileSafe(GetMakeSnapshotFilePath(directory));
                Trace.TraceInformation("Directory was successfully deleted during Daily GPO files retention: " + directory);
            }
        }

        /// <summary>
        /// Recursive delete. Any failure is traced with its message and the path, then swallowed,
        /// so retention continues.
        /// </summary>
        private void DeleteDirectory(string directory)
        {
            try
            {
                var recursive = true;
                Directory.Delete(directory, recursive);
            }
            catch (Exception ex)
            {
                
                Trace.TraceWarning(UntranslatableRes.GroupPolicyRepositoryRetentionPolicy_DeleteDirectory_Can_t_delete_directory__ + ex.Message
                    + UntranslatableRes.GroupPolicyRepositoryRetentionPolicy_DeleteDirectory_ + directory + UntranslatableRes.GroupPolicyRepositoryRetentionPolicy_DeleteDirectory__);
            }
        }

        /// <summary>
        /// Appends the resource suffix directly to the directory path instead of joining with a
        /// path separator.
        /// </summary>
        private string GetMakeSnapshotFilePath(string directory)
        {
            string path = directory + UntranslatableRes.STR_MAKE_SNAPSHOT_DONE_FILE;

            return path;
        }
    }
}
