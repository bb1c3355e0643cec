/*
 * Runs a move to the audit archive without letting its failures reach the caller.
 * MoveNoThrowException wraps Migrate in ActionHelper. Any exception routed to the handler is
 * written to the class logger and recorded as a "cannot store events" event through the supplied
 * log writer. Start and completion of each migration are logged as info.
 */
using System;
using Common.Logging;
using Ellavan.O365.Spa.Core.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;

namespace Ellavan.O365.Spa.Core.AuditArchive
{
    public static class AuditArchiveHelper
    {
        static readonly ILog _log = LogManager.GetCurrentClassLogger();

        public static void MoveNoThrowException(IAuditArchiveManager manager, IDataSetWriter<LogEventInfo> logWriter,
            CancellationToken cancellationToken)
        {
            // The operation-canceled exception type is passed to the helper along with the
            // handler, so the helper receives cancellation as a distinct case.
            ActionHelper.ExecuteNoThrowAction(() => Migrate(manager, cancellationToken),
                ex => LogAndSaveException(ex, logWriter), ExceptionHelper.OperationCanceledExceptionType);
        }

        private static void Migrate(IAuditArchiveManager manager, CancellationToken cancellationToken)
        {
            _log.Info("Processing migration to Audit Archive");
            manager.MoveToArchive(cancellationToken);
            _log.Info("Processing migration to Audit Archive completed.");
        }

        private static void LogAndSaveException(Exception ex, IDataSetWriter<LogEventInfo> logWriter)
        {
            ExceptionHelper.LogException(_log, ex, "Cannot move Audit records");
            Ellavan.Spa.Common.Core.Logging.LogUtils.LogEvent(logWriter, EventsHelper.CannotStoreEventsToAuditArchiveEvent(ex.Message));
        }        
    }
}
