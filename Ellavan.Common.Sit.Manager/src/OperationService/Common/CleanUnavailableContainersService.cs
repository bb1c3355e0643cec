/*
 * Removes stored data for containers and items that are no longer configured or no longer in a
 * usable state, and deletes their leftover local collect-storage folders. OperationCore reads the
 * container configuration once, gathers every configured item key, and passes both to three phases
 * run in order: storage cleanup, collect-storage and container-session cleanup, and a UI removal
 * call. Each phase decides by ContainerState flags: some predicates need Exist, Enabled, Available
 * and Initialized, others also Started. Most steps catch and log their own exceptions, so one bad
 * entry or folder does not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.IO;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.Manager.Data;
using Ellavan.Common.Sit.OperationService;
using Ellavan.Common.Sit.OperationService.Attempts;
using Ellavan.Common.Sit.OperationService.Keys;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Sessions;
using Ellavan.Common.Sit.Sessions.Catalog;
using Ellavan.Common.Sit.Sessions.CollectorSessions.Extended;
using Ellavan.Common.Sit.Sessions.ContainerSessions.Extended;
using Ellavan.Common.Sit.Sessions.Session.Zero;
using Ellavan.Common.Sit.Status;
using Ellavan.Common.Sit.Storage;
using Ellavan.Common.Sit.UI;

namespace Ellavan.Common.Sit.Manager.OperationService.Common
{
	/// <summary>
	/// Процесс очистки файлов и директорий связанных с недоступными контейнерами
	/// Удаление:
	/// - Файлов и директорий, относящихся к неизвестным контейнерам.
	/// - Файлов и директорий, относящихся к неизвестным ревизиям контейнеров.
	/// - Записей о состоянии недоступных контейнеров.
	/// </summary>
	public partial class CleanUnavailableContainersService : OperationServiceCore
	{
		/// <summary>
		/// Receives exceptions caught by the cleanup steps, so a failure is logged and the run
		/// carries on instead of aborting.
		/// </summary>
		public interface ILog : OperationServiceCore.ILog
		{
			void CleanContainerStorageFailed(ContainerKey containerKey, Exception ex);

			void CleanItemStorageFailed(ItemKey itemKey, Exception ex);

			void CleanOperationsStorageFailed(OperationKey operationKey, Exception ex);

			void CleanSitStatusFailed(Exception ex);

			void CleanStorageFailed(Exception ex);

			void CleanSTSFailed(Exception ex);
		}

		/// <summary>
		/// Maps each configured container to its state flags; a container absent from this map is
		/// treated as gone by every predicate below.
		/// </summary>
		private readonly IProvider<IReadOnlyDictionary<ContainerKey, ContainerState>> containersConfigurationProvider;
		/// <summary>
		/// Returns the configured item keys of one container; OperationCore queries it once per
		/// configured container.
		/// </summary>
		private readonly IProvider<ContainerKey, ICollection<ItemKey>> itemsConfigurationProvider;
		
		private readonly IProvider<ICollectorSessionsExtended> localStorageCollectorSessionsProvider;
		
		private readonly IStorage<OperationKey, Attempt> operationsAttemptStorage;
		private readonly IStorage<ContainerKey, ContainerData> containerDataStorage;
		private readonly IStorage<ItemKey, ItemData> itemDataStorage;
		private readonly IStorage<OperationKey, StatusLevel> operationStatusLevelStorage;
		
		/// <summary>
		/// Decides whether a container operation is still active for the container's current state;
		/// an inactive operation's attempt record is removed.
		/// </summary>
		private readonly Func<OperationKey, ContainerState, bool> isContainerOperationActiveDelegate;
		/// <summary>
		/// Used only by the snapshot lock and unlock helpers, which lock all given snapshots or
		/// none.
		/// </summary>
		private readonly ZeroSessionSnapshotsSynchronizer zeroSessionSnapshotsSynchronizer;
		
		private readonly IUIFacade uiFacade;
		private readonly IPathProvider pathProvider;
		
		private readonly IDirectory directory;

		private readonly ILog log;

		public CleanUnavailableContainersService(
			OperationKey key,
			IProvider<IReadOnlyDictionary<ContainerKey, ContainerState>> containersConfigurationProvider,
			IProvider<ContainerKey, ICollection<ItemKey>> itemsConfigurationProvider,
			IProvider<ICollectorSessionsExtended> localStorageCollectorSessionsProvider,
			IStorage<Attempt> currentAttemptStorage,
			IStorage<OperationKey, Attempt> operationsAttemptStorage,
			IStorage<ContainerKey, ContainerData> containerDataStorage,
			IStorage<ItemKey, ItemData> itemDataStorage,
			IStorage<OperationKey, StatusLevel> operationStatusLevelStorage,
			Func<OperationKey, ContainerState, bool> isContainerOperationActiveDelegate,
			ZeroSessionSnapshotsSynchronizer zeroSessionSnapshotsSynchronizer,
			IUIFacade uiFacade,
			IPathProvider pathProvider,
			IDirectory directory,
			ILog log) : base(log, key, currentAttemptStorage)
		{
			// key and currentAttemptStorage go to the base class without a check here; every other
			// dependency is null-checked, so a missing one fails at construction rather than
			// midway through cleanup.
			this.log = log ?? throw new ArgumentNullException(nameof(log));
			this.directory = directory ?? throw new ArgumentNullException(nameof(directory));
			this.localStorageCollectorSessionsProvider = localStorageCollectorSessionsProvider ?? throw new ArgumentNullException(nameof(localStorageCollectorSessionsProvider));
			this.operationsAttemptStorage = operationsAttemptStorage ?? throw new ArgumentNullException(nameof(operationsAttemptStorage));
			this.containerDataStorage = containerDataStorage ?? throw new ArgumentNullException(nameof(containerDataStorage));
			this.itemDataStorage = itemDataStorage ?? throw new ArgumentNullException(nameof(itemDataStorage));
			this.operationStatusLevelStorage = operationStatusLevelStorage ?? throw new ArgumentNullException(nameof(operationStatusLevelStorage));
			this.isContainerOperationActiveDelegate = isContainerOperationActiveDelegate ?? throw new ArgumentNullException(nameof(isContainerOperationActiveDelegate));
			this.zeroSessionSnapshotsSynchronizer = zeroSessionSnapshotsSynchronizer ?? throw new ArgumentNullException(nameof(zeroSessionSnapshotsSynchronizer));
			this.uiFacade = uiFacade ?? throw new ArgumentNullException(nameof(uiFacade));
			this.containersConfigurationProvider = containersConfigurationProvider ?? throw new ArgumentNullException(nameof(containersConfigurationProvider));
			this.itemsConfigurationProvider = itemsConfigurationProvider ?? throw new ArgumentNullException(nameof(itemsConfigurationProvider));
			this.pathProvider = pathProvider ?? throw new ArgumentNullException(nameof(pathProvider));
		}

		protected override void OperationCore(ICancellationToken cancellationToken)
		{
			// Read once, so all phases judge against the same configuration snapshot even if it
			// changes during the run.
			var configuration = containersConfigurationProvider.Get();

			var itemKeysConfiguration = new List<ItemKey>();

			// Item keys of all containers are flattened into one list; the item predicates test
			// membership in it, so an item whose container is not configured is never found and
			// counts as removable.
			foreach (var key in configuration.Keys.ToCancellableEnumerable(cancellationToken))
			{
				var itemKeys = itemsConfigurationProvider.Get(key);
				itemKeysConfiguration.AddRange(itemKeys);
			}

			// Storages are cleaned first, then collect-storage folders and container sessions,
			// then the UI is updated.
			CleanContainerDependentStorages(configuration, itemKeysConfiguration, cancellationToken);
			CleanStsCorruptedFiles(configuration, itemKeysConfiguration, cancellationToken);
			// Not wrapped in a try block, so an exception here leaves OperationCore, unlike the
			// two earlier phases.
			CleanSitStatusFilesAndRemoveStatuses(configuration, cancellationToken);
		}

		private void CleanContainerDependentStorages(
			IReadOnlyDictionary<ContainerKey, ContainerState> containers,
			ICollection<ItemKey> itemKeys,
			ICancellationToken cancellationToken)
		{
			CleanItemStorages(itemDataStorage, containers, itemKeys, cancellationToken);
			CleanContainerStorages(containerDataStorage, containers, cancellationToken);
			// Attempts use the active-operation delegate and, for items, the five-flag started
			// check, while status levels use the four-flag ready check. An item operation in a
			// container that is initialized but not started therefore loses its attempt record but
			// keeps its status level.
			CleanOperationStorages(operationsAttemptStorage, containers, itemKeys, IsContainerOperationInactive, IsItemOperationInactive, cancellationToken);
			// The lambda adapts the ContainerOperationKey signature to the ready check, which
			// needs only the container key.
			CleanOperationStorages(
				operationStatusLevelStorage,
				containers,
				itemKeys,
				(currentContainers, operationKey) => IsContainerReadyStatusRemoved(currentContainers, operationKey.ContainerKey),
				IsItemReadyStatusRemoved,
				cancellationToken);
		}

		private void CleanStsCorruptedFiles(IReadOnlyDictionary<ContainerKey, ContainerState> containers, ICollection<ItemKey> itemKeys, ICancellationToken cancellationToken)
		{
			CleanSTSUnhandledSTSRoots(containers, itemKeys, cancellationToken);
			CleanSTSCorruptedContainerStates(containers, itemKeys, cancellationToken);
		}

		private void CleanSTSCorruptedContainerStates(IReadOnlyDictionary<ContainerKey, ContainerState> containers, ICollection<ItemKey> itemKeys, ICancellationToken cancellationToken)
		{
			try
			{
				var collectorSessions = localStorageCollectorSessionsProvider.Get();

				// The cast exposes the per-container session catalog so each container's sessions
				// can be checked against the configuration.
				foreach (var containerSessions in ((ICatalog<ContainerKey, IContainerSessionsExtended>)collectorSessions).Items)
				{
					// The not-exist check must come first: a missing container also counts as not
					// ready, and the continue keeps it from being cleaned a second time with the
					// other flag value.
					if (IsContainerNotExist(containers, itemKeys, containerSessions.Key))
					{
						TryCleanCorruptedSTSContainerState(collectorSessions, containerSessions.Value, containerSessions.Key, false);
						continue;
					}

					// Reached only for containers that exist but lack Enabled, Available or
					// Initialized.
					if (IsContainerNotReady(containers, containerSessions.Key))
					{
						TryCleanCorruptedSTSContainerState(collectorSessions, containerSessions.Value, containerSessions.Key, true);
					}
				}
			}
			catch (Exception ex)
			{
				// One exception ends the whole loop, so the remaining containers are left for a
				// later run.
				log.CleanSTSFailed(ex);
			}
		}

		/// <summary>
		/// Locks snapshots in order and stops at the first refusal; an empty collection yields true
		/// with nothing locked.
		/// </summary>
		private bool TryLockZeroSessionSnapshotsForCleanup(ICollection<ZeroSessionSnapshotKey> zeroSessionSnapshotKeys)
		{
			var lockResult = true;
			var lockedSnapshots = new List<ZeroSessionSnapshotKey>();

			foreach (var snapshotKey in zeroSessionSnapshotKeys)
			{
				if (!zeroSessionSnapshotsSynchronizer.TryLockSnapshotForRemoving(snapshotKey))
				{
					lockResult = false;
					break;
				}

				lockedSnapshots.Add(snapshotKey);
			}

			// Rolls back the locks already taken, so on false no snapshot from this call stays
			// locked.
			if (!lockResult)
			{
				UnlockZeroSessionSnapshots(lockedSnapshots);
				return false;
			}
			
			return true;
		}

		private void UnlockZeroSessionSnapshots(ICollection<ZeroSessionSnapshotKey> zeroSessionSnapshotKeys)
		{
			foreach (var snapshotKey in zeroSessionSnapshotKeys)
			{
				zeroSessionSnapshotsSynchronizer.UnlockSnapshotAfterRemoving(snapshotKey);
			}
		}
		
		private void CleanSTSUnhandledSTSRoots(IReadOnlyDictionary<ContainerKey, ContainerState> containers, ICollection<ItemKey> itemKeys, ICancellationToken cancellationToken)
		{
			try
			{
				var directoryPath = pathProvider.GetLocalCollectStorageFolderPath();
				
				// With no collect-storage folder there is nothing to delete.
				if (!directory.Exists(directoryPath))
				{
					return;
				}

				foreach (var path in directory.GetDirectories(directoryPath).ToCancellableEnumerable(cancellationToken))
				{
					var itemId = path;
					// Only subfolders whose last path segment parses as a Guid are considered; any
					// other folder is left untouched.
					if (Guid.TryParse(new System.IO.DirectoryInfo(itemId).Name, out var revision) == false)
					{
						continue;
					}

					// Null when no configured item has this id; IsSTSObsolete treats null as
					// obsolete, so such a folder is deleted recursively.
					var itemKey = itemKeys.FirstOrDefault(key => key.Id.Equals(revision));

					if (IsSTSObsolete(containers, itemKeys, itemKey))
					{
						directory.Delete(itemId, true);
					}
				}
			}
			catch (Exception ex)
			{
				log.CleanSTSFailed(ex);
			}
		}

		private void CleanSitStatusFilesAndRemoveStatuses(IReadOnlyDictionary<ContainerKey, ContainerState> containers, ICancellationToken cancellationToken)
		{
			// Passes the key of every configured container, whatever its state flags.
			var containersToDisable = containers
				.Select(container => container.Key)
				.ToList();

			uiFacade.RemoveUnavailableContainers(containersToDisable, cancellationToken);
		}

		/// <summary>
		/// True unless the container is configured with all five flags Exist, Enabled, Available,
		/// Initialized and Started. For example, Exist|Enabled|Available|Initialized without
		/// Started gives true, so its container data is removed.
		/// </summary>
		private bool IsContainerNotStarted(IReadOnlyDictionary<ContainerKey, ContainerState> containers, ContainerKey containerKey)
		{
			if (!containers.ContainsKey(containerKey))
			{
				return true;
			}

			var containerState = containers[containerKey];

			return !(containerState.HasFlag(ContainerState.Exist)
			         && containerState.HasFlag(ContainerState.Enabled)
			         && containerState.HasFlag(ContainerState.Available)
			         && containerState.HasFlag(ContainerState.Initialized)
			         && containerState.HasFlag(ContainerState.Started));
		}

		/// <summary>
		/// An operation of an unconfigured container is always inactive; otherwise the injected
		/// delegate decides from the state.
		/// </summary>
		private bool IsContainerOperationInactive(IReadOnlyDictionary<ContainerKey, ContainerState> containers, ContainerOperationKey operationKey)
		{
			if (!containers.ContainsKey(operationKey.ContainerKey))
			{
				return true;
			}

			var containerState = containers[operationKey.ContainerKey];
			
			return !isContainerOperationActiveDelegate(operationKey, containerState);
		}

		/// <summary>
		/// An item is removable when it is missing from the configured item list or its container
		/// is not fully started.
		/// </summary>
		private bool IsItemNotStarted(IReadOnlyDictionary<ContainerKey, ContainerState> containers, ICollection<ItemKey> items, ItemKey itemKey)
		{
			if (!items.Contains(itemKey))
			{
				return true;
			}

			return IsContainerNotStarted(containers, itemKey.Container);
		}

		/// <summary>
		/// Same as the started check but without Started, so a container that is initialized but
		/// not started keeps its status levels.
		/// </summary>
		private bool IsContainerReadyStatusRemoved(IReadOnlyDictionary<ContainerKey, ContainerState> containers, ContainerKey containerKey)
		{
			if (!containers.ContainsKey(containerKey))
			{
				return true;
			}

			var state = containers[containerKey];
			
			return !(state.HasFlag(ContainerState.Exist)
			        && state.HasFlag(ContainerState.Enabled)
			        && state.HasFlag(ContainerState.Available)
			        && state.HasFlag(ContainerState.Initialized));
		}

		private bool IsItemKeyReadyStatusRemoved(IReadOnlyDictionary<ContainerKey, ContainerState> containers, ICollection<ItemKey> items, ItemKey itemKey)
		{
			// A null key counts as removed rather than throwing on the list lookup.
			if (itemKey == null || !items.Contains(itemKey))
			{
				return true;
			}

			return IsContainerReadyStatusRemoved(containers, itemKey.Container);
		}

		/// <summary>
		/// Obsolete when the item is unknown, its container is unconfigured, or the container lacks
		/// any of the five flags.
		/// </summary>
		private bool IsSTSObsolete(IReadOnlyDictionary<ContainerKey, ContainerState> containers, ICollection<ItemKey> itemKeys, ItemKey itemKey)
		{
			if (itemKey == null || !containers.ContainsKey(itemKey.Container) || !itemKeys.Contains(itemKey))
			{
				return true;
			}
			
			// Masking with the five flags and comparing to the full mask is true when any one is
			// missing. For example, a state of Exist|Enabled|Initialized|Available masks to a
			// value without Started, which differs from the full mask, so the folder is deleted.
			return (containers[itemKey.Container] & (ContainerState.Exist | ContainerState.Enabled | ContainerState.Initialized | ContainerState.Available | ContainerState.Started)) != (ContainerState.Exist | ContainerState.Enabled | ContainerState.Initialized | ContainerState.Available | ContainerState.Started);
		}

		private bool IsContainerNotReady(IReadOnlyDictionary<ContainerKey, ContainerState> containers, ContainerKey containerKey)
		{
			if (!containers.ContainsKey(containerKey))
			{
				return true;
			}

			var containerState = containers[containerKey];

			return !(containerState.HasFlag(ContainerState.Exist)
			         && containerState.HasFlag(ContainerState.Enabled)
			         && containerState.HasFlag(ContainerState.Available)
			         && containerState.HasFlag(ContainerState.Initialized));
		}

		/// <summary>
		/// Only the Exist flag is consulted; a configured container that lacks just Enabled or
		/// Initialized counts as existing.
		/// </summary>
		private bool IsContainerNotExist(IReadOnlyDictionary<ContainerKey, ContainerState> containers, ICollection<ItemKey> itemKeys, ContainerKey containerKey)
		{
			if (!containers.ContainsKey(containerKey))
			{
				return true;
			}

			return !containers[containerKey].HasFlag(ContainerState.Exist);
		}

		private bool IsItemOperationInactive(IReadOnlyDictionary<ContainerKey, ContainerState> containers, ICollection<ItemKey> items, ItemOperationKey operationKey)
		{
			return IsItemNotStarted(containers, items, operationKey.ItemKey);
		}

		private bool IsItemReadyStatusRemoved(IReadOnlyDictionary<ContainerKey, ContainerState> containers, ICollection<ItemKey> items, ItemOperationKey operationKey)
		{
			return IsItemKeyReadyStatusRemoved(containers, items, operationKey.ItemKey);
		}

		/// <summary>
		/// Shared by the attempt and status-level storages; the two predicates decide removal for
		/// container and item operation keys respectively.
		/// </summary>
		private void CleanOperationStorages<T>(
			IStorage<OperationKey, T> operationsStorage,
			IReadOnlyDictionary<ContainerKey, ContainerState> containers,
			ICollection<ItemKey> items,
			Func<IReadOnlyDictionary<ContainerKey, ContainerState>, ContainerOperationKey, bool> isContainerOperationInactiveDelegate,
			Func<IReadOnlyDictionary<ContainerKey, ContainerState>, ICollection<ItemKey>, ItemOperationKey, bool> isItemOperationInactiveDelegate,
			ICancellationToken cancellationToken)
		{
			try
			{
				foreach (var keyValuePair in operationsStorage.GetCurrentState().ToCancellableEnumerable(cancellationToken))
				{
					try
					{
						var operationKey = keyValuePair.Key;
						// Keys of any other operation type match no case and are left in the
						// storage.
						switch (operationKey)
						{
							case ContainerOperationKey containerOperationKey:
							{
								if (isContainerOperationInactiveDelegate(containers, containerOperationKey))
								{
									operationsStorage.Remove(containerOperationKey);
								}

								break;
							}

							// The when guard makes item keys that are still active match no case,
							// so they are kept.
							case ItemOperationKey itemOperationKey when isItemOperationInactiveDelegate(
								containers,
								items,
								itemOperationKey):
							{
								operationsStorage.Remove(itemOperationKey);
								break;
							}
						}
					}
					catch (Exception ex)
					{
						log.CleanOperationsStorageFailed(keyValuePair.Key, ex);
					}
				}
			}
			catch (Exception ex)
			{
				log.CleanStorageFailed(ex);
			}
		}

		private void CleanItemStorages(IStorage<ItemKey, ItemData> itemDataStorage, IReadOnlyDictionary<ContainerKey, ContainerState> containers, ICollection<ItemKey> items, ICancellationToken cancellationToken)
		{
			try
			{
				// The predicate is applied to each pair as the enumeration proceeds, and removal
				// happens per key inside the loop.
				foreach (var itemKey in itemDataStorage.GetCurrentState()
					.Where(pair => IsItemNotStarted(containers, items, pair.Key)).Select(pair => pair.Key).ToCancellableEnumerable(cancellationToken))
				{
					try
					{
						itemDataStorage.Remove(itemKey);
					}
					catch (Exception ex)
					{
						log.CleanItemStorageFailed(itemKey, ex);
					}
				}
			}
			catch (Exception ex)
			{
				log.CleanStorageFailed(ex);
			}
		}

		private void CleanContainerStorages(IStorage<ContainerKey, ContainerData> containerDataStorage, IReadOnlyDictionary<ContainerKey, ContainerState> containers, ICancellationToken cancellationToken)
		{
			try
			{
				// Container data is removed unless the container is configured and fully started,
				// using the same five-flag check as item data.
				foreach (var containerKey in containerDataStorage.GetCurrentState()
					.Where(pair => IsContainerNotStarted(containers, pair.Key)).Select(keyValuePair => keyValuePair.Key).ToCancellableEnumerable(cancellationToken))
				{
					try
					{
						containerDataStorage.Remove(containerKey);
					}
					catch (Exception ex)
					{
						log.CleanContainerStorageFailed(containerKey, ex);
					}
				}
			}
			catch (Exception ex)
			{
				log.CleanStorageFailed(ex);
			}
		}
	}
}
