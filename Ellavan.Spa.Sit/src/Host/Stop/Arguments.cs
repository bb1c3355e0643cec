/*
 * Carries the inputs of the stop task: the timeout given to each container task manager's Stop
 * call, the lock policy held while stopping, and the map from container id to task manager.
 * Stopper changes that map in place, removing each manager it stops successfully, so the caller
 * sees fewer entries afterwards.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Sit.Task.Container;
using Ellavan.Spa.Common.Sit.Task;

namespace Ellavan.Spa.Sit.Host.Stop
{
    internal class Arguments : TaskArguments
    {
        #region Class properties
        public TimeSpan Timeout { get { return _timeout; } }
        public ILockPolicy ContainerTaskManagerLockPolicy { get { return _containerTaskManagerLockPolicy; } }
        public IDictionary<Guid, IContainerBackgroundTaskManager> ContainerTaskManagerMap { get { return _containerTaskManagerMap; } }
        #endregion

        #region Class variables
        /// <summary>
        /// None of these values is checked here. Stopper rejects a null map and the task it drives.
        /// </summary>
        private readonly TimeSpan _timeout;
        private readonly ILockPolicy _containerTaskManagerLockPolicy;
        private readonly IDictionary<Guid, IContainerBackgroundTaskManager> _containerTaskManagerMap;
        #endregion

        #region Constructors
        public Arguments(TimeSpan timeout, ILockPolicy containerTaskManagerLockPolicy, IDictionary<Guid, IContainerBackgroundTaskManager> containerTaskManagerMap)
        {
            // The same timeout applies to each container in turn, not to the stop run as a whole.
            _timeout = timeout;
            _containerTaskManagerMap = containerTaskManagerMap;
            _containerTaskManagerLockPolicy = containerTaskManagerLockPolicy;
        }
        #endregion       
    }
}
