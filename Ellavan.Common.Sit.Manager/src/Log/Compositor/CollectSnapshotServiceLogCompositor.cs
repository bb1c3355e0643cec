/*
 * Relays CollectSnapshotService log events to the components given to the constructor. Each method
 * puts its own call in a lambda that the inherited ExecuteActionForAllComponents runs, and the
 * shared OperationServiceCore.ILog members come from the base class.
 */
using System;
using static Ellavan.Common.Sit.Manager.OperationService.Item.CollectSnapshotService;
using static Ellavan.Common.Sit.OperationService.OperationServiceCore;

namespace Ellavan.Common.Sit.Manager.Log.Compositor
{
    using System;
    using ILog = Ellavan.Common.Sit.Manager.OperationService.Item.CollectSnapshotService.ILog;
    
    
    internal class CollectSnapshotServiceLogCompositor : OperationServiceCoreLogCompositorBase<ILog>, ILog, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog
    {
        public CollectSnapshotServiceLogCompositor(params ILog[] components)
            : base(components)
        {
        }

        
        public void SetLastCollectionStartedDateTimeFailed(System.Exception exception)
        {
            ExecuteActionForAllComponents(x => x.SetLastCollectionStartedDateTimeFailed(exception));
        }
        
        /// <summary>
        /// The message string is passed on unchanged, and a null message stays null, so each
        /// component has to decide how to handle it.
        /// </summary>
        public void CollectErrorHasOccured(string message)
        {
            ExecuteActionForAllComponents(x => x.CollectErrorHasOccured(message));
        }
        
        public void CollectWarningHasOccured(string message)
        {
            ExecuteActionForAllComponents(x => x.CollectWarningHasOccured(message));
        }
    }
}
