/*
 * Re-collects the container's failed items through the collect manager and records container
 * success or failure. Unlike the regular collect task, it runs no license check. Every exception
 * is recorded as a failure and swallowed, and the cast to Arguments runs outside the try block.
 */
using System;

using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Sit.Task.Container;
using Ellavan.Spa.Common.Sit.Task.Container.CollectFailedItems;
using Ellavan.Spa.Common.Sit.Task.Status;

namespace Ellavan.O365.Spa.Sit.Container.CollectFailedItems
{
    internal class Task : Ellavan.Spa.Common.Sit.Task.Container.CollectFailedItems.Task
    {
        protected override void TaskAction(Ellavan.Spa.Common.Sit.Task.Container.CollectFailedItems.Arguments args, ref Ellavan.Spa.Common.Sit.Task.Container.CollectFailedItems.Report report, IStatusRegistrator statusRegistrator, CancellationToken cancellationToken)
        {
            Arguments arguments = (Arguments)args;

            try
            {
                arguments.ContainerCollectManager.CollectFailedItems();
                statusRegistrator.AddContainerSucceeded(ContainerTaskManager.Context.CollectFailed.ToString(), args.ContainerId);
            }
            catch (Exception ex)
            {
                statusRegistrator.AddContainerFailed(ContainerTaskManager.Context.CollectFailed.ToString(), args.ContainerId, ex);
            }
        }
    }
}
