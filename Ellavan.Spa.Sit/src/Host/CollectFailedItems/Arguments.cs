/*
 * Carries what one failed-item collection run needs: the container's id, the lock policy guarding
 * the shared manager map, and that map. The task reads these back through the read-only
 * properties.
 */
using System;
using System.Collections.Generic;

using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Sit.Task;
using Ellavan.Spa.Common.Sit.Task.Container;

namespace Ellavan.Spa.Sit.Host.CollectFailedItems
{
    internal class Arguments : TaskArguments
    {
        private readonly Guid _containerId;
        private readonly ILockPolicy _containerTaskManagerLockPolicy;
        private readonly IDictionary<Guid, IContainerBackgroundTaskManager> _containerTaskManagerMap;

        /// <summary>
        /// No argument is checked for null here, unlike the Refresh arguments.
        /// </summary>
        public Arguments(Guid containerId, ILockPolicy containerTaskManagerLockPolicy, IDictionary<Guid, IContainerBackgroundTaskManager> containerTaskManagerMap)
        {
            _containerId = containerId;
            _containerTaskManagerLockPolicy = containerTaskManagerLockPolicy;
            _containerTaskManagerMap = containerTaskManagerMap;
        }

        public Guid Container => _containerId;

        public ILockPolicy ContainerTaskManagerLockPolicy => _containerTaskManagerLockPolicy;

        public IDictionary<Guid, IContainerBackgroundTaskManager> ContainerTaskManagerMap => _containerTaskManagerMap;
    }
}
