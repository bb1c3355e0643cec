/*
 * Template for the collect tasks. The subclass does its work in TaskActionCore, and then the start
 * time and settings are written to the collection data storage.
 */
using System;
using System.Threading;
using Ellavan.Spa.Common.Sit.Task.Status;

namespace Ellavan.Spa.Common.Sit.Task.Container.Collect
{
    internal abstract class Task : FullTask<Arguments, Report>
    {
        protected override void TaskAction(Arguments args, ref Report report, IStatusRegistrator statusRegistrator, CancellationToken cancellationToken)
        {
            // The time is taken before the work starts, so the saved value marks the beginning of
            // the collection. If TaskActionCore throws, the save is skipped and the previous
            // record stays as it was.
            var started = DateTime.UtcNow;
            TaskActionCore(args, ref report ,statusRegistrator, cancellationToken);
            args.CollectionDataStorage.SaveLastCollectionData(started, args.LastCollectSettings);
        }

        protected abstract void TaskActionCore(Arguments args, ref Report report, IStatusRegistrator statusRegistrator, CancellationToken cancellationToken);
    }
}
