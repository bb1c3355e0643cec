/*
 * Runs collection while holding the container task-manager lock, either in the single container
 * named by the arguments or in every container in the map. TaskAction catches every exception,
 * including cancellation, a malformed Guid, an unknown container and the aggregated per-container
 * failures. Each such exception becomes a Failed status under HostTask.Collect and does not
 * propagate. Containers that did collect are still listed in the report even when the overall
 * status is Failed.
 */
using System;
using System.Collections.Generic;
using Common.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Sit;
using Ellavan.Spa.Common.Sit.Task;
using Ellavan.Spa.Common.Sit.Task.Container;
using Ellavan.Spa.Common.Sit.Task.Status;

namespace Ellavan.Spa.Sit.Host.Collect
{
	internal class Task : FullTask<Arguments, Report>
	{
		private static readonly ILog log =
			LogManager.GetCurrentClassLogger();

		protected override void TaskAction(
			Arguments arguments,
			ref Report report,
			IStatusRegistrator statusRegistrator,
			CancellationToken cancellationToken
		)
		{
			HostTask hostTask = HostTask.Collect;
			
			try
			{
				DoAction(arguments, report, cancellationToken);
				statusRegistrator.AddCommonSucceeded(hostTask.ToString());
			}
			catch (Exception ex)
			{
				statusRegistrator.AddCommonFailed(hostTask.ToString(), ex);
			}
		}

		private void DoAction(Arguments arguments, Report report, CancellationToken cancellationToken)
		{
			// Container and item are copied first, so the report reflects the request even when
			// collection fails.
			report.Container = arguments.Container;
			report.Item = arguments.Item;

			using (new AutoLock(arguments.ContainerTaskManagerLockPolicy))
			{
				if (!string.IsNullOrEmpty(arguments.Container))
				{
					// A malformed string makes the Guid constructor throw FormatException, which
					// TaskAction records as Failed.
					var container = new Guid(arguments.Container);
					CollectInContainer(arguments, container, report);
				}
				else
					CollectInAllContainers(arguments, report);
			}
		}

		private void CollectInAllContainers(Arguments arguments, Report report)
		{
			var aggregatedEx = new List<Exception>();
			var containerTaskManager = default(KeyValuePair<Guid, IContainerBackgroundTaskManager>);

			// A failing container does not stop the loop; every manager is tried once.
			foreach (var kvp in arguments.ContainerTaskManagerMap)

				try
				{
					containerTaskManager = kvp;
					// The all-containers path always passes a null item, whatever Arguments.Item
					// holds.
					containerTaskManager.Value.Collect(null);
					report.SucceededContainers.Add(containerTaskManager.Key);
				}
				catch (Exception ex)
				{
					aggregatedEx.Add(ex);
				}

			// The failures are thrown together after the loop, and ids already added to
			// SucceededContainers remain in the report.
			if (aggregatedEx.Count > 0)
				throw new System.AggregateException(aggregatedEx);
		}

		private void CollectInContainer(Arguments arguments, Guid container, Report report)
		{
			var containerTaskManager = arguments.ContainerTaskManagerMap.TryGetValue(container);
			// An id missing from the map becomes an ArgumentException that names the id.
			if (containerTaskManager == null)
				throw new ArgumentException(string.Format(
					"ContainerBackgroundTask with id '{0}' not found.",
					container
				));

			containerTaskManager.Collect(arguments.Item);
			report.SucceededContainers.Add(container);
		}
	}
}
