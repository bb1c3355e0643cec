/*
 * Reports failures of the master operation service to add, remove or update the service for an
 * operation, and records each one as an error. Every handler drops the OperationKey and passes
 * only the exception on. The master's own lifecycle and execution events use the inherited core
 * handlers.
 */
using System;

namespace Ellavan.Common.Sit.Manager.Log.Status
{
    using Sit.OperationService.Keys;
    using static Sit.OperationService.MasterOperationService;
    using Sit.Status;

    class MasterOperationServiceLogStatus : OperationServiceCoreLogStatus
                                          , ILog
    {
        #region CTORS
        public MasterOperationServiceLogStatus(IStatusRegistrator statusRegistrator)
            : base(statusRegistrator)
        { }
        #endregion CTORS

        #region MEMBERS
        /// <summary>
        /// Because the operation key is not part of the entry, entries for different operations
        /// differ only by their exception.
        /// </summary>
        public void AddServiceFailed(OperationKey operation
                                    , Exception exception) 
            => statusRegistrator.AddError(exception);

        public void RemoveServiceFailed(OperationKey operation
                                       , Exception exception) 
            => statusRegistrator.AddError(exception);

        public void UpdateServiceFailed(OperationKey operation
                                       , Exception exception) 
            => statusRegistrator.AddError(exception);

        #endregion MEMBERS
    }
}
