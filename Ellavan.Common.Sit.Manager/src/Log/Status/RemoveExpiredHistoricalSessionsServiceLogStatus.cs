/*
 * Reports the removal of expired historical sessions. A failed removal becomes a warning, while
 * success notices and expiry-calculation traces are ignored. Core events use the inherited
 * handlers.
 */
using System;

namespace Ellavan.Common.Sit.Manager.Log.Status
{
    using Sessions.ContainerSessions;
    using static OperationService.Container.RemoveExpiredHistoricalSessionsService;
    using Sit.Status;

    class RemoveExpiredHistoricalSessionsServiceLogStatus : OperationServiceCoreLogStatus
                                                          , ILog
    {
        #region CTORS
        public RemoveExpiredHistoricalSessionsServiceLogStatus(IStatusRegistrator statusRegistrator)
            : base(statusRegistrator)
        { }
        #endregion CTORS

        #region ILog members
        /// <summary>
        /// The session key is not forwarded; the warning holds only the exception.
        /// </summary>
        public void RemoveExpiredHistoricalSessionFailed(SessionKey session
                                                        , Exception exception) 
            => statusRegistrator.AddWarning(exception);

        /// <summary>
        /// A successful removal leaves no status entry.
        /// </summary>
        public void RemoveExpiredHistoricalSessionSucceeded(SessionKey session)
        { }

        /// <summary>
        /// The trace values, including isNotInitialized, remaining and periodSeconds, are dropped,
        /// and nothing is recorded.
        /// </summary>
        public void TraceCalculationOfExpiredHistoricalSession(SessionKey session
                                                              , Boolean isNotInitialized
                                                              , Int32 remaining
                                                              , Int32 periodSeconds)
        { }


        #endregion ILog members
    }
}
