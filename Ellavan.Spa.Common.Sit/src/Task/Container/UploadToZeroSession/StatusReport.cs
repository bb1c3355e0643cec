/*
 * Picks the newest of a set of snapshot files, judged by the timestamp in each file name. It
 * stores that file in the local zero session under a key built from the host item and the
 * timestamp, then deletes the source files. Arguments carries the inputs and Report records the
 * key and the outcome. Task lets only one run proceed at a time through a static lock, and
 * coordinates creating and removing holders through ZeroSessionSnapshotsSynchronizer. The result
 * is registered under a Teams or an EntraId database context, while an unavailable provider
 * propagates as cancellation.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Common.Logging;

using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Data.Utils;
using Ellavan.Spa.Common.Provider;
using Ellavan.Spa.Common.Sit.Catalog;
using Ellavan.Spa.Common.Sit.Catalog.ContainerSessions;
using Ellavan.Spa.Common.Sit.Catalog.Session;
using Ellavan.Spa.Common.Sit.Catalog.SnapshotHolder;
using Ellavan.Spa.Common.Sit.Database;
using Ellavan.Spa.Common.Sit.Task.Status;

namespace Ellavan.Spa.Common.Sit.Task.Container.UploadToZeroSession
{
    #region Arguments

    /// <summary>
    /// Inputs for one run, fixed at construction. Snapshots holds file paths whose names, without
    /// extension, must parse as universal-time timestamps.
    /// </summary>
    internal class Arguments : ContainerTaskArguments
    {
        #region Data

        private readonly HostItemKey item;
        private readonly bool isForTeams;
        private readonly IEnumerable<string> snapshots;
        private readonly IProvider<IContainerSessionsExtended> localSessionsProvider;
        private readonly ZeroSessionSnapshotsSynchronizer zeroSessionSynchronizer;

        #endregion

        #region Ctor

        public Arguments(
            Guid containerId,
            HostItemKey item,
            bool isForTeams, 
            IEnumerable<string> snapshots,
            IProvider<IContainerSessionsExtended> localSessionsProvider,
            ZeroSessionSnapshotsSynchronizer zeroSessionSynchronizer)
            : base(containerId)
        {
            this.item = item;
            this.snapshots = snapshots;
            this.localSessionsProvider = localSessionsProvider;
            this.zeroSessionSynchronizer = zeroSessionSynchronizer;

            // IsForTeams only selects which status context the run is registered under.
            this.isForTeams = isForTeams;
        }

        #endregion

        #region Properties

        public HostItemKey Item => item;

        public bool IsForTeams => isForTeams;

        public IEnumerable<string> Snapshots => snapshots;

        public IProvider<IContainerSessionsExtended> LocalSessionsProvider => localSessionsProvider;

        public ZeroSessionSnapshotsSynchronizer ZeroSessionSynchronizer => zeroSessionSynchronizer;

        #endregion
    }

    #endregion
    #region Report

    /// <summary>
    /// SnapshotKey is set as soon as the newest file is chosen, so it may hold a value even when
    /// the run fails. IsUploadSucceeded, which gates the description, is set only after success has
    /// been registered.
    /// </summary>
    internal class Report : TaskReport
    {
        #region Data

        private bool isUploadSucceeded;
        private SnapshotKey snapshotKey;

        #endregion

        #region Properties

        public bool IsUploadSucceeded
        {
            get => isUploadSucceeded;
            set => isUploadSucceeded = value;
        }

        public SnapshotKey SnapshotKey
        {
            get => snapshotKey;
            set => snapshotKey = value;
        }

        #endregion
        #region TaskReport implementation

        public override bool IsDescriptionAvailable => IsUploadSucceeded;

        public override string GetDescription()
        {
            return new System.Text.StringBuilder("New snapshot: ").Append(SnapshotKey).ToString();
        }

        #endregion
    }

    #endregion
    #region Task

    internal class Task : FullTask<Arguments, Report>
    {
        #region Data

        private static int bufferSize = 4 * 1024;
        
        /// <summary>
        /// Static, so runs of every Task instance in the process are serialised on this one lock.
        /// </summary>
        private static object lockObject = new object();

        private static ILog log = LogManager.GetCurrentClassLogger();

        #endregion

        #region FullTask overriding

        protected override void TaskAction(Arguments arguments, ref Report report, IStatusRegistrator statusRegistrator, System.Threading.CancellationToken cancellationToken)
        {
            var lockTaken = false;

            try
            {
                // The lockTaken flag makes Exit run only if Enter actually acquired the lock.
                System.Threading.Monitor.Enter(lockObject, ref lockTaken);

                TaskMethod(arguments, ref report, statusRegistrator, cancellationToken);
            }
            finally
            {
                if (lockTaken)
                {
                    System.Threading.Monitor.Exit(lockObject);
                }
            }
        }

        #endregion

        #region Helpers

        private static void TaskMethod(Arguments arguments, ref Report report, IStatusRegistrator statusRegistrator, System.Threading.CancellationToken cancellationToken)
        {
            var context = arguments.IsForTeams ? ContainerTaskManager.Context.UploadZeroSnapshotToTeamsDb : ContainerTaskManager.Context.UploadZeroSnapshotToEntraIdDb;

            try
            {
                // Starts at DateTime.MinValue and replaces the candidate only when a timestamp is
                // strictly greater. If names parse to T1 < T2 = T3, the first file at T2 wins. An
                // empty Snapshots leaves the key at MinValue and maxFilePath empty.
                var maxDateTime = DateTime.MinValue;
                var maxFilePath = string.Empty;
                    
                foreach (var snapshot in arguments.Snapshots)
                {
                    DateTime dateTime;

                    if (!(DateTimeHelper.TryConvertFromUniversalTimeZoneString(Path.GetFileNameWithoutExtension(snapshot), out dateTime)))
                    {
                        // One unparsable name aborts the run before anything is written. It is
                        // caught below as a failure, so no files are deleted.
                        throw new ArgumentException("Snapshot file " + snapshot + " was not renamed as expected.", "snapshots");
                    }

                    if (dateTime.CompareTo(maxDateTime) > 0)
                    {
                        maxDateTime = dateTime;
                        maxFilePath = snapshot;
                    }
                }

                var key = new SnapshotKey(arguments.Item.ItemId, arguments.Item.ItemValue, maxDateTime);

                report.SnapshotKey = key;

                IContainerSessionsExtended containerSessionsExtended;
                Exception ex;
                if (!(arguments.LocalSessionsProvider.TryGet(out containerSessionsExtended, out ex)))
                {
                    throw new OperationCanceledException(AppSettings.Current.TaskOtherSessionErrorMessage, ex);
                }

                // The chosen source file is removed early only when the snapshot is present in the
                // zero session. A delete error there is rethrown and fails the run.
                if (PrepareZeroSession(containerSessionsExtended.ZeroSession, key, maxFilePath, arguments.ZeroSessionSynchronizer, report))
                {
                    RemoveSnapshotIfNecessary(maxFilePath, key, arguments.ZeroSessionSynchronizer, arguments.Item);
                }

                // Deletes every listed file that still exists; errors are only logged, so they
                // cannot turn the run into a failure.
                DeleteSnapshots(arguments.Item, arguments.Snapshots);
    
                statusRegistrator.AddContainerSucceeded(context.ToString(), arguments.ContainerId);

                report.IsUploadSucceeded = true;
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception exception)
            {
                statusRegistrator.AddContainerFailed(context.ToString(), arguments.ContainerId, exception);
            }
        }

        /// <summary>
        /// Skips paths that no longer exist, such as the newest file already removed by
        /// RemoveSnapshotIfNecessary.
        /// </summary>
        private static void DeleteSnapshots(HostItemKey item, IEnumerable<string> filePaths)
        {
            string filePath = default;
            
            foreach (var snapshot in filePaths)
            {
                filePath = snapshot;

                if (!(System.IO.File.Exists(filePath)))
                {
                    continue;
                }

                try
                {
                    var fullPath = filePath;

                    System.IO.File.Delete(fullPath);
                }
                catch (Exception exception)
                {
                    log.Error($"Unable to remove zero-session snapshot file {filePath} for {item} with {exception}");
                }
            }

        }

        /// <summary>
        /// Leaves the file in place while the synchronizer reports the key as Creating. Otherwise
        /// it deletes the file, and a delete error is logged and rethrown.
        /// </summary>
        private static void RemoveSnapshotIfNecessary(string filePath, SnapshotKey key, ZeroSessionSnapshotsSynchronizer zeroSessionSynchronizer, HostItemKey item)
        {
            Exception ex;
            var status = zeroSessionSynchronizer.GetSnapshotStatus(key);

            if (status == SnapshotStatus.Creating)
            {
                return;
            }
            
            try
            {
                var fullPath = filePath;

                System.IO.File.Delete(fullPath);
            }
            catch (Exception exception)
            {
                ex = exception;

                log.Error($"Unable to remove zero-session snapshot file {filePath} for {item} with {ex}");
                    
                throw;
            }
        }

        /// <summary>
        /// Returns whether the snapshot is treated as present. It returns true after a fresh save,
        /// and true whenever a holder already existed, whether that holder was complete or
        /// rewritten. It returns false only when the key was absent and the creation lock could not
        /// be taken.
        /// </summary>
        private static bool PrepareZeroSession(ISession session, SnapshotKey key, string filePath, ZeroSessionSnapshotsSynchronizer zeroSessionSynchronizer, Report report)
        {
            ISnapshotHolder holder;
            
            var isSnapshotCreated = false;

            if (!(session.Items.TryGetValue(key, out holder)))
            {
                isSnapshotCreated = TrySaveSnapshot(session, key, filePath, zeroSessionSynchronizer, report);
            }
            else
            {
                if (!(holder.IsFullyWritten()))
                {
                    // An incomplete holder is removed before the save is retried. If the removal
                    // lock is not obtained, the deletion is silently skipped.
                    TryDeleteSnapshot(session, key, zeroSessionSynchronizer);

                    isSnapshotCreated = TrySaveSnapshot(session,key,filePath, zeroSessionSynchronizer, report);
                }

                isSnapshotCreated = true;
            }

            return isSnapshotCreated;
        }

        /// <summary>
        /// If another party holds the creation lock, returns false without touching the session.
        /// Otherwise it creates the holder, copies the file in, marks the holder fully written and
        /// returns true. On error the holder is deleted, the error logged and rethrown. Once the
        /// creation lock is taken, it is released in every case.
        /// </summary>
        private static bool TrySaveSnapshot(ISession session, SnapshotKey key, string filePath, ZeroSessionSnapshotsSynchronizer zeroSessionSynchronizer, Report report)
        {
            ISnapshotHolder snapshotHolder = null;
            System.IO.Stream readerStream = null;

            if (zeroSessionSynchronizer.TryLockSnapshotForCreating(key))
            {
                try
                {
                    var holder = session.Create(key);

                    snapshotHolder = holder;

                    using (var stream = System.IO.File.Open(filePath, FileMode.Open))
                    {
                        readerStream = stream;

                        using (var writerStream = snapshotHolder.CreateRawWriter())
                        {
                            StreamUtils.CopyTo(readerStream, writerStream, bufferSize);
                        }

                        // Marked only after the writer has been disposed, so a holder is flagged
                        // complete only once its data has been written out.
                        snapshotHolder.MarkAsFullyWritten();
                    }
                    
                    return true;
                }
                catch (Exception exception)
                {
                    session.Delete(key);
                    
                    log.Info($"Unable to save zero-session snapshot with {exception}");

                    throw;
                }
                finally
                {
                    zeroSessionSynchronizer.UnlockSnapshotAfterCreating(key);
                }
            }

            return false;
        }

        /// <summary>
        /// Deletes the holder only when the removal lock is acquired, and releases the lock in
        /// finally even if Delete throws.
        /// </summary>
        private static void TryDeleteSnapshot(ISession session, SnapshotKey key, ZeroSessionSnapshotsSynchronizer zeroSessionSynchronizer)
        {
            var snapshotKeyLoc = key;
            
            if (!(zeroSessionSynchronizer.TryLockSnapshotForRemoving(snapshotKeyLoc)))
            {
                return;
            }
            
            try
            {
                session.Delete(key);
            }
            finally
            {
                zeroSessionSynchronizer.UnlockSnapshotAfterRemoving(key);
            }
        }

        #endregion
    }
    #endregion
}
