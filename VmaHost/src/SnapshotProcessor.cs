/*
 * Runs one snapshot cycle for a monitored server. It creates a snapshot for a session, compares it
 * with the previous snapshot, and passes the resulting changes to a consumer. That consumer can
 * trigger renaming of temp-marked storage files. Older snapshot and events files are then pruned.
 * The CrvmSession carries state between the steps: CreateSnapshot fills SessionIds, TargetSystem
 * and TargetVersion, ComparingSnapshots reads them, and FinalizeSnapshotFile rewrites
 * SnapshotFileName. Failures that are not rethrown are written to the trace log, and most are also
 * recorded as health events, so the steps return instead of throwing.
 */
using EllaVanLib.DataBase.CRVM;
using Ellavan.Vma.ChangeProcessing;
using Ellavan.Vma.Common;
using Ellavan.Vma.Common.Logging;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

sealed partial class SnapshotProcessor
{
    /// <summary>
    /// The task supplies the server name for health events and the SIT save path. The token is
    /// passed into every long-running helper.
    /// </summary>
    readonly TaskInfo _task;
    readonly CancellationToken _ct;
    readonly IHealthDataProvider _healthData;

    public SnapshotProcessor(TaskInfo task, IHealthDataProvider healthData, CancellationToken ct)
    {
        _task = task;
        _healthData = healthData;
        _ct = ct;
    }

    void CreateSnapshot(CrvmSession session, bool followSymLinks, Action<string> progressLogAction)
    {
        // Falls back to the session's generation time, so when no previous snapshot exists the
        // helper gets a range that starts and ends at the same moment.
        DateTime dateTimePrevious = DateTime.MinValue;
        bool previousSnapshotExists = false;
        Exception exceptionPrevious = null;
        try
        {
            dateTimePrevious = session.DateTimeGenerated;

            previousSnapshotExists = !string.IsNullOrEmpty(session.PreviousSnapshotFileName);

            if (previousSnapshotExists)
            {
                try
                {
                    // The previous snapshot's time is taken from its file name. If parsing fails,
                    // the error is traced and the fallback time is kept, so snapshot creation
                    // still goes ahead.
                    DateTime prevDate = SnapshotHelper.ParseFileName(session.PreviousSnapshotFileName, false);
                    dateTimePrevious = prevDate;
                }
                catch (Exception ex)
                {
                    exceptionPrevious = ex;
                    Trace.TraceError("Entered: FileName=" + session.PreviousSnapshotFileName + Environment.NewLine + "Error: " + exceptionPrevious.ToString());
                }
            }

            (session.SessionIds, session.TargetSystem, session.TargetVersion) = SnapshotHelper.CreateSnapshot(_task, session.SnapshotFileName, dateTimePrevious, session.DateTimeGenerated, session.UsageStatistics, session.ObjectHandler, session.AuditTargets, session.CompactSnapshot, session.IsSit, session.ADADomains, _healthData, _ct, followSymLinks, progressLogAction);

            // Set only when the helper returns normally. A CommonErrorException below leaves the
            // flag as it was.
            session.IsSucceded = true;
        }
        catch (ApiNotMatchingException)
        {
            // API mismatch and cancellation reach the caller, unlike the other failures handled
            // below.
            throw;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (CommonErrorException ex)
        {
            // Traced only. Unlike the general case below, no health record is written.
            Trace.TraceError(ex.Message + Environment.NewLine + (ex.InnerException != null ? "InnerException: " + ex.InnerException.StackTrace : string.Empty));
        }
        catch (Exception ex)
        {
            string message = $"{ex.Message} Please refer to the logs for more details. Internal Snapshot Creation error. Please check if the Runtime Manager service has enough permissions to create a snapshot. You can also try creating manual snapshots using AuditCore.EventsConsole.exe in the required mode.";
            _healthData.AppendRecord(EventsHelper.GetCommonErrorEvent(message, _task.ServerName));
            Trace.TraceError(ex.ToString());
        }
    }

    CRVMChanges ComparingSnapshots(CrvmSession session)
    {
        try
        {
            SnapshotsComparer comparer = new SnapshotsComparer(session.MonitoringPlan, session.ServerName, session.AuditTargets, _ct);
            // SIT ids are appended after a separator. With SitSessionIds null, "a;b" becomes
            // "a;b;", with a trailing separator.
            var changes = comparer.Compare(session.SessionIds + ";" + (session.SitSessionIds ?? string.Empty), session.TargetSystem, session.TargetVersion, session.ObjectHandler, session.PreviousSnapshotFileName, session.SnapshotFileName);
            return changes;
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            string message = $"{ex.Message} Please refer to the logs for more details. Something went wrong while processing changes. This is an issue with data in the snapshot, please create a support case and attach logs. You can also print changes by using Communicator -> Read storage files or by running AuditCore.EventsConsole.exe in print snapshot mode.";
            _healthData.AppendRecord(EventsHelper.GetCommonErrorEvent(message, _task.ServerName));
            Trace.TraceError(ex.ToString());
            // Null signals a failed comparison, so callers must check before passing the result to
            // AddChanges.
            return null;
        }
    }

    void AddChanges(CRVMChanges changes, CrvmSession session)
    {
        try
        {
            // The consumer receives FinalizeSnapshotFile as a callback, so it decides when
            // temp-marked files get renamed.
            var consumer = CrvmChangesConsumerFactory.GetConsumer(_task, session, _ct, _healthData, () => this.FinalizeSnapshotFile(session));
            consumer.AddChanges(changes);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (CommonWarningException ex)
        {
            // Both cases use the same text. A CommonWarningException is recorded as a warning,
            // anything else as an error.
            string message = $"{ex.Message} The Ellavan Auditor Server could not finalize file processing in the lightweight mode due to a database issue. Please refer to the logs for more details. Does the database have sufficient permissions for the Ellavan Auditor service account? You can check the database connectivity in the Client UI.";
            _healthData.AppendRecord(EventsHelper.GetCommonWarningEvent(message, _task.ServerName));
            Trace.TraceWarning(ex.ToString());
        }
        catch (Exception ex)
        {
            string message = $"{ex.Message} The Ellavan Auditor Server could not finalize file processing in the lightweight mode due to a database issue. Please refer to the logs for more details. Does the database have sufficient permissions for the Ellavan Auditor service account? You can check the database connectivity in the Client UI.";
            _healthData.AppendRecord(EventsHelper.GetCommonErrorEvent(message, _task.ServerName));
            Trace.TraceError(ex.ToString());
        }
    }

    void FinalizeSnapshotFile(CrvmSession session)
    {
        // Returns early when the name carries no temp mark. After a successful run the session
        // name loses its mark, so later calls do nothing.
        if (SnapshotHelper.ContainsTempMark(session.SnapshotFileName) == false)
            return;

        try
        {
            string[] storageFiles = StorageHelper.GetStorageFiles(session.SnapshotFileName).ToArray();
            foreach (string file in storageFiles)
            {
                string newFile = SnapshotHelper.RemoveTempMark(file);
                // File.Move throws if the target already exists. A failure partway leaves earlier
                // files renamed while the session name still carries the mark.
                File.Move(file, newFile);
            }
            // Updated only after every storage file was moved.
            session.SnapshotFileName = SnapshotHelper.RemoveTempMark(session.SnapshotFileName);
        }
        catch (Exception ex)
        {
            string message = $"{ex.Message} Snapshot contents are saved, but data will not be available until all snapshots are processed since this auditing scope is set to the lightweight mode. Does the Ellavan Auditor service account have sufficient permissions to rename files in the storage folder?.";
            _healthData.AppendRecord(EventsHelper.GetCommonErrorEvent(message, _task.ServerName));
            Trace.TraceError($"Cannot rename file. Error: {ex}");
        }
    }

    void RemoveOldSnapshots(string dataPath, CrvmSession session)
    {
        try
        {
            // Leftover temp files are removed before the latest snapshot is located and pruning
            // starts.
            SnapshotHelper.GetTempFiles(dataPath).ToList().ForEach(File.Delete);

            var tmpFileName = SnapshotHelper.GetLatestSnapshot(dataPath);
            if (!string.IsNullOrEmpty(tmpFileName))
            {
                CalculateSnapshotStorageThreshold(tmpFileName, session.IsSit);
                // Events files get their own pruning only for non-SIT sessions whose events
                // extension differs. Otherwise the snapshot-extension filter already matches them.
                if (!session.IsSit && !SnapshotHelper.GetEventsFileExt().EndsWith(SnapshotHelper.GetSnapshotFileExt()))
                {
                    CalculateEventsStorageThreshold(tmpFileName);
                }
            }
        }
        catch (Exception ex)
        {
            string message = $"{ex.Message} Please check folder/file path on the Dictionary section of your source configuration.";
            _healthData.AppendRecord(EventsHelper.GetCommonWarningEvent(message, _task.ServerName));
            Trace.TraceWarning($"Cannot remove old snapshots or locks. Error: {ex}");
        }
    }

    static void CalculateSnapshotStorageThreshold(string filePath, bool isSit)
    {
        // SIT sessions keep a limit of 0. The same happens when the setting is missing or not
        // numeric, since TryParse then yields 0. Skip(0) passes every matching file to
        // File.Delete.
        int snpLimit = 0;
        if (!isSit)
        {
            int.TryParse(ConfigurationManager.AppSettings["RMStorageSnapshotsThreshold"], out snpLimit);
            var snapshotExt = SnapshotHelper.GetSnapshotFileExt();
            if (SnapshotHelper.GetEventsFileExt().EndsWith(snapshotExt))
            {
                // Snapshot and events files share the extension here, so both count against one
                // limit. A setting of 5 keeps 10 files.
                snpLimit = snpLimit * 2;
            }
        }
        // Which files survive depends on the order GetNotStorageFiles returns them. The first
        // snpLimit are kept, and OrderBy only orders the deletions.
        StorageHelper.GetNotStorageFiles(filePath).FilterFilesByExtension("." + SnapshotHelper.GetSnapshotFileExt()).Skip(snpLimit).ToList().OrderBy(p => p).ToList().ForEach(File.Delete);
    }

    static void CalculateEventsStorageThreshold(string filePath)
    {
        int eventsLimit;
        // Reads the same setting as the snapshot limit. A missing or invalid value gives 0, and
        // every matching events file is deleted.
        int.TryParse(ConfigurationManager.AppSettings["RMStorageSnapshotsThreshold"], out eventsLimit);
        var notStorageFiles = StorageHelper.GetNotStorageFiles(filePath);

        var filteredFiles = notStorageFiles.FilterFilesByExtension("." + SnapshotHelper.GetEventsFileExt());
        List<string> files = filteredFiles.Skip(eventsLimit).ToList();
        files.OrderBy(p => p).ToList().ForEach(File.Delete);
    }

    string ReadSitAgentSessionId(string dataPath)
    {
        string nextSessionIds = string.Empty;
        try
        {
            string folderPath = SnapshotHelper.GetDataPath(_task.SitSavePath, dataPath);
            string path = Path.Combine(folderPath, "SessionResult.txt");
            if (File.Exists(path))
            {
                nextSessionIds = File.ReadAllText(path);
                TraceHelper.TraceDebug("File content: " + nextSessionIds);
            }
            // Deleted after reading, so the saved ids are consumed once. File.Delete does not
            // throw for a missing file.
            File.Delete(path);
        }
        catch (Exception ex)
        {
            Trace.TraceWarning("Failed to read file. Error: " + ex.Message);
        }
        // Empty when the file is absent or reading failed.
        return nextSessionIds;
    }

    void SaveSitAgentSessionId(ExclusiveAccess exclusiveAccess, string dataPath, string sessionIds)
    {
        try
        {
            // The using disposes the ExclusiveAccess passed in, so the caller hands over ownership
            // and the access is held only for the append.
            using (ExclusiveAccess access = exclusiveAccess)
            {
                string folderPath = SnapshotHelper.GetDataPath(_task.SitSavePath, dataPath);
                string path = Path.Combine(folderPath, "SessionResult.txt");
                // Each save appends "ids;", so several saves build "id1;id2;", which
                // ReadSitAgentSessionId returns in one string.
                File.AppendAllText(path, sessionIds + ";");
                TraceHelper.TraceDebug("Saved SIT session id:" + sessionIds);
            }
        }
        catch (Exception ex)
        {
            Trace.TraceWarning("Failed to create file. Error: " + ex.Message);
        }
    }
}
