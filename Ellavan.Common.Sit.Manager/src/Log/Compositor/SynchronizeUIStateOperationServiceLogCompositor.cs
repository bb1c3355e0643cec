/*
 * Lets the UI-state synchronization service report a failed remote storage session check through
 * one ILog, which the base helper spreads across the supplied components.
 */
using System;


namespace Ellavan.Common.Sit.Manager.Log.Compositor
{
    using static Ellavan.Common.Sit.Manager.OperationService.Container.SynchronizeUIStateOperationService;
    internal class SynchronizeUIStateOperationServiceLogCompositor :
        OperationServiceCoreLogCompositorBase<ILog>, ILog
    {
        public SynchronizeUIStateOperationServiceLogCompositor(params ILog[] components)
            : base(components)
        {
        }

        /// <summary>
        /// The DateTime is passed through untouched, so any formatting of it stays with the
        /// components.
        /// </summary>
        public void CheckRemoteStorageSessionFailed(DateTime dateTime, Exception exception)
        {
            this.ExecuteActionForAllComponents(l => l.CheckRemoteStorageSessionFailed(dateTime, exception));
        }
    }
}
