/*
 * Records failures to read or write the current initiate time of the collection-initiating service
 * as errors. All other events go through the inherited core handlers.
 */
using System;

namespace Ellavan.Common.Sit.Manager.Log.Status
{
    using static OperationService.Container.InitiateCollectionService;
    using Sit.Status;

    class InitiateCollectionServiceLogStatus : OperationServiceCoreLogStatus
                                             , ILog
    {
        #region CTORS
        public InitiateCollectionServiceLogStatus(IStatusRegistrator statusRegistrator)
            : base(statusRegistrator)
        { }
        #endregion CTORS

        #region Members
        /// <summary>
        /// Both time-stamp failures are recorded as errors, not warnings. Each passes only the
        /// exception on.
        /// </summary>
        public void GetCurrentInitiateDateTimeFailed(Exception exception) 
            => statusRegistrator.AddError(exception);

        public void SetCurrentInitiateDateTimeFailed(Exception exception) 
            => statusRegistrator.AddError(exception);

        #endregion Members
    }
}
