/*
 * Moves one domain's short-term data from an old archive root to a new one. Migrate runs a fixed
 * sequence. It first moves the TimeOffsetManager file and the SACL and DACL files between the AAL
 * folders computed for the domain under each root. Then, for the item folder, it copies the
 * top-level file that sorts last and the gp-snapshots-* folder that sorts last, moves the
 * real-time folder and the report-cache entry, and moves files matching a resource-defined mask.
 * Before each File.Move an existing target is deleted, because File.Move fails when the
 * destination already exists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ellavan.ADA.Common.AAL;
using static Ellavan.ADA.Common.Configuration;
using Ellavan.ADA.Common.Repository;
using Ellavan.ADA.PermTrack;
using Ellavan.ADA.Properties;
using Ellavan.Auditing.Properties;
using Ellavan.Auditing.Upgrade;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.ConfigurationPersistence;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Threading;
using FileHelper = Ellavan.Common.Services.IO.FileHelper;
using Ellavan.AuditCore.Node.IO;
using NodeSrv;
using Ellavan.AuditCoreHelpers.SetAuditConfiguration;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Resources;
namespace Ellavan.ADA.Workflow.Upgrade
{
    public class ShortTermMigration
    {
        private readonly string _oldStaPath;
        private readonly string _oldItemPath;
        private readonly string _newStaPath;
        readonly string _newItemPath;
        readonly string _domain;

        public ShortTermMigration(string oldStaPath, string oldItemPath, string newStaPath, string domain)
        {
            _oldStaPath = oldStaPath;
            _oldItemPath = oldItemPath;
            _newStaPath = newStaPath;
            _domain = domain;
            // The new item folder is derived from the new archive root and the domain, while the
            // old item folder is passed in as given.
            _newItemPath = RepositoryHelper.CreateRepositoryPath(newStaPath, domain);
        }

        static readonly string RealTimeDirectoryName = UntranslatableRes_Auditing.RealTimeDirectoryName;
        static readonly string AuditArchiveDirectoryName = UntranslatableRes_Auditing.AuditArchiveDirectoryName;
        /// <summary>
        /// A two-part relative path joined with a backslash. MigrateRealTimeDirectory checks for it
        /// with File.Exists and moves it as a file.
        /// </summary>
        static readonly string ReportsDirectoryName = AuditArchiveDirectoryName + @"\" + UntranslatableRes_Auditing.ReportCacheDirectoryName;

        public void Migrate()
        {
            // The AAL step works from the two archive roots; every later step works from the two
            // item folders.
            MoveAalFilesToAlignedAalPath();

            Trace.TraceInformation(Resources.DataCollection_Files + _oldItemPath);
            MigrateAuditArchive(_oldItemPath, _newItemPath);
            CopyCurrentGpSnapshot(_oldItemPath, _newItemPath);
            MigrateRealTimeDirectory(_oldItemPath, _newItemPath);
            MigrateReportsDirectory(_oldItemPath, _newItemPath);
        }

        /// <summary>
        /// Returns early when the old AAL folder is missing, so nothing about AAL is moved in that
        /// case. Otherwise it creates the new AAL folder before anything is moved into it.
        /// </summary>
        void MoveAalFilesToAlignedAalPath()
        {
            AalPathObtainer aalPathObtainer = new AalPathObtainer();
            var oldAalPath = aalPathObtainer.GetAalPath(_domain, _oldStaPath);

            if (!Directory.Exists(oldAalPath))
            {
                Trace.TraceInformation(Resources.Aal_Upgrade_Directory + oldAalPath + Resources.Aal_Upgrade_Doesnt_Exist);
                return;
            }

            var newAalPath = aalPathObtainer.GetAalPath(_domain, _newStaPath);

            if (!Directory.Exists(newAalPath))
            {
                Directory.CreateDirectory(newAalPath);
            }

            Trace.TraceInformation(Resources.Aal_Upgrade_Directory + oldAalPath + Resources.Aal_Upgrade_Directory_Migration);

            MigrateAcls(oldAalPath, newAalPath);
            MigrateAdminAuditLogFile(oldAalPath, newAalPath);
        }

        /// <summary>
        /// Despite its name, this moves only the single TimeOffsetManager.Filename file, and only
        /// when it exists.
        /// </summary>
        static void MigrateAcls(string oldAalPath, string newAalPath)
        {
            var fileName = System.IO.Path.Combine(oldAalPath, TimeOffsetManager.Filename);
            if (File.Exists(fileName))
            {
                var newFileName = System.IO.Path.Combine(newAalPath, TimeOffsetManager.Filename);
                if (File.Exists(newFileName))
                {
                    File.Delete(newFileName);
                }

                File.Move(fileName, newFileName);
            }
        }

        /// <summary>
        /// Moves every file matching the SACL or DACL mask into the new AAL folder under the same
        /// file name, so any same-named target is replaced. Logs and returns when neither mask
        /// matches.
        /// </summary>
        static void MigrateAdminAuditLogFile(string oldAalPath, string newAalPath)
        {
            var aalAcls = Directory.GetFiles(oldAalPath, Resources.Aal_Upgrade_File_Mask_SACL).ToList();
            aalAcls.AddRange(Directory.GetFiles(oldAalPath, Resources.Aal_Upgrade_File_Mask_DACL));
            if (aalAcls.Count == 0)
            {
                Trace.TraceInformation(Resources.Aal_Upgrade_Directory + oldAalPath + Resources.Aal_Upgrade_Directory_no_Aal_Files_and_file_not_Found);
                return;
            }

            if (!Directory.Exists(newAalPath))
            {
                Directory.CreateDirectory(newAalPath);
            }

            foreach (var fileName in aalAcls)
            {
                Trace.TraceInformation(Resources.Moving_Aal + fileName);

                var newFileName = System.IO.Path.Combine(newAalPath, System.IO.Path.GetFileName(fileName));
                if (File.Exists(newFileName))
                {
                    File.Delete(newFileName);
                }

                File.Move(fileName, newFileName);
            }
        }

        /// <summary>
        /// Moves top-level files of the old item folder that match a resource-defined mask. This
        /// runs last in Migrate, after the real-time folder and the report-cache entry have already
        /// been moved.
        /// </summary>
        static void MigrateReportsDirectory(string oldItemPath, string newItemPath)
        {
            var filePathes = Directory.GetFiles(oldItemPath, ResourceStrings.LookupString(2110825828)).ToList();
            if (filePathes.Count == 0)
            {
                Trace.TraceInformation(ResourceStrings.LookupString(2110825818) + oldItemPath + Resources.Aal_Upgrade_Directory_no_Aal_Files_and_file_not_Found);
                return;
            }

            if (!Directory.Exists(newItemPath))
            {
                Directory.CreateDirectory(newItemPath);
            }

            foreach (var filePath in filePathes)
            {
                Trace.TraceInformation(ResourceStrings.LookupString(2110825220) + filePath);

                var newFilePath = System.IO.Path.Combine(newItemPath, System.IO.Path.GetFileName(filePath));
                if (File.Exists(newFilePath))
                {
                    File.Delete(newFilePath);
                }

                File.Move(filePath, newFilePath);
            }
        }

        /// <summary>
        /// Copies, with overwrite, only the top-level file that sorts last under
        /// SnapshotFileDateComparer. For example, of three files only the one ending the sorted
        /// list is copied, and all of the old files stay in place. A missing old folder ends the
        /// method silently.
        /// </summary>
        static void MigrateAuditArchive(string oldItemPath, string newItemPath)
        {
            if (!Directory.Exists(oldItemPath))
            {
                return;
            }

            var filePathes = Directory.GetFiles(oldItemPath, "*").ToList();
            filePathes.Sort(new SnapshotFileDateComparer());
            if (filePathes.Count == 0)
            {
                Trace.TraceInformation(ResourceStrings.LookupString(2110825935));
                return;
            }

            var filePath = filePathes.Last();
            Trace.TraceInformation(Resources.Moving_RealTime_File + filePath);

            if (!Directory.Exists(newItemPath))
            {
                Directory.CreateDirectory(newItemPath);
            }

            File.Copy(filePath, System.IO.Path.Combine(newItemPath, System.IO.Path.GetFileName(filePath)), true);
        }

        /// <summary>
        /// Picks, among the gp-snapshots-* subfolders, the one that sorts last under
        /// SnapshotFileDateComparer. It copies that folder into the target under the same folder
        /// name and leaves the source in place.
        /// </summary>
        public static void CopyCurrentGpSnapshot(string sourceDirectory, string targetDirectory)
        {
            if (!Directory.Exists(sourceDirectory))
            {
                return;
            }

            var gpSnapshotDirs = Directory.GetDirectories(sourceDirectory, "gp-snapshots-*").ToList();
            gpSnapshotDirs.Sort(new SnapshotFileDateComparer());
            if (gpSnapshotDirs.Count != 0)
            {
                var dir = gpSnapshotDirs.Last();
                Trace.TraceInformation("Copy GP Snapshot containing current GP state " + dir);

                var targetDir = System.IO.Path.Combine(targetDirectory, System.IO.Path.GetFileName(dir));
                FileHelper.CopyDirectory(dir, targetDir, true);
            }
            else
            {
                Trace.TraceInformation("GP Snapshot containing current GP state was not found");
            }
        }

        /// <summary>
        /// Moves the whole real-time folder with FileHelper.MoveDirectory, then moves the
        /// report-cache path as a file. The two steps are independent, so a missing real-time
        /// folder does not stop the second one.
        /// </summary>
        static void MigrateRealTimeDirectory(string oldItemPath, string newItemPath)
        {
            if (!Directory.Exists(oldItemPath))
            {
                return;
            }

            var oldRealTimeDirectoryPath = Path.Combine(oldItemPath, RealTimeDirectoryName);
            if (Directory.Exists(oldRealTimeDirectoryPath))
            {
                Trace.TraceInformation("reports directory was found: " + oldRealTimeDirectoryPath);
                FileHelper.MoveDirectory(oldRealTimeDirectoryPath, Path.Combine(newItemPath, RealTimeDirectoryName));
            }
            else
            {
                Trace.TraceInformation("reports directory was not found: " + oldRealTimeDirectoryPath);
            }

            var oldReportsFilePath = Path.Combine(oldItemPath, ReportsDirectoryName);
            if (File.Exists(oldReportsFilePath))
            {
                Trace.TraceInformation("UserMetadata file was found: " + oldReportsFilePath);
                var auditArchiveDirectory = Path.Combine(newItemPath, AuditArchiveDirectoryName);
                if (!Directory.Exists(auditArchiveDirectory))
                {
                    // The AuditArchive folder is created first because File.Move does not create
                    // the destination's parent folder.
                    Directory.CreateDirectory(auditArchiveDirectory);
                }
                var newReportsFilePath = Path.Combine(newItemPath, ReportsDirectoryName);
                if (File.Exists(newReportsFilePath))
                {
                    File.Delete(newReportsFilePath);
                }
                File.Move(oldReportsFilePath, newReportsFilePath);
            }
            else
            {
                Trace.TraceInformation("UserMetadata file was not found: " + oldReportsFilePath);
            }
        }
    }
}
