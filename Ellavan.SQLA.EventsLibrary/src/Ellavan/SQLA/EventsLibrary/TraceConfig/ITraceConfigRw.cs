/*
 * Per-trace storage keyed by TraceId, also acting as an IPositionSaver: read and save the trace
 * position, the init infos, a delete flag and a log path, with servers registered through
 * RegisterServer.
 */
using System.Collections.Generic;

using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.EventsLibrary.Common;
using Ellavan.SQLA.Helper.CS.ChangeProcessing.Interfaces;

namespace Ellavan.SQLA.EventsLibrary.TraceConfig {
    public interface ITraceConfigRw : IPositionSaver
    {
        void RegisterServer(IServer server);

        TracePosition ReadPosition(TraceId traceId);

        void SavePosition(TracePositionInfo positionInfo);

        IEnumerable<TraceInitInfo> ReadInitInfos(TraceId traceId);

        void SaveInitInfo(TraceId traceId, IEnumerable<TraceInitInfo> initInfos);
        bool IsTraceDelete(TraceId traceId);
        void SetIsDelete(TraceId traceId, bool isDelete);
        string GetLogPath(TraceId traceId);
        void SaveLogPath(TraceId traceId, string logPath);
    }
}
