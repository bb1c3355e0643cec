/*
 * Carries the inputs and outputs of one data-collection run. The parameters are an immutable
 * bundle of the collection delegate, the synchronization delegate, two health-provider factories,
 * a wait-timeout supplier, a caller context and two flags. The result holds the set of reported
 * log levels and whether the run was canceled. The manager reads the bundle each time it runs a
 * task and passes the result to its finish event.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common.Core.Logging;

namespace Ellavan.Spa.Common.Core.Tasks
{
	public class DefaultDataCollectionTaskParameters<TContext>
	{
		private readonly DefaultDataCollectionTaskAction<TContext>	task;
		private readonly SynchronizationTaskAction					syncTask;
		private readonly Func<TimeSpan>								syncTaskWaitTimeout;
		private readonly ICreationPolicy<HealthProviderProxy>		taskHealthProviderFactory;
		private readonly ICreationPolicy<HealthProviderProxy>		syncTaskHealthProviderFactory;
		private readonly TContext									context;
		private readonly bool										isForce;
		private readonly bool										isSummaryReport;
		/// <summary>
		/// Rejects null for the two delegates and the two factories; the timeout supplier and the
		/// context are stored without checks, and the manager invokes the supplier on every run.
		/// </summary>
		public DefaultDataCollectionTaskParameters(DefaultDataCollectionTaskAction<TContext> task, SynchronizationTaskAction syncTask,
			ICreationPolicy<HealthProviderProxy> taskHealthProviderFactory, ICreationPolicy<HealthProviderProxy> syncTaskHealthProviderFactory,
			Func<TimeSpan> syncTaskWaitTimeout, TContext context, bool isForce, bool isSummaryReport)
		{
			if (task == null)
			{
				throw new ArgumentNullException("task");
			}

			if (syncTask == null)
			{
				throw new ArgumentNullException("syncTask");
			}

			if (taskHealthProviderFactory == null)
			{
				throw new ArgumentNullException("taskHealthProviderFactory");
			}

			if (syncTaskHealthProviderFactory == null)
			{
				throw new ArgumentNullException("syncTaskHealthProviderFactory");
			}

			this.task = task;
			this.syncTask = syncTask;
			this.syncTaskWaitTimeout = syncTaskWaitTimeout;			
			this.context = context;
			this.taskHealthProviderFactory = taskHealthProviderFactory;
			this.syncTaskHealthProviderFactory = syncTaskHealthProviderFactory;
			this.isForce = isForce;
			this.isSummaryReport = isSummaryReport;
		}		

		public DefaultDataCollectionTaskAction<TContext>	Task
		{
			get { return task; }
		}	

		public SynchronizationTaskAction					SyncTask
		{
			get { return syncTask; }
		}

		/// <summary>
		/// A function rather than a fixed value, so the timeout is read anew each time a run
		/// starts.
		/// </summary>
		public Func<TimeSpan>								SynchronizationTaskWaitTimeout
		{
			get { return syncTaskWaitTimeout; }
		}

		public ICreationPolicy<HealthProviderProxy>			TaskHealthProviderFactory
		{
			get { return taskHealthProviderFactory; }
		}

		public ICreationPolicy<HealthProviderProxy>			SyncTaskHealthProviderFactory
		{
			get { return syncTaskHealthProviderFactory; }
		}

		public TContext									Context
		{
			get { return context; }
		}

		public bool											IsForce
		{
			get { return isForce; }
		}

		public bool										IsSummaryReport
		{
			get { return isSummaryReport; }

		}
	}    

	public class DefaultDataCollectionTaskResult
	{
		/// <summary>
		/// The log-level set starts empty for callers to fill; being a set, adding the same level
		/// twice keeps a single entry.
		/// </summary>
		public DefaultDataCollectionTaskResult(bool isCanceled)
		{
			ReportedLogLevels = new HashSet<LogEventLevel>();
			IsCanceled = isCanceled;
		}

		public HashSet<LogEventLevel> ReportedLogLevels { get; private set; }
		public bool IsCanceled { get; private set; }
	}
}
