/*
 * Logs CollectSnapshotService's own events on the tracer inherited from
 * OperationServiceCoreLogTracer. It covers a failed SetLastCollectionStartedDateTime call, logged
 * with its exception, and collect errors and warnings that arrive as ready-made text. Errors go to
 * Error and warnings to Warning, each with its text on a new line.
 */
using System;



using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Tracer;

namespace Ellavan.Common.Sit.Manager.Log.Tracer
{
    using static Ellavan.Common.Sit.Manager.OperationService.Item.CollectSnapshotService;
    internal class CollectSnapshotServiceLogTracer : OperationServiceCoreLogTracer, ILog
    {
        public CollectSnapshotServiceLogTracer(ITracer tracer)
            : base(tracer)
        {
        }

        public void SetLastCollectionStartedDateTimeFailed(Exception ex)
        {
            tracer.Error(string.Format("SetLastCollectionStartedDateTime operation has been failed{0}{1}", Environment.NewLine, ex));
        }

        public void CollectErrorHasOccured(string message)
        {
            // The message is appended as given; a null message leaves just the prefix and the line
            // break.
            tracer.Error("CollectError occured: " + Environment.NewLine + message);
        }

        public void CollectWarningHasOccured(string message)
        {
            tracer.Warning("CollectWarning occured: " + Environment.NewLine + message);
        }
    }
    
}
