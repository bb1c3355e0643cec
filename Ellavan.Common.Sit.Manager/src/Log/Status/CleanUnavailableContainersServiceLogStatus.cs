/*
 * Turns failure reports from the container-cleaning service into status entries. Each clean
 * failure for container, item or operation storage, for the whole storage and for the status
 * becomes a warning through the registrator held by the base class. CleanSTSFailed is the
 * exception and records nothing. Lifecycle and execution events go through the inherited
 * OperationServiceCoreLogStatus handlers.
 */
using System;

namespace Ellavan.Common.Sit.Manager.Log.Status
{
    using Keys;
    using static OperationService.Common.CleanUnavailableContainersService;
    using Sit.OperationService.Keys;
    using Sit.Status;

    class CleanUnavailableContainersServiceLogStatus : OperationServiceCoreLogStatus
                                                      , ILog

    {
        #region CTORS
        public CleanUnavailableContainersServiceLogStatus(IStatusRegistrator statusRegistrator)
            : base(statusRegistrator)
        { }
        #endregion CTORS

        #region ILog members
        /// <summary>
        /// The container key is not passed on. Only the exception reaches the warning, so the entry
        /// does not show which container failed. The item and operation handlers below work the
        /// same way.
        /// </summary>
        public void CleanContainerStorageFailed(ContainerKey container
                                               , Exception exception)
            => statusRegistrator.AddWarning(exception);

        public void CleanItemStorageFailed(ItemKey item
                                          , Exception exception)
            => statusRegistrator.AddWarning(exception);

        public void CleanOperationsStorageFailed(OperationKey operation
                                                , Exception exception) 
            => statusRegistrator.AddWarning(exception);

        public void CleanStorageFailed(Exception exception)
            => statusRegistrator.AddWarning(exception);

        /// <summary>
        /// The body is empty, so a failure reported here leaves no warning or error in the
        /// registrator.
        /// </summary>
        public void CleanSTSFailed(Exception exception)
        { }

        public void CleanSitStatusFailed(Exception exception)
            => statusRegistrator.AddWarning(exception);

        #endregion ILog members
    }
}
