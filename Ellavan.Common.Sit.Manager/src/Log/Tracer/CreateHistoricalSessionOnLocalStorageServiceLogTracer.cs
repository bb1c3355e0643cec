/*
 * Logs the events that CreateHistoricalSessionOnLocalStorageService reports, using the tracer and
 * the core messages inherited from OperationServiceCoreLogTracer. The two "nothing found" cases
 * are Warnings: one names a single item key, and the other lists both sets of snapshot keys that
 * were up for processing. Failures while checking a zero-session snapshot or deleting broken
 * historical sessions are Errors that carry the key and the exception text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Ellavan.Common.Sit.Tracer;
using Ellavan.Common.Sit.Sessions.Session.Zero;
using Ellavan.Common.Sit.Sessions.Session.Historical;
using Ellavan.Common.Sit.Sessions.ContainerSessions;
using Ellavan.Common.Sit.Keys;


namespace Ellavan.Common.Sit.Manager.Log.Tracer
{
    using static Ellavan.Common.Sit.Manager.OperationService.Container.CreateHistoricalSessionOnLocalStorageService;
    internal class CreateHistoricalSessionOnLocalStorageServiceLogTracer : OperationServiceCoreLogTracer, ILog
    {
        public CreateHistoricalSessionOnLocalStorageServiceLogTracer(ITracer tracer)
            : base(tracer)
        {
        }
       
        public void HistoricalSessionNoSuitableSnapshotForItemHasBeenFound(ItemKey itemKey)
        {
            tracer.Warning(string.Format("No HistoricalSession has been found for creation (Itemkey: {0})", itemKey));
        }

        public void HistoricalSessionCreationHasBeenMissed(
            IList<ZeroSessionSnapshotKey> zeroSessionSnapshotKeysForProcessing,
            IList<HistoricalSessionSnapshotKey> historicalSessionSnapshotKeysForProcessing)
        {
            // Builds one line from both key lists, writing each key through its ToString followed
            // by ", ", the last key included. For example, zero keys A and B produce
            // "ZeroKeysForProcessing: [A, B, ]; ". An empty list leaves nothing between its
            // brackets, and a null list throws from its foreach before anything is traced.
            StringBuilder message = new StringBuilder("No HistoricalSession has been found for creation: {");
            message.Append("ZeroKeysForProcessing: [");
            foreach (var key in zeroSessionSnapshotKeysForProcessing)
                message.Append(key).Append(", ");
            message.Append("]; ");
            message.Append("HistoricalKeysForProcessing: [");
            foreach (var key in historicalSessionSnapshotKeysForProcessing)
                message.Append(key).Append(", ");
            message.Append('}');
            tracer.Warning(message.ToString());
        }

        public void CheckSnapshotFailed(ZeroSessionSnapshotKey index, Exception ex)
        {
            tracer.Error(string.Format("ZeroSession has been processed with error (SnapshotKey = {0}){1}{2}", index, Environment.NewLine, ex));
        }

        public void DeleteBrokenHistoricalSessionsFailed(SessionKey sessionKey, Exception ex)
        {
            tracer.Error(string.Format("DeleteBrokenHistoricalSessions has been failed (for sessionKey = {0}){1}{2}", sessionKey, Environment.NewLine, ex));
        }
    }
    
}
