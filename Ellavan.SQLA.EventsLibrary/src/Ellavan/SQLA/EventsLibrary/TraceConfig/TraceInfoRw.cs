/*
 * Keeps per-trace settings and read positions in one XML file, which is loaded on first use and
 * rewritten in full after each change. TraceData is the serialized root holding a list of
 * positions and a list of per-trace entries; TraceInfo holds one trace's log path, delete flag and
 * init infos. TraceInfoRw finds entries by TraceId equality, creates an entry the first time a
 * trace is written, and calls Save after every change. Every public method reads through the
 * TraceData property, whose first read triggers Load. Load and Save share one lock, but the
 * lookups and edits themselves run outside it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;
using Ellavan.SQLA.Common.Helpers;
using Ellavan.SQLA.EventsLibrary.Common;
using Ellavan.SQLA.Helper.CS.ChangeProcessing.Interfaces;

namespace Ellavan.SQLA.EventsLibrary.TraceConfig
{
    using Trace = System.Diagnostics.Trace;

    /// <summary>
    /// Root object written and read by XmlSerializer. Positions and Traces are separate lists, each
    /// keyed by TraceId, so a trace can have a position without a TraceInfo entry and the other way
    /// round.
    /// </summary>
    [Serializable]
    public class TraceData
    {
        [XmlArrayItem]
        public List<TracePositionInfo> Positions = new List<TracePositionInfo>();

        [XmlArrayItem]
        public List<TraceInfo> Traces = new List<TraceInfo>();

        public TraceData()
        {
        }
    }

    [Serializable]
    public class TraceInfo
    {
        [XmlArrayItem]
        public List<TraceInitInfo> InitInfos = new List<TraceInitInfo>();

        private TraceId traceId;
        private string pathToLog;
        private bool isDelete;

        public TraceInfo()
        { }

        public TraceId TraceId
        {
            get => traceId;
            set => traceId = value;
        }

        public string PathToLog
        {
            get => pathToLog;
            set => pathToLog = value;
        }

        public bool IsDelete
        {
            get => isDelete;
            set => isDelete = value;
        }
    }

    public class TraceInfoRw
    {
        /// <summary>
        /// An empty or null list and an unknown id all count as deleted. A trace is reported live
        /// only when an entry exists with IsDelete false: for example, a file holding one entry for
        /// trace A with IsDelete false returns false for A and true for any other id.
        /// </summary>
        public bool IsTraceDelete(TraceId traceId)
        {
            if (this.TraceData.Traces == null || !this.TraceData.Traces.Any())
            {
                return true;
            }

            var traceInfo = this.TraceData.Traces.FirstOrDefault(x => x.TraceId.Equals(traceId));
            return traceInfo == null || traceInfo.IsDelete;
        }

        public void SetIsDelete(TraceId traceId, bool isDelete)
        {
            if (this.TraceData.Traces == null)
            {
                this.TraceData.Traces = new List<TraceInfo>
                {
                    new TraceInfo { TraceId = traceId, IsDelete = true, PathToLog = string.Empty, InitInfos = new List<TraceInitInfo>() }
                };

                Save();
                return;
            }

            var traceInfo = this.TraceData.Traces.FirstOrDefault(x => x.TraceId.Equals(traceId));

            if (traceInfo == null)
            {
                this.TraceData.Traces.Add(new TraceInfo { TraceId = traceId, IsDelete = true, PathToLog = string.Empty });
                Save();
                return;
            }

            traceInfo.IsDelete = isDelete;
            Save();
        }

        /// <summary>
        /// An empty string is returned both for an unknown trace and for a known trace whose path
        /// is empty, so callers cannot tell these apart.
        /// </summary>
        public string GetLogPath(TraceId traceId)
        {
            if (this.TraceData.Traces == null || !this.TraceData.Traces.Any())
            {
                return string.Empty;
            }

            var traceInfo = this.TraceData.Traces.FirstOrDefault(x => x.TraceId.Equals(traceId));

            return traceInfo == null
                ? string.Empty
                : traceInfo.PathToLog;
        }

        /// <summary>
        /// Updates the path of an existing entry, or adds a new one. When the list itself is null,
        /// it is replaced by a list holding just this entry.
        /// </summary>
        public void SaveLogPath(TraceId traceId, string logPath)
        {
            if (this.TraceData.Traces == null)
            {
                this.TraceData.Traces = new List<TraceInfo>
                {
                    new TraceInfo { TraceId = traceId, IsDelete = false, PathToLog = logPath, InitInfos = new List<TraceInitInfo>() }
                };

                Save();
                return;
            }

            var traceInfo = this.TraceData.Traces.FirstOrDefault(x => x.TraceId.Equals(traceId));

            if (traceInfo == null)
            {
                // The new entry keeps the TraceInfo defaults: IsDelete false and the empty
                // InitInfos list from its field initializer.
                this.TraceData.Traces.Add(new TraceInfo { TraceId = traceId, PathToLog = logPath });
                Save();
                return;
            }

            traceInfo.PathToLog = logPath;
            Save();
        }

        /// <summary>
        /// Writes the whole in-memory TraceData, not just the changed entry. A failure is logged
        /// and rethrown, and the in-memory change made by the caller stays applied.
        /// </summary>
        private void Save()
        {
            lock (m_SyncObj)
            {
                try
                {
                    FileHelper.Save(this.m_FilePath, serializer, this.m_TraceData);
                }
                catch (Exception ex)
                {
                    Trace.TraceError(string.Format("[TraceConfigRW] Error saving trace config data file: {0}", ex));
                    throw;
                }
            }
        }

        /// <summary>
        /// The factory passed to FileHelper.Load supplies an empty TraceData.
        /// </summary>
        private void Load()
        {
            lock (m_SyncObj)
            {
                try
                {
                    this.m_TraceData = FileHelper.Load(this.m_FilePath, serializer, () => new TraceData());
                }
                catch (Exception ex)
                {
                    Trace.TraceError(string.Format("[TraceConfigRW] Error loading trace config data file: {0}", ex));
                    throw;
                }
            }
        }

        public TraceData TraceData
        {
            get
            {
                if (this.m_TraceData == null)
                {
                    Load();
                }

                return this.m_TraceData;
            }
        }

        /// <summary>
        /// Only stores the path. The file is not touched until TraceData is first read.
        /// </summary>
        public TraceInfoRw(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
            {
                throw new ArgumentNullException("filePath");
            }

            this.m_FilePath = filePath;
        }

        /// <summary>
        /// The result includes entries whose IsDelete is true.
        /// </summary>
        public List<TraceId> GetTraceIds()
        {
            return this.TraceData.Traces.Select(x => x.TraceId).ToList();
        }

        /// <summary>
        /// Adapts the generic ISourceInfo and IPositionInfo interfaces to the trace types. An
        /// argument of another type is logged and the call returns without saving, instead of
        /// throwing.
        /// </summary>
        public void SavePosition(ISourceInfo sourceInfo, IPositionInfo positionInfo)
        {
            var traceId = sourceInfo as TraceId;

            if (traceId == null)
            {
                Trace.TraceError(string.Format("[TraceConfigRW] SourceInfo argument is not a {0}", sourceInfo.GetType()));
                return;
            }

            var tracePosition = positionInfo as TracePosition;

            if (tracePosition == null)
            {
                Trace.TraceError(string.Format("[TraceConfigRW] PositionInfo argument is not a {0}", positionInfo.GetType()));
                return;
            }

            this.SavePosition(new TracePositionInfo(traceId, tracePosition));
        }

        /// <summary>
        /// For an unknown trace, a fresh TracePosition is returned and nothing is stored.
        /// </summary>
        public TracePosition ReadPosition(TraceId traceId)
        {
            var tracePositionInfo = this.TraceData.Positions.FirstOrDefault(x => x.TraceId.Equals(traceId));
            return tracePositionInfo != null ? tracePositionInfo.TracePosition : new TracePosition();
        }

        /// <summary>
        /// If the trace already has a position entry, that entry is kept and only its TracePosition
        /// is replaced. Otherwise the passed object itself is added to the list.
        /// </summary>
        public void SavePosition(TracePositionInfo positionInfo)
        {
            var currTracePositionInfo = this.TraceData.Positions.FirstOrDefault(x => x.TraceId.Equals(positionInfo.TraceId));

            if (currTracePositionInfo == null)
            {
                this.TraceData.Positions.Add(positionInfo);
            }
            else
            {
                currTracePositionInfo.TracePosition = positionInfo.TracePosition;
            }

            Save();
        }

        /// <summary>
        /// The stored list itself is returned, not a copy. Changing it alters the in-memory data,
        /// and the change is not written until some other call runs Save.
        /// </summary>
        public IEnumerable<TraceInitInfo> ReadInitInfos(TraceId traceId)
        {
            if (this.TraceData.Traces == null || !this.TraceData.Traces.Any())
            {
                return Enumerable.Empty<TraceInitInfo>();
            }

            var traceInfo = this.TraceData.Traces.FirstOrDefault(x => x.TraceId.Equals(traceId));

            if (traceInfo == null)
            {
                return Enumerable.Empty<TraceInitInfo>();
            }

            return traceInfo.InitInfos;
        }

        /// <summary>
        /// ToList copies the caller's sequence once, so later changes to that sequence do not reach
        /// the stored data. A new entry added on the unknown-id path gets IsDelete false and a null
        /// PathToLog.
        /// </summary>
        public void SaveInitInfo(TraceId traceId, IEnumerable<TraceInitInfo> initInfos)
        {
            if (this.TraceData.Traces == null)
            {
                this.TraceData.Traces = new List<TraceInfo>
                {
                    new TraceInfo { TraceId = traceId, InitInfos = initInfos.ToList(), IsDelete = false, PathToLog = string.Empty }
                };

                Save();
                return;
            }

            var traceInfo = this.TraceData.Traces.FirstOrDefault(x => x.TraceId.Equals(traceId));

            if (traceInfo == null)
            {
                this.TraceData.Traces.Add(new TraceInfo { TraceId = traceId, InitInfos = initInfos.ToList() });
            }
            else
            {
                traceInfo.InitInfos = initInfos.ToList();
            }

            Save();
        }

        /// <summary>
        /// Guards only Load and Save. It does not cover the lookups and list edits made by the
        /// public methods.
        /// </summary>
        private readonly object m_SyncObj = new object();
        private readonly string m_FilePath;
        /// <summary>
        /// Built once per instance and reused for every Load and Save.
        /// </summary>
        private readonly XmlSerializer serializer = new XmlSerializer(typeof (TraceData));
        private TraceData m_TraceData;
    }
}
