/*
 * Removes collector sessions whose container no longer appears in the configuration, then passes
 * the configured container ids to the facade's ClearContainers. Cancellation is checked before
 * each deletion. A failed deletion is logged as a warning for that container only, and the loop
 * moves on to the others. Only successful deletions are added to DeletedContainers, which the task
 * copies into its report after Clean returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Sit;
using Ellavan.Spa.Common.Sit.Catalog.CollectorSessions;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Deprecated;
// The Deprecated adapter of the same name is visible here too; the configuration class is meant.
using ContainerConfiguration = Ellavan.Spa.Common.Sit.Config.ContainerConfiguration;
using Ellavan.Spa.Common.Sit.Task.Status;

namespace Ellavan.Spa.Sit.Host.CleanSessions
{
	internal class Cleaner
	{
		private readonly Dictionary<Guid, ContainerConfiguration> containersConfiguration;
		private readonly CancellationToken cancellationToken;

		private readonly IStatusRegistrator statusRegistrator;
		private readonly ICollectorSessions collectorSessions;

		private readonly StateInTimeUIManagerFacade uIManagerFacade;

		private readonly List<Guid> deletedContainers;

		public Cleaner(
				StateInTimeUIManagerFacade uIManagerFacade,
				Dictionary<Guid, ContainerConfiguration> containersConfiguration,
				ICollectorSessions collectorSessions,
				IStatusRegistrator statusRegistrator,
				CancellationToken cancellationToken
			) : this()
		{
			if (uIManagerFacade == null)
				throw new ArgumentNullException(nameof(uIManagerFacade));

			if (containersConfiguration == null)
				throw new ArgumentNullException(nameof(containersConfiguration));

			if (collectorSessions == null)
				throw new ArgumentNullException(nameof(collectorSessions));

			if (statusRegistrator == null)
				throw new ArgumentNullException(nameof(statusRegistrator));

			this.uIManagerFacade = uIManagerFacade;
			this.containersConfiguration = containersConfiguration;
			this.collectorSessions = collectorSessions;
			this.statusRegistrator = statusRegistrator;
			this.cancellationToken = cancellationToken;
		}

		private Cleaner()
		{
			deletedContainers = new List<Guid>();
		}

		public List<Guid> DeletedContainers
		{
			get { return deletedContainers; }
		}

		public void Clean()
		{
			CleanCollectorSessions();
			CleanContainersData();
		}

		private void CleanCollectorSessions()
		{
			foreach (var containerId in GetContainersToConfiguratorClean())
			{
				// This check sits outside the try, so cancellation escapes the loop instead of
				// being caught below as a per-container warning.
				cancellationToken.ThrowIfCancellationRequested();
				try
				{
					collectorSessions.Delete(containerId);
					// The id is recorded only after Delete returns, so the list holds exactly the
					// deletions that completed.
					DeletedContainers.Add(containerId);
					statusRegistrator.AddContainerSucceeded(TaskContext.CleanStorage, containerId);
				}
				catch (Exception ex)
				{
					// Any exception from Delete or from the success bookkeeping ends up here, and
					// the remaining containers are still processed.
					statusRegistrator.AddContainerWarning(TaskContext.CleanStorage, containerId, ex);
				}
			}
		}

		private void CleanContainersData()
		{
			// Passes the ids that are still configured, not the ones that were just deleted.
			uIManagerFacade.ClearContainers(containersConfiguration.Keys);
		}

		/// <summary>
		/// Lazy query over the session keys. Example: sessions for {A, B} with configuration {A}
		/// yield only B.
		/// </summary>
		private IEnumerable<Guid> GetContainersToConfiguratorClean()
		{
			return
				from containerId in collectorSessions.Items.Keys
				where !containersConfiguration.ContainsKey(containerId)
				select containerId;
		}
	}
}
