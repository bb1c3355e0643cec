/*
 * Records an error when checking the remote storage session during UI state synchronization
 * throws. All other events use the inherited core handlers.
 */
using System;

namespace Ellavan.Common.Sit.Manager.Log.Status
{
    using static OperationService.Container.SynchronizeUIStateOperationService;
    using Sit.Status;


    class SynchronizeUIStateOperationServiceLogStatus : OperationServiceCoreLogStatus
                                                      , ILog
    {
        #region CTORS
        public SynchronizeUIStateOperationServiceLogStatus(IStatusRegistrator statusRegistrator)
            : base(statusRegistrator)
        { }
        #endregion CTORS

        #region ILog members
        /// <summary>
        /// The time stamp is not forwarded, so the error entry shows only the exception and not
        /// which check failed.
        /// </summary>
        public void CheckRemoteStorageSessionFailed(DateTime timeStamp
                                                   , Exception exception) 
            => statusRegistrator.AddError(exception);

        #endregion ILog members
    }
}
