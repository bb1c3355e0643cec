/*
 * Turns a failure to remove a duplicated zero-session snapshot into a warning. Lifecycle and
 * execution events are left to the inherited core handlers.
 */
using System;

namespace Ellavan.Common.Sit.Manager.Log.Status
{
    using static OperationService.Container.ClearZeroSession.RemoveDublicatedSnapshotsFromZeroSessionOperationService;
    using Sessions.Session.Zero;
    using Sit.Status;

    class RemoveDublicatedSnapshotsFromZeroSessionOperationServiceLogStatus : OperationServiceCoreLogStatus
                                                                            , ILog
    {
        #region CTORS
        public RemoveDublicatedSnapshotsFromZeroSessionOperationServiceLogStatus(IStatusRegistrator statusRegistrator)
            : base(statusRegistrator)
        { }
        #endregion CTORS

        #region ILog members
        /// <summary>
        /// Only the exception is forwarded, so the key of the duplicate that could not be removed
        /// does not appear in the entry.
        /// </summary>
        public void RemoveDuplicatedSnapshotFailed(ZeroSessionSnapshotKey snapshot
                                                  , Exception exception)
            => statusRegistrator.AddWarning(exception);

        #endregion ILog members
    }
}
