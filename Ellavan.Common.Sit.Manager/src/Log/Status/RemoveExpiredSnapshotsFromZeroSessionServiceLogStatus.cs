/*
 * Turns a failed removal of an expired zero-session snapshot into a warning. Every other event
 * goes through the inherited core handlers.
 */
using System;

namespace Ellavan.Common.Sit.Manager.Log.Status
{
    using static OperationService.Container.ClearZeroSession.RemoveExpiredSnapshotsFromZeroSessionService;
    using Sessions.Session.Zero;
    using Sit.Status;

    class RemoveExpiredSnapshotsFromZeroSessionServiceLogStatus : OperationServiceCoreLogStatus
                                                                , ILog
    { 
        #region CTORS
        public RemoveExpiredSnapshotsFromZeroSessionServiceLogStatus(IStatusRegistrator statusRegistrator)
            : base(statusRegistrator)
        { }
        #endregion CTORS

        #region ILog Members
        /// <summary>
        /// Passes only the exception on, so the key of the snapshot that could not be removed is
        /// not included in the warning.
        /// </summary>
        public void RemoveExpiredZeroSessionSnapshotFailed(ZeroSessionSnapshotKey snapshot
                                                          , Exception exception) 
            => statusRegistrator.AddWarning(exception);

        #endregion ILog Members
    }
}
