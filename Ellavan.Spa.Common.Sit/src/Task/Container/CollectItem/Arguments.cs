/*
 * Base arguments for collecting a single named item in a container. The item name is stored
 * without any check.
 */
using System;

namespace Ellavan.Spa.Common.Sit.Task.Container.CollectItem
{
    internal abstract class Arguments: ContainerTaskArguments
    {
        private readonly string itemName;

        public Arguments(Guid containerId, string itemName)
            : base(containerId)
        {
            this.itemName = itemName;
        }

        public string ItemName => itemName;
    }
}
