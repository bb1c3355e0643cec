/*
 * Forwards the failure reports of CleanUnavailableContainersService's ILog to the log components
 * passed in at construction. Each method wraps the same call, with the same arguments, in a lambda
 * and passes it to the inherited ExecuteActionForAllComponents, so the class adds no logic of its
 * own. The class also implements OperationServiceCore.ILog, but it declares none of those members
 * here, so they come from the base class or from the interface itself.
 */
using System;
using static Ellavan.Common.Sit.Manager.OperationService.Common.CleanUnavailableContainersService;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Keys;
using static Ellavan.Common.Sit.OperationService.OperationServiceCore;

namespace Ellavan.Common.Sit.Manager.Log.Compositor
{
    using System;
    using ILog = Ellavan.Common.Sit.Manager.OperationService.Common.CleanUnavailableContainersService.ILog;
    
    
    internal class CleanUnavailableContainersServiceLogCompositor : OperationServiceCoreLogCompositorBase<ILog>, ILog, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog
    {
        /// <summary>
        /// Because of params, callers can list any number of components, and with none the array is
        /// empty; the array goes straight to the base constructor.
        /// </summary>
        public CleanUnavailableContainersServiceLogCompositor(params ILog[] components)
            : base(components)
        {
        }

        
        /// <summary>
        /// The lambda captures the exception reference, so every component it reaches gets the same
        /// exception object, not a copy.
        /// </summary>
        public void CleanContainerStorageFailed(ContainerKey containerKey, System.Exception exception)
        {
            ExecuteActionForAllComponents(x => x.CleanContainerStorageFailed(containerKey, exception));
        }
        
        public void CleanItemStorageFailed(ItemKey itemKey, System.Exception exception)
        {
            ExecuteActionForAllComponents(x => x.CleanItemStorageFailed(itemKey, exception));
        }
        
        public void CleanOperationsStorageFailed(OperationKey operationKey, System.Exception exception)
        {
            ExecuteActionForAllComponents(x => x.CleanOperationsStorageFailed(operationKey, exception));
        }
        
        public void CleanStorageFailed(System.Exception exception)
        {
            ExecuteActionForAllComponents(x => x.CleanStorageFailed(exception));
        }
        
        public void CleanSTSFailed(System.Exception exception)
        {
            ExecuteActionForAllComponents(x => x.CleanSTSFailed(exception));
        }
        
        public void CleanSitStatusFailed(System.Exception exception)
        {
            ExecuteActionForAllComponents(x => x.CleanSitStatusFailed(exception));
        }
    }
}
