/*
 * Deletes historical sessions that are complete and at least a configured number of months old,
 * measured from the creation time stored in each session key. Each run reads the session catalog,
 * the lifetime in months and the current UTC time once. It then filters the catalog items with
 * IsNeedCleanupSession and deletes the matches one at a time while observing the cancellation
 * token. Errors are contained per session. A session that fails evaluation is logged and kept, and
 * a failed delete is logged so that the remaining sessions are still processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.OperationService.Attempts;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Sessions.Catalog;
using Ellavan.Common.Sit.Sessions.ContainerSessions;
using Ellavan.Common.Sit.Sessions.Session.Historical;
using Ellavan.Common.Sit.Storage;
using Ellavan.Common.Sit.Time;

namespace Ellavan.Common.Sit.Manager.OperationService.Container
{
    /// <summary>
    /// Service for removing historical sessions steady for a specified period of time.
    /// </summary>
    public class RemoveExpiredHistoricalSessionsService : OperationServiceCore
    {
        private readonly ILog _logger;
        private readonly IDateTime _dateTime;
        /// <summary>
        /// The lifetime is read from the provider on each run, so a changed setting applies to the
        /// next run.
        /// </summary>
        private readonly IProvider<int> _historicalSessionLifetimeMonthsProvider;
        private readonly IProvider<IContainerSessions> _sessionsProvider;

        public RemoveExpiredHistoricalSessionsService(IProvider<int> historicalSessionLifetimeMonthsProvider, IProvider<IContainerSessions> sessionsProvider, ILog log,
            OperationKey key, IStorage<Attempt> currentAttemptStorage, IDateTime dateTime = null)
            : base(log, key, currentAttemptStorage)
        {
            _logger = log ?? throw new ArgumentNullException(nameof(log));
            _sessionsProvider = sessionsProvider ?? throw new ArgumentNullException(nameof(sessionsProvider));
            _historicalSessionLifetimeMonthsProvider = historicalSessionLifetimeMonthsProvider ?? throw new ArgumentNullException(nameof(historicalSessionLifetimeMonthsProvider));
            _dateTime = dateTime ?? SystemDateTime.Instance;
        }

        protected override void OperationCore(ICancellationToken cancellationToken)
        {
            var sessions = _sessionsProvider.Get();
            var historicalSessionLifetimeMonths = _historicalSessionLifetimeMonthsProvider.Get();
            // Captured once, so every session in this run is judged against the same instant.
            var utcNow = _dateTime.UtcNow;

            // The catalog is reached through the ICatalog cast for both listing and deleting. The
            // filtered sequence is wrapped with the cancellation token, so the token is consulted
            // while the sessions are iterated.
            foreach (KeyValuePair<SessionKey, IHistoricalSession> session in ((ICatalog<SessionKey, IHistoricalSession>)sessions).Items
                         .Where(x => IsNeedCleanupSession(x.Key, x.Value, utcNow, historicalSessionLifetimeMonths))
                         .ToCancellableEnumerable(cancellationToken))
            {
                try
                {
                    ((ICatalog<SessionKey, IHistoricalSession>)sessions).Delete(session.Key);
                    // Success is logged only after Delete returns without throwing.
                    _logger.RemoveExpiredHistoricalSessionSucceeded(session.Key);
                }
                catch (Exception ex)
                {
                    // The failure is logged and the loop moves on to the next expired session.
                    _logger.RemoveExpiredHistoricalSessionFailed(session.Key, ex);
                }
            }
        }

        private bool IsNeedCleanupSession(SessionKey sessionKey, IHistoricalSession historicalSession, DateTime utcNow, int historicalSessionLifetimeMonths)
        {
            try
            {
                // Counts whole calendar months, where a month is complete once the day of month
                // reaches the creation day, and time of day is ignored. Example in one year:
                // created on day 15 of month 1 and checked on day 14 of month 4 gives 0 + (4 - 1 -
                // 1) + 0 = 2. On day 15 of month 4 it gives 3.
                var monthsDiff = (utcNow.Year - sessionKey.CreationTime.Year) * 12 + (utcNow.Month - sessionKey.CreationTime.Month - 1) +
                                 (utcNow.Day >= sessionKey.CreationTime.Day ? 1 : 0);
                // Incomplete sessions are never removed, however old they are.
                var isSessionComplete = historicalSession.IsComplete();

                // The trace is written for every session evaluated, whether or not it qualifies
                // for removal.
                _logger.TraceCalculationOfExpiredHistoricalSession(sessionKey, isSessionComplete, historicalSessionLifetimeMonths, monthsDiff);

                // Example: a lifetime of 3 removes a complete session once monthsDiff reaches 3,
                // such as on day 15 of month 4 in the example above.
                return monthsDiff >= historicalSessionLifetimeMonths && isSessionComplete;
            }
            catch (Exception ex)
            {
                // Evaluation errors reuse the removal-failure hook. Returning false keeps the
                // session, and the rest of the filter continues.
                _logger.RemoveExpiredHistoricalSessionFailed(sessionKey, ex);
                return false;
            }
        }

        /// <summary>
        /// Logger for <see cref="RemoveExpiredHistoricalSessionsService"/>.
        /// </summary>
        public interface ILog : OperationServiceCore.ILog
        {
            /// <summary>
            /// Trace <see cref="SessionKey"/>.
            /// </summary>
            /// <param name="sessionKey">Session identity.</param>
            void RemoveExpiredHistoricalSessionFailed(SessionKey sessionKey, Exception ex);

            /// <summary>
            /// Trace succeeded obsolescence historical session.
            /// </summary>
            /// <param name="sessionKey">Outdated session identity.</param>
            void RemoveExpiredHistoricalSessionSucceeded(SessionKey sessionKey);

            /// <summary>
            /// Trace calculated expired historical session.
            /// </summary>
            /// <param name="sessionKey">Session identity.</param>
            /// <param name="isSessionComplete">Session completness indicator.</param>
            /// <param name="historicalSessionLifetimeMonths">Historical session lifetime months.</param>
            /// <param name="monthsDiff">Months difference.</param>
            void TraceCalculationOfExpiredHistoricalSession(SessionKey sessionKey, bool isSessionComplete, int historicalSessionLifetimeMonths, int monthsDiff);
        }
    }
}
