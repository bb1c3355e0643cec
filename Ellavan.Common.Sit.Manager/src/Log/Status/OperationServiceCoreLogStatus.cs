/*
 * Serves as the shared base for every status logger in this folder. It holds the registrator and
 * turns core operation-service events into status calls. Execution start and success become
 * operation started and finished notifications. A failed message-event raise becomes a warning,
 * and the other overridden failures become errors. Derived loggers add their service-specific
 * members and reach the registrator through the protected field.
 */
using System;

namespace Ellavan.Common.Sit.Manager.Log.Status
{
    using Sit.OperationService.Messaging;
    using static Sit.OperationService.OperationServiceCore;
    using Sit.Status;

    class OperationServiceCoreLogStatus : OperationServiceCoreLogStatusBase
    {
        #region IVARS
        /// <summary>
        /// Set once in the constructor and never null afterwards. Derived classes call it directly.
        /// </summary>
        protected readonly IStatusRegistrator statusRegistrator;
        #endregion IVARS

        #region CTORS
        public OperationServiceCoreLogStatus(IStatusRegistrator statusRegistrator)
        {
            // Fails fast on null, so no handler here or in a derived class needs its own null
            // check.
            this.statusRegistrator = statusRegistrator ?? throw new ArgumentNullException(nameof(statusRegistrator));
        }
        #endregion CTORS

        #region ILog members
        /// <summary>
        /// The executions count is not forwarded; only the start is signalled.
        /// </summary>
        public override void ExecuteOperationStarted(Int32 excutionsCount) 
            => statusRegistrator.NotifyOperationStarted();

        /// <summary>
        /// Pairs with ExecuteOperationStarted. ExecuteOperationFailed goes to AddError instead, so
        /// this class sends no finished notification for a failed run.
        /// </summary>
        public override void ExecuteOperationSucceeded() 
            => statusRegistrator.NotifyOperationFinished();

        public override void StartFailed(Exception exception) 
            => statusRegistrator.AddError(exception);

        public override void SetConfigurationFailed(Exception exception) 
            => statusRegistrator.AddError(exception);

        public override void ForceFailed(Exception exception) 
            => statusRegistrator.AddError(exception);

        public override void StopFailed(Exception exception) 
            => statusRegistrator.AddError(exception);

        public override void DisposeFailed(Exception exception) 
            => statusRegistrator.AddError(exception);

        /// <summary>
        /// This is the only core failure recorded as a warning, and the message argument is
        /// dropped.
        /// </summary>
        public override void RaiseOnMessageAvailableEventFailed(Exception exception, Message message) 
            => statusRegistrator.AddWarning(exception);
       
        public override void InitiateOperationFailed(Exception exception) 
            => statusRegistrator.AddError(exception);        
       
        public override void ExecuteOperationFailed(Exception exception) 
            => statusRegistrator.AddError(exception);
       
        public override void ScheduleForceExecutionFailed(Exception exception) 
            => statusRegistrator.AddError(exception);
       
        public override void ScheduleOrdinalExecutionFailed(Exception exception) 
            => statusRegistrator.AddError(exception);
        #endregion ILog members
    }
}
