/*
 * Maps snapshot-collection events to status entries. A failure to store the collection start time
 * and any collect error become errors, and collect warnings become warnings. Start, stop and
 * execution events use the inherited core handlers.
 */
using System;

namespace Ellavan.Common.Sit.Manager.Log.Status
{
    using static OperationService.Item.CollectSnapshotService;
    using Sit.Status;

    class CollectSnapshotServiceLogStatus : OperationServiceCoreLogStatus
                                          , ILog
    {
        #region CTORS
        public CollectSnapshotServiceLogStatus(IStatusRegistrator statusRegistrator)
            : base(statusRegistrator)
        { }
        #endregion CTORS

        #region ILog members
        public void SetLastCollectionStartedDateTimeFailed(Exception exception) 
            => statusRegistrator.AddError(exception);

        /// <summary>
        /// Takes a ready-made message rather than an exception, so the registrator's string
        /// overload is used, and the text is recorded as given.
        /// </summary>
        public void CollectErrorHasOccured(string message) 
            => statusRegistrator.AddError(message);

        public void CollectWarningHasOccured(string message)
            => statusRegistrator.AddWarning(message);

        #endregion ILog members
    }
}
