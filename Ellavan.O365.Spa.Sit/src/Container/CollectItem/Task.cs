/*
 * Collects one configured item of a container, located by its friendly name. The name is looked up
 * among the keys of the container's item configuration map, and the matching key is passed to the
 * collect manager. The outcome is registered as container success or failure.
 */
using System;
using System.Linq;

using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Sit.Task.Container;
using Ellavan.Spa.Common.Sit.Task.Container.CollectItem;
using Ellavan.Spa.Common.Sit.Task.Status;

namespace Ellavan.O365.Spa.Sit.Container.CollectItem
{
    internal class Task : Ellavan.Spa.Common.Sit.Task.Container.CollectItem.Task
    {
        protected override void TaskAction(Ellavan.Spa.Common.Sit.Task.Container.CollectItem.Arguments args, ref Ellavan.Spa.Common.Sit.Task.Container.CollectItem.Report report,
            IStatusRegistrator statusRegistrator, CancellationToken cancellationToken)
        {
            var arguments = (Arguments)args;
            try
            {
                // The comparison ignores case and takes the first match. For example, an ItemName
                // of "Mailbox" matches a key whose ItemValue is "MAILBOX".
                var keyValue = arguments.ContainerConfigurationProvider.Get().ItemConfigurationMap.Keys.FirstOrDefault(p => string.Compare(p.ItemValue, arguments.ItemName, true) == 0);
                // This OperationCanceledException is thrown inside the try block, so the catch
                // below records it as a container failure rather than letting it propagate as a
                // cancellation.
                if (keyValue == null) throw new OperationCanceledException("Unable to find an item in config with following Item friendly Name - " + arguments.ItemName + " Please make sure its collected correctly");

                arguments.ContainerCollectManager.CollectItem(keyValue);
                statusRegistrator.AddContainerSucceeded(ContainerTaskManager.Context.CollectItem.ToString(), args.ContainerId);
            }
            catch (Exception ex)
            {
                statusRegistrator.AddContainerFailed(ContainerTaskManager.Context.CollectItem.ToString(), args.ContainerId, ex);
            }
        }
    }
}
