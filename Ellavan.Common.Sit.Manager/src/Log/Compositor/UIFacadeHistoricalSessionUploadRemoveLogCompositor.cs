/*
 * Fans out historical session upload and removal log events to the
 * IHistoricalSessionUploadRemoveLog components passed to the constructor, while implementing that
 * same interface so callers see a single log. Void notifications go through the base
 * ExecuteActionForAllComponents. The failure notifications return bool, so they go through
 * ExecuteFunctionForAllComponents and fold the per-component answers into one result.
 */
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.UI.StateInTimeCommand.Executor;
using System;
using System.Linq;

namespace Ellavan.Common.Sit.Manager.Log.Compositor
{
    internal class UIFacadeHistoricalSessionUploadRemoveLogCompositor :
        Compositor<IHistoricalSessionUploadRemoveLog>,
        IHistoricalSessionUploadRemoveLog
    {
        public UIFacadeHistoricalSessionUploadRemoveLogCompositor(params IHistoricalSessionUploadRemoveLog[] components)
            : base(components)
        {
        }

        public void RemovingHistoricalSessionStarted( ContainerKey containerKey, DateTime when )
        {
            ExecuteActionForAllComponents( c => c.RemovingHistoricalSessionStarted( containerKey, when ) );
        }

        public void RemovingHistoricalSessionSucceded( ContainerKey containerKey, DateTime when )
        {
            ExecuteActionForAllComponents( c => c.RemovingHistoricalSessionSucceded( containerKey, when ) );
        }

        /// <summary>
        /// The answers are folded from a false seed with logical or, so the result is true when any
        /// component returned true, and false when none did or no answers come back. For answers
        /// false, true, false the fold goes false, true, true. Every answer is consumed, because y
        /// is already a value when || is applied.
        /// </summary>
        public bool RemoveHistoricalSessionFailed( ContainerKey containerKey, DateTime when, Exception e )
        {
            return
                ExecuteFunctionForAllComponents(c => c.RemoveHistoricalSessionFailed(containerKey, when, e))
                    .Aggregate( false, ( x, y ) => x || y );
        }

        public void UploadingHistoricalSessionStarted( ContainerKey containerKey, DateTime when )
        {
            ExecuteActionForAllComponents( c => c.UploadingHistoricalSessionStarted( containerKey, when ) );
        }

        public void UploadingHistoricalSessionSucceded( ContainerKey containerKey, DateTime when )
        {
            ExecuteActionForAllComponents( c => c.UploadingHistoricalSessionSucceded( containerKey, when ) );
        }

        public bool UploadingHistoricalSessionFailed( ContainerKey containerKey, DateTime when, Exception e )
        {
            return
                ExecuteFunctionForAllComponents( c => c.UploadingHistoricalSessionFailed( containerKey, when, e ) )
                    .Aggregate( false, ( x, y ) => x || y );
        }

        /// <summary>
        /// Uses the same any-true fold as the container-level failures, but is keyed by ItemKey and
        /// also passes a StatusLevel.
        /// </summary>
        public bool UploadingItemHistoricalSessionFailed( ItemKey suppressDataStorageKey, DateTime when, StatusLevel status,
                                                         Exception exception )
        {
            return
                ExecuteFunctionForAllComponents(
                    c => c.UploadingItemHistoricalSessionFailed( suppressDataStorageKey, when, status, exception ) )
                    .Aggregate( false, ( x, y ) => x || y );
        }
    }
}
