/*
 * Presents several ILog components of the expired historical session removal service as one ILog.
 * Each of its three events is forwarded through the base helper with its arguments unchanged:
 * failure, success and a trace of the expiry calculation.
 */
using System;

using Ellavan.Common.Sit.Sessions.ContainerSessions;

namespace Ellavan.Common.Sit.Manager.Log.Compositor
{
    using static Ellavan.Common.Sit.Manager.OperationService.Container.RemoveExpiredHistoricalSessionsService;
    internal class RemoveExpiredHistoricalSessionsServiceLogCompositor :
        OperationServiceCoreLogCompositorBase<ILog>, ILog
    {
        public RemoveExpiredHistoricalSessionsServiceLogCompositor(params ILog[] components)
            : base(components)
        {
        }

        public void RemoveExpiredHistoricalSessionFailed(SessionKey sessionKey, Exception exception)
        {
            this.ExecuteActionForAllComponents(l => l.RemoveExpiredHistoricalSessionFailed(sessionKey, exception));
        }

        public void RemoveExpiredHistoricalSessionSucceeded(SessionKey sessionKey)
        {
            this.ExecuteActionForAllComponents(l => l.RemoveExpiredHistoricalSessionSucceeded(sessionKey));
        }

        /// <summary>
        /// The trace keeps both TTL values and the computed isExpired flag together, so each
        /// component can log the inputs next to the outcome. The compositor itself does no
        /// calculation and only passes the four values along.
        /// </summary>
        public void TraceCalculationOfExpiredHistoricalSession(
            SessionKey sessionKey,
            bool isExpired,
            int fullSessionTTL,
            int currentDetailsTTL)
        {
            this.ExecuteActionForAllComponents(l => l.TraceCalculationOfExpiredHistoricalSession(
                sessionKey, isExpired, fullSessionTTL, currentDetailsTTL));
        }
    }
}
