/*
 * Forwards InitiateCollectionService's failures to the log components given at construction. These
 * failures happen when the current initiate date and time are read or stored. Each method passes a
 * lambda to the inherited ExecuteActionForAllComponents.
 */
using static Ellavan.Common.Sit.Manager.OperationService.Container.InitiateCollectionService;
using System;
using static Ellavan.Common.Sit.OperationService.OperationServiceCore;

namespace Ellavan.Common.Sit.Manager.Log.Compositor
{
    using System;
    using ILog = Ellavan.Common.Sit.Manager.OperationService.Container.InitiateCollectionService.ILog;
    
    
    internal class InitiateCollectionServiceLogCompositor : OperationServiceCoreLogCompositorBase<ILog>, ILog, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog
    {
        public InitiateCollectionServiceLogCompositor(params ILog[] components)
            : base(components)
        {
        }

        
        /// <summary>
        /// The exception is passed through unchanged, and every component it reaches gets the same
        /// instance.
        /// </summary>
        public void GetCurrentInitiateDateTimeFailed(System.Exception ex)
        {
            ExecuteActionForAllComponents(x => x.GetCurrentInitiateDateTimeFailed(ex));
        }
        
        public void SetCurrentInitiateDateTimeFailed(System.Exception ex)
        {
            ExecuteActionForAllComponents(x => x.SetCurrentInitiateDateTimeFailed(ex));
        }
    }
}
