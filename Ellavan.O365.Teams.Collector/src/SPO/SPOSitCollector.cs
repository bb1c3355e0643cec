/*
 * Finds zip snapshots in a working folder whose base names are timestamps in
 * SPO_SIT_SESSION_FORMAT, waits for one when none is present, and moves the chosen one into a
 * per-session folder under the sessions storage folder. Calls run in order: GetAvailableSession
 * returns the newest snapshot time, ObtainSession moves that snapshot and sets the base session,
 * and Finish runs the base finish. When closing, Finish then hands the session to SessionHelper
 * and deletes working-folder snapshots not newer than the session. Failures while obtaining or
 * moving a snapshot are written to the health log as errors and thrown as
 * HandledTeamsCollectorException.
 */
using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.Common.Logging;
using Ellavan.O365.Teams.Common.Logging.HealthLog;
using Ellavan.O365.Teams.Common.Properties;
using Ellavan.O365.Teams.Common.Utils;
using Ellavan.O365.Teams.Common.Utils.Extensions;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using static Ellavan.O365.Teams.Common.Utils.DateTimeUtil;

namespace Ellavan.O365.Teams.Collector.SPO
{
    public class SPOSitCollector : SPOCollectorBase, ISitCollector
    {
        public const string SPO_SIT_SESSION_FORMAT = "yyyy-MM-dd_HH-mm-ss-fff";

        /// <summary>
        /// The SPO snapshot files left in the working folder (the archives the SPO snapshot
        /// storage loads).
        /// </summary>
        private const string ACTIVITY_EVENTS_AVAILABLE = "*.zip";

        private readonly string sitStorageFolder;
        /// <summary>
        /// Parses and formats snapshot file names. The base dateTimeConverter names the session
        /// folder, so the two names can differ.
        /// </summary>
        private readonly DateTimeConverter fileNameDateFormat;
        private readonly string collectorName = "SPOSITCollector";

        public SPOSitCollector(SingleItemCollectorContext context, string workingFolder, string sessionsStorageFolder)
            :base(context, workingFolder, true)
        {
            this.sitStorageFolder = sessionsStorageFolder;
            this.fileNameDateFormat = new DateTimeConverter(SPO_SIT_SESSION_FORMAT);
            this.ignoreOldEvents = context.IsForcedRun;
        }

        public string CollectorName => collectorName;

        /// <summary>
        /// Checks once without waiting. If nothing is found, it polls until a snapshot appears or
        /// the waiting time passes. Forced runs and scheduled runs use different waiting times.
        /// </summary>
        public DateTime? GetAvailableSession()
        {
            var lastSession = DoGetAvailableSession(false);
            if (lastSession == null)
            {
                // The snapshot may not exist yet because: Scope was changed, and the new data is being gathered
                // wait until the snapshot appears or the waiting time is over
                TimeSpan waitingTime = context.IsForcedRun
                            ? CollectorSettings.Current.StateInTimeCollectSettings.SPOSitSnapshotWaitingTimeScopeChangedRun
                            : CollectorSettings.Current.StateInTimeCollectSettings.SPOSitSnapshotWaitingTimeScheduledRun;

                DateTime startTime = DateTime.UtcNow;

                Logger.Info("Waiting for the snapshot within " + waitingTime.ToString());
                do
                {
                    // The interval is cut to whole seconds before scaling. For example, 1.5 s
                    // sleeps 1000 ms and 0.5 s does not sleep at all.
                    Thread.Sleep((int)CollectorSettings.Current.StateInTimeCollectSettings.SPOSitSnapshotWaitingSleepInterval.TotalSeconds * 1000);
                    // Passing true keeps repeated misses out of the log on each poll.
                    lastSession = DoGetAvailableSession(true);
                }
                while (lastSession == null && DateTime.UtcNow - startTime < waitingTime);
            }

            return lastSession;
        }

        /// <summary>
        /// The time of the newest snapshot file in the working folder, or null when there is none
        /// (or no folder yet). While waiting, a miss is not logged again.
        /// </summary>
        private DateTime? DoGetAvailableSession(bool isWaiting)
        {
            try
            {
                // Only names that parse as timestamps are kept. Max over nullable values returns
                // null when no file matches.
                DateTime? last = Directory.EnumerateFiles(workingFolder, ACTIVITY_EVENTS_AVAILABLE)
                    .Where(IsCorrectSessionFormat)
                    .Select(fileName => (DateTime?)ParseSessionTime(fileName))
                    .Max();
                if (last != null)
                {
                    Logger.Info("Found the SPO snapshot " + fileNameDateFormat.Convert(last.Value));
                }
                else if (!isWaiting)
                {
                    Logger.Info("No SPO snapshot in " + workingFolder);
                }
                return last;
            }
            catch (IOException e)
            {
                if (!isWaiting)
                {
                    Logger.Info("No SPO snapshot in " + workingFolder + ": " + e.Message);
                }
                return null;
            }
        }

        public void ObtainSession(DateTime sessionTime)
        {
            // The base converter names the session folder and the messages, while the file-name
            // format is used for an exact, case-sensitive match against the snapshot's base name.
            var sessionName = dateTimeConverter.Convert(sessionTime);
            var snapshotName = fileNameDateFormat.Convert(sessionTime);

            Logger.Info("Looking for the snapshot file: " + sessionName);
            try
            {
                var snapshotFullName = Directory.EnumerateFiles(workingFolder, ACTIVITY_EVENTS_AVAILABLE)
                    .FirstOrDefault(f => Path.GetFileNameWithoutExtension(f).Equals(snapshotName));

                if (snapshotFullName == null)
                {
                    var message = Resources.ErrorsCreatingSnapshot.AsFormat("File is not found, file name: " + sessionName + ".");
                    healthLog.WriteEvent(Events.CommonErrorEvent(message));
                    throw new HandledTeamsCollectorException(true);
                }

                var destFolderName = Path.Combine(sitStorageFolder, sessionName);

                MoveSnapshot(destFolderName, snapshotFullName);
                // The session is set only after the move succeeds. Finish uses a non-null session
                // to decide whether to prune.
                session = new Session(sessionTime, destFolderName);
            }
            catch(SystemException e)
            {
                var message = Resources.ErrorsCreatingSnapshot.AsFormat("Failed to obtain snapshot from " + workingFolder + ". Details: " + e.Message);
                healthLog.WriteEvent(Events.CommonErrorEvent(message));
                throw new HandledTeamsCollectorException(true);
            }
        }

        public override CompletionCode Finish(bool closeSession)
        {
            var res = base.Finish(closeSession);

            // Pruning happens only when closing a session that ObtainSession actually set.
            if (closeSession && session != null)
            {
                var sitStorageFolder = this.sitStorageFolder;
                var session = this.session;
                var dateTimeUtil = this.dateTimeConverter;
                bool isSitSession = true;
                SessionHelper.RemovePreviousSessions(sitStorageFolder, session, dateTimeUtil, isSitSession);
                DropOutdatedSitSnapshot(this.session);                  
            }

            return res;
        }

        public void CleanUp()
        {
            OnCleanUp(workingFolder, ACTIVITY_EVENTS_AVAILABLE);
        }

        private void MoveSnapshot(string destFolderName, string snapshotFullName)
        {
            FileUtil.EnsureFolder(destFolderName, true);
            try
            {
                var extension = Path.GetExtension(snapshotFullName);
                // The file inside the folder takes the folder's own name plus the snapshot's
                // extension. For example, folder S gets S.zip.
                var destFileWithExt = Path.ChangeExtension(Path.GetFileName(destFolderName), extension);
                var destFile = Path.Combine(destFolderName, destFileWithExt);

                // File.Move throws if the destination file already exists.
                File.Move(snapshotFullName, destFile);
            }
            catch (SystemException e)
            {
                var message = Resources.ErrorsCreatingSnapshot.AsFormat("Failed to move the snapshot file " + snapshotFullName + ". Details: " + e.Message);
                healthLog.WriteEvent(Events.CommonErrorEvent(message));
                throw new HandledTeamsCollectorException(true);
            }
        }

        /// <summary>
        /// Sorts the snapshots newest first, skips those newer than the session time and deletes
        /// the rest. For example, with 10:00 and 12:00 left after the 11:00 session was moved,
        /// 12:00 stays and 10:00 is deleted.
        /// </summary>
        private void DropOutdatedSitSnapshot(Session session)
        {
            try
            {
                Logger.Info($"Removing any SPOSIT snapshot older than {session.Name}...");
                Directory.EnumerateFiles(workingFolder, ACTIVITY_EVENTS_AVAILABLE)
                        .Where(fileName => IsCorrectSessionFormat(fileName))
                        .Select(fileName => new { FileName = fileName, Time = ParseSessionTime(fileName) })
                        .OrderByDescending(snapshot => snapshot.Time)
                        .SkipWhile(snapshot => snapshot.Time > session.Time)
                        .ForEach(snapshot =>
                        {
                            Logger.Info($"Removing outdated snapshot {Path.GetFileNameWithoutExtension(snapshot.FileName)}...");
                            File.Delete(snapshot.FileName);
                        });
            }
            catch (SystemException e)
            {
                Logger.Warning("SPOSITCollector: cannot remove one or more snapshot files.", e);
            }
        }

        /// <summary>
        /// Checks the base name without its extension, so "x.zip" is judged by "x".
        /// </summary>
        private bool IsCorrectSessionFormat(string fileName) =>
            fileNameDateFormat.IsCorrectFormat(Path.GetFileNameWithoutExtension(fileName));

        private DateTime ParseSessionTime(string fileName) =>
            fileNameDateFormat.Convert(Path.GetFileNameWithoutExtension(fileName));
    }
}
