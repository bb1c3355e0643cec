/*
 * Extends the shared failed-items arguments with the container collect manager, which is
 * null-checked at construction. The failed-items task casts to this type to reach the manager.
 */
using System;

using Common.Logging;

using Ellavan.O365.Spa.Sit.Collect.Manager;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.License;
using Ellavan.Spa.Common.Sit.Task.Container.CollectFailedItems;

namespace Ellavan.O365.Spa.Sit.Container.CollectFailedItems
{
    internal class Arguments : Ellavan.Spa.Common.Sit.Task.Container.CollectFailedItems.Arguments
    {
        private readonly IContainerCollectManager _containerCollectManager;

        public Arguments(System.Guid containerId, IContainerCollectManager containerCollectManager)
            : base(containerId)
        {
            _containerCollectManager = Throw.IfNullElseReturn(containerCollectManager, nameof(containerCollectManager));          
        }

        public IContainerCollectManager ContainerCollectManager => _containerCollectManager;
    }
}
