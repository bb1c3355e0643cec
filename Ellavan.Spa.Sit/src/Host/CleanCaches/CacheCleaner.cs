/*
 * Prunes two caches in a fixed order: it refreshes the impersonation cache, then drops
 * collection-data entries for containers that no longer appear in the current container
 * configuration. Each step reports Succeeded or Warning to the status registrator under its own
 * TaskContext key. An ordinary failure in the first step becomes a warning and does not stop the
 * second. OperationCanceledException is rethrown from both steps so cancellation ends the task
 * instead of being logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Impersonation;
using Ellavan.Spa.Common.Sit.Config;
using Ellavan.Spa.Common.Sit.Task.Container;
using Ellavan.Spa.Common.Sit.Task.Status;

namespace Ellavan.Spa.Sit.Host.CleanCaches
{
	internal class CacheCleaner
	{
		private readonly CancellationToken cancellationToken;

		private readonly ImpersonationCache impersonationCache;
		private readonly IStatusRegistrator statusRegistrator;
		private readonly Dictionary<Guid, ContainerConfiguration> containersConfiguration;
		private readonly PersistentDictionary<Guid, CollectionData> collectionDataMap;

		public CacheCleaner(
			Dictionary<Guid, ContainerConfiguration> containersConfiguration,
			ImpersonationCache impersonationCache,
			PersistentDictionary<Guid, CollectionData> collectionDataMap,
			IStatusRegistrator statusRegistrator,
			CancellationToken cancellationToken
		)
		{
			this.impersonationCache = Throw.IfNullElseReturn(impersonationCache, nameof(impersonationCache));
			this.containersConfiguration = Throw.IfNullElseReturn(containersConfiguration, nameof(containersConfiguration));
			this.collectionDataMap = Throw.IfNullElseReturn(collectionDataMap, nameof(collectionDataMap));
			this.statusRegistrator = Throw.IfNullElseReturn(statusRegistrator, nameof(statusRegistrator));
			this.cancellationToken = cancellationToken;
		}

		/// <summary>
		/// Both steps run in sequence on every call; the wrappers below keep an ordinary failure in
		/// the first step from skipping the second.
		/// </summary>
		public void CleanCaches()
		{
			CleanImpersonationCache();
			CleanCollectionData();
		}

		private void CleanImpersonationCache()
		{
			try
			{
				impersonationCache.Refresh();
				statusRegistrator.AddCommonSucceeded(TaskContext.CleanImpesonationCache);
			}
			catch (OperationCanceledException)
			{
				// Rethrown before the general catch so cancellation is not downgraded to a
				// warning.
				throw;
			}
			catch (Exception ex)
			{
				// Any other failure is recorded against this step only, and CleanCollectionData
				// still runs afterwards.
				statusRegistrator.AddCommonWarning(TaskContext.CleanImpesonationCache, ex);
			}
		}

		private void CleanCollectionData()
		{
			try
			{
				Clean();
				statusRegistrator.AddCommonSucceeded(TaskContext.CleanCollectionDataCache);
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception ex)
			{
				statusRegistrator.AddCommonWarning(TaskContext.CleanCollectionDataCache, ex);
			}
		}

		private void Clean()
		{
			// The AutoLock on the dictionary is held across the key comparison, the removals and
			// the save, so all three see the same contents.
			using (new AutoLock(collectionDataMap))
			{
				// ToList fixes the key set before anything is removed, so the loop does not
				// enumerate Keys while changing them. Example: stored keys {A, B, C} with
				// configured {A, C} give [B], and only B is removed.
				List<Guid> containersToRemove = collectionDataMap.Keys.Except(containersConfiguration.Keys).ToList();
				foreach (Guid container in containersToRemove)
					collectionDataMap.Remove(container);

				// Save runs only when at least one entry was removed. Cancellation is checked just
				// before saving, so a cancelled run may already have removed entries in memory
				// without writing them.
				if (containersToRemove.Any())
				{
					cancellationToken.ThrowIfCancellationRequested();
					collectionDataMap.Save();
				}
			}
		}
	}
}
