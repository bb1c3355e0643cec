using System;

namespace Ellavan.Spa.Common.Sit.Task.Container.CollectFailedItems
{
    /// <summary>
    /// Lost type, written from its callers (ContainerTaskManager, 147's and 126's CollectFailedItems
    /// arguments, which add what they need): the container whose failed items are collected again.
    /// </summary>
    internal abstract class Arguments : ContainerTaskArguments
    {
        public Arguments(Guid containerId)
            : base(containerId)
        {
        }
    }
}
