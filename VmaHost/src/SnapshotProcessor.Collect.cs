// Part of 176 (the change processor): SnapshotProcessor's PerformCollectSaveChanges, missing from
// the tree and written from its caller (CollectorHost.PerformCollect) and the steps beside it in
// SnapshotProcessor.cs, which it runs in their order of work.
using System;
using System.Diagnostics;
using System.IO;
using Ellavan.Vma.ChangeProcessing;
using Ellavan.Vma.Common;

sealed partial class SnapshotProcessor
{
    /// <summary>
    /// One run of the scope item: drops old and unfinished snapshots, takes the new snapshot, then
    /// either keeps its SIT session ids for the next change run (state in time) or compares it with
    /// the previous snapshot and hands the changes on. A step that fails has reported itself; the
    /// steps after it are skipped.
    /// </summary>
    public void PerformCollectSaveChanges(bool supportMode, bool collectMode, bool showNagForChangeEventsFormat, bool showNagForAuditSystemState,
        bool showSnapshotRecalculationNeededNag, bool usageStatisticsEnabled, bool debugManualLoadAssemblyExc, string[] nodeRoots)
    {
        string dataPath = Path.Combine(_task.SavePath, _task.FolderName);
        Directory.CreateDirectory(dataPath);

        var session = new CrvmSession
        {
            MonitoringPlan = _task.ManagedObjectName,
            ServerName = _task.ServerName,
            IsSit = _task.IsSit,
            UsageStatistics = usageStatisticsEnabled,
            ADADomains = nodeRoots,
            DateTimeGenerated = DateTime.Now,
        };

        RemoveOldSnapshots(dataPath, session);
        session.PreviousSnapshotFileName = SnapshotHelper.GetLatestSnapshot(dataPath)
            ?? (string.IsNullOrEmpty(_task.OutdatedFolderName) ? null : SnapshotHelper.GetLatestSnapshot(Path.Combine(_task.SavePath, _task.OutdatedFolderName)));
        session.SnapshotFileName = SnapshotHelper.GetSnapshotFileName(dataPath, session.DateTimeGenerated, true);
        if (!session.IsSit)
            session.SitSessionIds = ReadSitAgentSessionId(dataPath);

        CreateSnapshot(session, false, message => Trace.TraceInformation(message));
        if (!session.IsSucceded)
            return;

        if (session.IsSit)
        {
            SaveSitAgentSessionId(new ExclusiveAccess("VmaSitSessionResult" + _task.FolderName, _ct, true), dataPath, session.SessionIds);
            FinalizeSnapshotFile(session);
            return;
        }

        var changes = ComparingSnapshots(session);
        if (changes != null)
            AddChanges(changes, session);
    }
}
