/*
 * Schedules tasks wrapped in reference counts, lists them, removes completed or scheduled ones,
 * and holds a start time. It waits for all tasks, or only for running ones, within a timeout, with
 * or without a cancellation token, and reports whether it is empty.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Ellavan.Spa.Common.Core.Tasks
{
	public interface IScheduledTaskManager : IDisposable
	{
		void RemoveCompletedTasks();
		void RemoveScheduledTasks();
        ReferenceCountWrapper<Task> ScheduleTask(Task task);
		ICollection<ReferenceCountWrapper<Task>> GetTasks();
		TimeSpan StartTime
		{
			get;
			set;
		}
		bool WaitAllTasks(TimeSpan timeout);
        bool WaitAllTasks(TimeSpan timeout, CancellationToken token);
        bool WaitAllRunningTasks(TimeSpan timeout, CancellationToken token);
        bool IsEmpty {get;}
    }
}
