// Part of Ellavan.SQLA.Helper.CS, missing from the tree and written from its callers (152 EventsLibrary:
// TraceId, TracePosition, ITraceConfigRw, ITraceCollector/TraceCollector): what a collector reads from, how
// far it got, who keeps that position, and the events a collector raises.
using System;
using Ellavan.SQLA.Helper.CS.ChangeProcessing.Common;

namespace Ellavan.SQLA.Helper.CS.ChangeProcessing.Interfaces
{
    /// <summary>A source of changes (for a trace: its server and name).</summary>
    public interface ISourceInfo
    {
        string GetSourceString();
    }

    /// <summary>How far a source has been read.</summary>
    public interface IPositionInfo
    {
        string GetPositionString();
    }

    /// <summary>Keeps the position reached in a source, so that the next run goes on from there.</summary>
    public interface IPositionSaver
    {
        void SavePosition(ISourceInfo sourceInfo, IPositionInfo positionInfo);
    }

    /// <summary>
    /// A collector of changes: CompleteEvent for each change built, CompleteCollect once a run is over.
    /// </summary>
    public interface IEventCollector
    {
        event EventHandler<ProcessEventArgs> CompleteEvent;

        event EventHandler<CompleteCollectEventArgs> CompleteCollect;
    }
}
