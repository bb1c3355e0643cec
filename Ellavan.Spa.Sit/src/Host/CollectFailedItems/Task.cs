/*
 * Collects failed items for one container. While holding the AutoLock built from the map's lock
 * policy, it looks up the container's background task manager, asks it to collect failed items,
 * and records success or failure in the status registry.
 */
using System;

using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Sit.Task;
using Ellavan.Spa.Common.Sit.Task.Status;

namespace Ellavan.Spa.Sit.Host.CollectFailedItems
{
    internal class Task : FullTask<Arguments, Report>
    {
        protected override void TaskAction(Arguments args, ref Report report, IStatusRegistrator statusRegister, CancellationToken cancellationToken)
        {
            report.Container = args.Container;

            using (var autoLock = new AutoLock(args.ContainerTaskManagerLockPolicy))
            {
                try
                {
                    // A container with no manager yields null, so nothing is collected but success
                    // is still recorded.
                    var taskManager = DictionaryExtensions.TryGetValue(args.ContainerTaskManagerMap, args.Container, null);
                    taskManager?.CollectFailedItems();

                    statusRegister.AddContainerSucceeded(TaskContext.StartFailedItemsCollection, args.Container);
                }
                catch (Exception ex)
                {
                    // Any exception from lookup or collection is recorded as a failure instead of
                    // propagating, and the AutoLock is still disposed by the using block.
                    statusRegister.AddContainerFailed(TaskContext.StartFailedItemsCollection, args.Container, ex);
                }
            }
        }
    }
}
