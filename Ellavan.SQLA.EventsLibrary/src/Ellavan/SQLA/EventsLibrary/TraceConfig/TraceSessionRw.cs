/*
 * Stores trace state in one file per server, named by fileName inside that server's session
 * directory, which is built from the task's local save path and managed object guid.
 * RegisterServer builds that path once and caches a TraceInfoRw for the server. Every
 * TraceId-based read or write then looks up that object by the TraceId's Server and passes the
 * call on, so a server must be registered before any of its traces are read or saved.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.EventsLibrary.Common;
using Ellavan.SQLA.Helper.CS.ChangeProcessing.Interfaces;
using Ellavan.SQLA.Library.ServerSessions;
using Ellavan.SQLA.Library.ServerSessions.Version2;

namespace Ellavan.SQLA.EventsLibrary.TraceConfig
{
    public class TraceSessionRw : ITraceConfigRw
    {
        /// <summary>
        /// Supplies the local save path and managed object guid that locate each server's session
        /// directory.
        /// </summary>
        private readonly TaskInfo taskInfo;
        private readonly string fileName;
        /// <summary>
        /// One TraceInfoRw per server Id, compared case-insensitively, so "SQL01" and "sql01" share
        /// one entry and one file.
        /// </summary>
        private readonly Dictionary<string, TraceInfoRw> svInfos = new Dictionary<string, TraceInfoRw>(StringComparer.InvariantCultureIgnoreCase);
        /// <summary>
        /// Guards the check-and-add in RegisterServer so two threads cannot add the same server Id
        /// twice.
        /// </summary>
        private readonly object regSyncObj = new object();

        public TraceSessionRw(TaskInfo taskInfo, string fileName)
        {
            if (taskInfo is null) {
                throw new ArgumentNullException(nameof(taskInfo));
            }

            // An empty name is rejected too, since Path.Combine would then yield just the session
            // directory.
            if (string.IsNullOrEmpty(fileName)) {
                throw new ArgumentNullException(nameof(fileName));
            }

            this.taskInfo = taskInfo;
            this.fileName = fileName;
        }

        public void RegisterServer(IServer server)
        {
            lock (this.regSyncObj) {
                // Registering a server again is a no-op; the first TraceInfoRw and its path are
                // kept.
                if (this.svInfos.ContainsKey(server.Id)) {
                    return;
                }

                var sessionDir = ServerSessionFunctions.GetAndCreateServerSessionDir(this.taskInfo.LocalSavePath, this.taskInfo.ManagedObjectGuid, server);
                var filePath = Path.Combine(sessionDir, this.fileName);
                this.svInfos.Add(server.Id, new TraceInfoRw(filePath));
            }
        }

        public TracePosition ReadPosition(TraceId traceId)
        {
            return this.GetTraceInfoRw(traceId).ReadPosition(traceId);
        }

        public void SavePosition(TracePositionInfo positionInfo)
        {
            this.GetTraceInfoRw(positionInfo.TraceId).SavePosition(positionInfo);
        }

        public IEnumerable<TraceInitInfo> ReadInitInfos(TraceId traceId)
        {
            return this.GetTraceInfoRw(traceId).ReadInitInfos(traceId);
        }

        public void SaveInitInfo(TraceId traceId, IEnumerable<TraceInitInfo> initInfos)
        {
            this.GetTraceInfoRw(traceId).SaveInitInfo(traceId, initInfos);
        }

        public bool IsTraceDelete(TraceId traceId)
        {
            return this.GetTraceInfoRw(traceId).IsTraceDelete(traceId);
        }

        public void SetIsDelete(TraceId traceId, bool isDelete)
        {
            this.GetTraceInfoRw(traceId).SetIsDelete(traceId, isDelete);
        }

        public string GetLogPath(TraceId traceId)
        {
            return this.GetTraceInfoRw(traceId).GetLogPath(traceId);
        }

        public void SaveLogPath(TraceId traceId, string logPath)
        {
            this.GetTraceInfoRw(traceId).SaveLogPath(traceId, logPath);
        }

        public void SavePosition(ISourceInfo sourceInfo, IPositionInfo positionInfo)
        {
            // Only TraceId sources are handled; any other ISourceInfo is logged as a trace error
            // and its position is not saved.
            if (!(sourceInfo is TraceId traceId)) {
                System.Diagnostics.Trace.TraceError(string.Format("Invalid type: {0}", sourceInfo.GetType()));
                return;
            }

            this.GetTraceInfoRw(traceId).SavePosition(sourceInfo, positionInfo);
        }

        /// <summary>
        /// Builds a fresh TraceInfoRw at the same path RegisterServer uses, on each call, without
        /// registering or caching it.
        /// </summary>
        public TraceInfoRw GetTraceInfoRw(IServer server)
        {
            return new TraceInfoRw(Path.Combine(ServerSessionFunctions.GetAndCreateServerSessionDir(this.taskInfo.LocalSavePath, this.taskInfo.ManagedObjectGuid, server), this.fileName));
        }
        /// <summary>
        /// Throws KeyNotFoundException when the TraceId's server was never passed to
        /// RegisterServer.
        /// </summary>
        private TraceInfoRw GetTraceInfoRw(TraceId traceId)
        {
            return this.svInfos[traceId.Server];
        }
    }
}
