// The other half of BackgroundTaskManagerHelper (the file beside it), written from its caller there:
// the wait for the tasks left once the timer tasks are taken out.
using System;
using System.Linq;
using Ellavan.Spa.Common.Collections;

namespace Ellavan.Spa.Services.SpaService.Tasks.BackgroundTaskManager
{
    internal static partial class BackgroundTaskManagerHelper
    {
        /// <summary>Waits until every task of the collection has finished, or the timeout has passed (then logged).</summary>
        public static void WaitForFinishedTasks(ReferenceCountWrapperCollection<Common.Task> tasks, TimeSpan timeout)
        {
            var pending = tasks.GetItems().Select(wrapper => wrapper.Get()).Where(task => !task.IsCompleted).ToArray();
            if (pending.Length != 0 && !Common.Task.WaitAll(pending, timeout))
                Log.WarnFormat("{0} task(s) did not finish within {1}.", pending.Count(task => !task.IsCompleted), timeout);
        }
    }
}
