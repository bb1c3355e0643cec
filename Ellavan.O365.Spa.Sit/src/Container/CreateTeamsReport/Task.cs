/*
 * Builds a Teams report for one item from the newest zero-session snapshot of that item. The flow
 * reads local sessions, selects and locks that snapshot through the synchronizer, and derives temp
 * raw and temp report paths from the snapshot time. It then writes the report through an archive
 * writer, moves the file into the item's Teams folder and deletes the temp folder. Once report
 * building starts, the snapshot lock is released whether it succeeds or not, and the result is
 * registered as item success or failure under OnContainerCollectData.
 */
using Common.Logging;
using Ellavan.O365.Spa.Core.Teams;
using Ellavan.O365.Spa.Sit.DataClassification;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams;
using Ellavan.O365.Spa.Sit.Snapshot.Processor.Teams.Writer;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;
using Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder;
using Ellavan.Spa.Common.Sit.Task;
using Ellavan.Spa.Common.Sit.Task.Container;
using Ellavan.Spa.Common.Sit.Task.Status;
using System;
using System.IO;
using System.Linq;
using Ellavan.O365.Spa.Sit.Snapshot.Reader;

namespace Ellavan.O365.Spa.Sit.Container.CreateTeamsReport
{
    class Task : NoReportTask<Arguments>
    {
        private readonly ILog _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Assigned in ProcessCreatingReport before ProcessCreatingUnarchivedReport runs, and
        /// shared by the three AutoLock scopes there.
        /// </summary>
        private ILockPolicy _lock;

        public Task()
        {
        }

        protected override void TaskAction(Arguments args, IStatusRegistrator statusRegistrator, CancellationToken ct)
        {
            using (var autoLockZeroSessionSnapshotsSync = new AutoLock(new MonitorResourceLock())) //it should be used default MonitorResourceLock lock policy
            {
                ProcessCreatingReport(args, statusRegistrator, ct);
            }
        }

        private void ProcessCreatingReport(Arguments args, IStatusRegistrator statusRegistrator, CancellationToken ct)
        {
            string teamsSitPath,
                       tempRawTeamsSitFolder = null;

            try
            {
                _logger.Info("Creating teamsreports.");
                IContainerSessionsExtended localSessions;
                // A failed TryGet becomes an OperationCanceledException wrapping the provider's
                // exception, which the outer catch registers as an item failure.
                if (!args.LocalSessionsProvider.TryGet(out localSessions, out Exception exception))
                {
                    throw new OperationCanceledException("LocalSessionsProvider provider doesn't have localSessions", exception);
                }

                // A missing zero session is not treated as an error: the method returns without
                // registering either success or failure.
                if (localSessions.ZeroSession == null)
                {
                    _logger.Info($"Don't contain ZeroSession for container: {args.Item.ContainerId}");
                    return;
                }

                // A null folder name raises OperationCanceledException with an inner
                // ArgumentException, so the item is registered as failed by the catch below.
                if (args.FolderName == null)
                {
                    throw new OperationCanceledException("Failed to get folder root-name", new ArgumentException());
                }

                _lock = new MonitorResourceLock();

                // A non-null result pairs the newest snapshot holder for the item with its key,
                // and that key is already locked for copying to the historical session.
                var zeroSessionSnapshotsByItemIdWrapperResult = GetZeroSessionSnapshotsByTeamWrapper(
                    localSessions, args.Item, args.SnapshotSynchronizer);

                var itemReportPathProvider = new ItemReportPathProvider(args.FolderName);
                // Both temp paths are derived from the folder name and the selected snapshot's
                // time.
                tempRawTeamsSitFolder = itemReportPathProvider.GetTempRawReportPath(zeroSessionSnapshotsByItemIdWrapperResult.Item2.Time);
                teamsSitPath = itemReportPathProvider.GetTempReportPath(zeroSessionSnapshotsByItemIdWrapperResult.Item2.Time);

                // The raw folder and the report file's parent directory are created before the
                // writer opens on these paths.
                FileUtils.CreateDirectory(tempRawTeamsSitFolder, true);
                FileUtils.CreateDirectory(FileUtils.GetParentDirectory(teamsSitPath), true);

                _logger.Info($"Temp tar folder is: {tempRawTeamsSitFolder} ; teamsReports file path is: {teamsSitPath}");

                // The inner try/finally releases the snapshot lock even when writing, moving or
                // deleting throws; the exception then continues to the outer catch.
                try
                {
                    ProcessCreatingUnarchivedReport(itemReportPathProvider, args.Item, tempRawTeamsSitFolder, teamsSitPath, zeroSessionSnapshotsByItemIdWrapperResult.Item1,
                        zeroSessionSnapshotsByItemIdWrapperResult.Item2.Time, statusRegistrator, args.SitObjectClassifier);
                }
                finally
                {
                    // The snapshot lock is released whether or not the build succeeds.
                    args.SnapshotSynchronizer.UnlockSnapshotAfterCopyToHistoricalSession(zeroSessionSnapshotsByItemIdWrapperResult.Item2);
                }
                // Success is registered only after the report was written, moved, the temp folder
                // deleted and the snapshot unlocked.
                statusRegistrator.AddItemSucceeded(ContainerTaskManager.Context.OnContainerCollectData.ToString(),
                                                   args.Item);
            }
            catch (Exception ex)
            {
                // Every exception from the run ends here, including the
                // OperationCanceledExceptions raised above; it is registered against the item and
                // not rethrown.
                statusRegistrator.AddItemFailed(ContainerTaskManager.Context.OnContainerCollectData.ToString(),
                                                args.Item, ex);
            }
        }

        /// <summary>
        /// Works in three phases, each under AutoLock on _lock: write, move, then delete the temp
        /// folder. The first using block disposes the writer and reader before the move starts.
        /// </summary>
        private void ProcessCreatingUnarchivedReport(ItemReportPathProvider itemReportPathProvider, HostItemKey item, string tempRawTeamsSitFolder, string teamsSitPath, ISnapshotHolder zeroSessionSnapshotsByItemId, DateTime zeroSessionTime, IStatusRegistrator statusRegistrator, ISitObjectClassifier sitObjectClassifier)
        {
            using (var autoLockSnapshot = new AutoLock(_lock))
            using (ISnapshotReader reader = zeroSessionSnapshotsByItemId.GetReader<ISnapshotReader>())
            using (IReportWriter writer = ReportWriterFactory.GetNewArchiveTeamReportWriter
                (tempRawTeamsSitFolder, teamsSitPath))
            {
                _logger.Info($"Start creating TeamReport for query: {item}");
                // ReportFactory gets the snapshot reader, archive writer, status registrator and
                // classifier; CreateTeamsReport performs the actual write.
                var reportFactory = new ReportFactory(item, reader, writer, statusRegistrator, sitObjectClassifier);
                reportFactory.CreateTeamsReport();
                _logger.Info($"Successful creating TeamReport for query: {item}");
            }

            using (var autoLockSynchronizer = new AutoLock(_lock)) //it should be used default MonitorResourceLock lock policy
            {
                MakeTeamsSitFolder(item, zeroSessionTime, teamsSitPath);
                _logger.Info($"TeamReport moved to dir: {teamsSitPath}");

            }

            using (var autoLockSynchronizer = new AutoLock(_lock))
            {
                // Deletes the path provider's TempTeamsFolder; a failure here propagates, so the
                // item is registered as failed even though the report was already moved.
                DeleteDirectory(itemReportPathProvider.TempTeamsFolder, item);
                _logger.Info($"Temp tar folder: {itemReportPathProvider.TempTeamsFolder} was deleted");
            }
        }

        /// <summary>
        /// Scans zero-session entries whose key has the same ItemId as the item and keeps the one
        /// with the latest Time. It returns null if no entry matches or the synchronizer refuses
        /// the lock. The caller releases the lock through
        /// UnlockSnapshotAfterCopyToHistoricalSession.
        /// </summary>
        private Tuple<ISnapshotHolder, SnapshotKey> GetZeroSessionSnapshotsByTeamWrapper(
                                                                IContainerSessionsExtended localSessions,
                                                                HostItemKey item,
                                                                ZeroSessionSnapshotsSynchronizer synchronizer)
        {
            ISnapshotHolder zeroSessionSnapshotsByItemId = null;
            SnapshotKey zeroSessionInSnapshotsId = null;

            foreach (var zeroSessionSnapshots
                             in localSessions.ZeroSession.Items
                                 .Where(pair => pair.Key.ItemId == item.ItemId))
            {
                // Times that are equal or earlier are skipped, so on a tie the first entry seen
                // wins; for keys at 10:00, 12:00 and 12:00, the first 12:00 entry is kept.
                if (zeroSessionInSnapshotsId != null && zeroSessionSnapshots.Key.Time.CompareTo(zeroSessionInSnapshotsId.Time) <= 0)
                {
                    continue;
                }

                zeroSessionInSnapshotsId = zeroSessionSnapshots.Key;
                zeroSessionSnapshotsByItemId = zeroSessionSnapshots.Value;
            }

            if (zeroSessionSnapshotsByItemId == null)
            {
                _logger.Info($"ZeroSessionSnapshotsByItemId is null for {item}");
                return null;
            }

            // Only the chosen key is locked, and only after the scan, so the other snapshots of
            // the item stay untouched.
            if (!synchronizer.TryLockSnapshotForCopyToHistoricalSession(zeroSessionInSnapshotsId))
            {
                _logger.Info($"Failed to lock zeroSessionSnapshotsByItemId for item: {item}");
                return null;
            }

            return new Tuple<ISnapshotHolder, SnapshotKey>(zeroSessionSnapshotsByItemId, zeroSessionInSnapshotsId);
        }

        /// <summary>
        /// The final location comes from TeamsHelper using the container id, item id and snapshot
        /// time. The folder is created first, then the temp file is moved in. The two-argument
        /// File.Move throws IOException if the destination file already exists.
        /// </summary>
        private void MakeTeamsSitFolder(HostItemKey item, DateTime time, string sitFileTempPath)
        {
            string sitFolderPath;
            string sitFilePath;

            sitFolderPath = TeamsHelper.GetTeamsSitFolder(item.ContainerId, item.ItemId);
            sitFilePath = TeamsHelper.GetTeamsSitFile(item.ContainerId, item.ItemId, time);

            FileUtils.CreateDirectory(sitFolderPath, true);

            File.Move(sitFileTempPath, sitFilePath);
        }

        /// <summary>
        /// The error is logged and rethrown so it reaches the outer catch and the item is
        /// registered as failed.
        /// </summary>
        private void DeleteDirectory(string tempTeamsFolder, HostItemKey item)
        {
            try
            {
                string folder = tempTeamsFolder;
                DeleteDirectoryRecursive(folder);
            }
            catch (Exception ex)
            {
                _logger.Error($"Failed while deleting temp tar folder: {tempTeamsFolder} for {item}. {ex}");
                throw;
            }
        }

        /// <summary>
        /// Deletes depth-first: files first, then each subdirectory through recursion, then the
        /// now-empty directory. For example, path/a.txt and path/sub/b.txt delete a.txt, then
        /// b.txt, then sub, and finally path.
        /// </summary>
        public static void DeleteDirectoryRecursive(string path)
        {
            foreach (string subFile in Directory.GetFiles(path))
            {
                // Resetting attributes to Normal lets read-only files be deleted, since
                // File.Delete rejects read-only files.
                File.SetAttributes(subFile, FileAttributes.Normal);
                File.Delete(subFile);
            }

            foreach (string subDir in Directory.GetDirectories(path))
            {
                DeleteDirectoryRecursive(subDir);
            }

            // The non-recursive delete requires an empty directory, which the two loops above
            // guarantee.
            Directory.Delete(path, false);
        }
    }
}
