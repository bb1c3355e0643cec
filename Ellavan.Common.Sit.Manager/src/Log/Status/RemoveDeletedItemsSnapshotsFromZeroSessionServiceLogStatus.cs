/*
 * Records a warning for each zero-session snapshot of a deleted item that could not be removed.
 * Other events fall back to the inherited core handlers.
 */
using System;

namespace Ellavan.Common.Sit.Manager.Log.Status
{
    using static OperationService.Container.ClearZeroSession.RemoveDeletedItemsSnapshotsFromZeroSessionService;
    using Sessions.Session.Zero;
    using Sit.Status;

    class RemoveDeletedItemsSnapshotsFromZeroSessionServiceLogStatus : OperationServiceCoreLogStatus
                                                                     , ILog
    {
        #region CTORS
        public RemoveDeletedItemsSnapshotsFromZeroSessionServiceLogStatus(IStatusRegistrator statusRegistrator)
            : base(statusRegistrator)
        { }
        #endregion CTORS

        #region ILog members
        /// <summary>
        /// The snapshot key is dropped, so the warning carries only the exception and does not show
        /// which snapshot remained.
        /// </summary>
        public void RemoveDeletedItemSnapshotFailed(ZeroSessionSnapshotKey snapshot
                                                   , Exception exception)
            => statusRegistrator.AddWarning(exception);

        #endregion ILog members
    }
}
