// Part of Ellavan.SQLA.Helper.CS, missing from the tree and written from its caller (152 TraceCollector):
// the arguments of a collector's events and the result it reports per source.
using System;
using System.Collections.Generic;
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Helper.CS.ChangeProcessing.Interfaces;

namespace Ellavan.SQLA.Helper.CS.ChangeProcessing.Common
{
    /// <summary>One change built from a source, with the source and the position it was read at.</summary>
    public class ProcessEventArgs : EventArgs
    {
        public IReadOnlyActivityRecord Change { get; set; }

        public string HotifierId { get; set; }

        public ISourceInfo SourceInfo { get; set; }

        public IPositionInfo PositionInfo { get; set; }
    }

    /// <summary>The end of a collect run: one result per source read.</summary>
    public class CompleteCollectEventArgs : EventArgs
    {
        public string NotifierId { get; set; }

        public IEnumerable<SourceCollectResult> CollectResults { get; set; }
    }

    /// <summary>How reading one source ended: the position reached, or a warning or error.</summary>
    public class SourceCollectResult
    {
        public IServer Server { get; set; }

        public ISourceInfo SourceInfo { get; set; }

        public IPositionInfo PositionInfo { get; set; }

        public string Warning { get; set; }

        public Exception Error { get; set; }
    }
}
