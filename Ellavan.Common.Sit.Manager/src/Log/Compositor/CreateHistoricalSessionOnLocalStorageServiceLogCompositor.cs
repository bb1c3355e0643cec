/*
 * Sends the log events of CreateHistoricalSessionOnLocalStorageService to a set of components.
 * These events cover items with no suitable snapshot, missed session creation, and failed snapshot
 * checks or broken-session deletions. Each method hands ExecuteActionForAllComponents a lambda
 * that repeats the call with the caller's own arguments. The OperationServiceCore.ILog members are
 * inherited from the base class and are not declared here.
 */
using static Ellavan.Common.Sit.Manager.OperationService.Container.CreateHistoricalSessionOnLocalStorageService;
using System;
using System.Collections.Generic;
using Ellavan.Common.Sit.Keys;
using static Ellavan.Common.Sit.OperationService.OperationServiceCore;
using Ellavan.Common.Sit.Sessions.Session.Zero;
using Ellavan.Common.Sit.Sessions.ContainerSessions;
using Ellavan.Common.Sit.Sessions.Session.Historical;

namespace Ellavan.Common.Sit.Manager.Log.Compositor
{
    using System;
    using ILog = Ellavan.Common.Sit.Manager.OperationService.Container.CreateHistoricalSessionOnLocalStorageService.ILog;
    
    
    internal class CreateHistoricalSessionOnLocalStorageServiceLogCompositor : OperationServiceCoreLogCompositorBase<ILog>, ILog, Ellavan.Common.Sit.OperationService.OperationServiceCore.ILog
    {
        /// <summary>
        /// The params array can be empty. It is passed unchanged to the base constructor, which
        /// decides what is done with it.
        /// </summary>
        public CreateHistoricalSessionOnLocalStorageServiceLogCompositor(params ILog[] components)
            : base(components)
        {
        }

        
        public void HistoricalSessionNoSuitableSnapshotForItemHasBeenFound(ItemKey itemKey)
        {
            ExecuteActionForAllComponents(x => x.HistoricalSessionNoSuitableSnapshotForItemHasBeenFound(itemKey));
        }
        
        /// <summary>
        /// Both lists are captured by reference and are not copied. If a component changes one of
        /// them, the components invoked after it see the changed list.
        /// </summary>
        public void HistoricalSessionCreationHasBeenMissed(IList<ZeroSessionSnapshotKey> zeroSnapshotKeys, IList<HistoricalSessionSnapshotKey> historicalSnapshotKeys)
        {
            ExecuteActionForAllComponents(x => x.HistoricalSessionCreationHasBeenMissed(zeroSnapshotKeys, historicalSnapshotKeys));
        }
        
        public void CheckSnapshotFailed(ZeroSessionSnapshotKey zeroSnapshotKey, System.Exception exception)
        {
            ExecuteActionForAllComponents(x => x.CheckSnapshotFailed(zeroSnapshotKey, exception));
        }
        
        public void DeleteBrokenHistoricalSessionsFailed(SessionKey sessionKey, System.Exception exception)
        {
            ExecuteActionForAllComponents(x => x.DeleteBrokenHistoricalSessionsFailed(sessionKey, exception));
        }
    }
}
