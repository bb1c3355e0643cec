/*
 * Adds one handler to the inherited core handlers. A failure to start collection for failed items
 * is recorded as a warning rather than an error.
 */
using System;
namespace Ellavan.Common.Sit.Manager.Log.Status
{
    using static Sit.OperationService.OperationServiceCore;
    using Sit.Status;

    class InitiateCollectionForFailedItemsServiceLogStatus : OperationServiceCoreLogStatus
                                                           , ILog
    {
        #region CTORS
        public InitiateCollectionForFailedItemsServiceLogStatus(IStatusRegistrator statusRegistrator)
            : base(statusRegistrator)
        { }
        #endregion CTORS

        #region ILog Members
        /// <summary>
        /// Only the exception is forwarded; no item detail reaches the status entry.
        /// </summary>
        public void InitiateCollectionForFailedItemsFailed(Exception exception)
            => statusRegistrator.AddWarning(exception);
        #endregion ILog Members
    }
}
