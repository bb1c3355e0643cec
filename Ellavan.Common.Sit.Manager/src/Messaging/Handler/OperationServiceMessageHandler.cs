/*
 * Reacts to operation service completion messages and to services being added or removed by
 * forcing follow-up operations at common, container or item scope. Together these form chains such
 * as AccountsSearchSynchronization, then AccountsSynchronization, then ContainerSynchronize on all
 * containers, then ItemSynchronize on that container's items. A message that does not close a
 * known chain step falls through to ProcessNonOperationServiceMessage, which handles explicit
 * force and start-collection messages. Adding or removing a service also updates the retention
 * count caching provider for that key and tells the initial state handler about synchronization
 * services. ServicesComparer orders operation keys by a fixed priority table.
 */
namespace Ellavan.Common.Sit.Manager.Messaging.Handler
{
	using Ellavan.Common.Sit;
	using Ellavan.Common.Sit.OperationService;
	using Ellavan.Common.Sit.OperationService.Keys;
	using Ellavan.Common.Sit.OperationService.Messaging;
	using Ellavan.Common.Sit.Provider.Proxy;
	using Ellavan.Common.Sit.Tracer;
	using System;
	using System.Collections.Generic;

	public class OperationServiceMessageHandler : OperationServiceMessageHandlerBase
	{
		/// <summary>
		/// Orders operation keys by the priority of their operation name, lowest first; names
		/// missing from the table get int.MaxValue and so sort after every listed name.
		/// </summary>
		internal class ServicesComparer : IComparer<OperationKey>
		{
			private static readonly ServicesComparer instance = new ServicesComparer();

			/// <summary>
			/// Lower numbers come first; equal numbers compare as equal, so their relative order is
			/// left to the caller.
			/// </summary>
			private static readonly Dictionary<string, int> priorities = new Dictionary<string, int>()
			{
				{ "AccountsSynchronization", 0 },
				{ "ContainerSynchronize", 0 },
				{ "ItemSynchronize", 0 },
				{ "CollectCompleteCommonDataCallBack", 1 },
				{ "ComputeOperationTimeSpans", 1 },
				{ "ConfigurationConsistency", 1 },
				{ "CommonDataCleanup", 1 },
				{ "CommonSynchronizeUIState", 1 },
				{ "ContainerSynchronizationCallBack", 1 },
				{ "AccountsSearchSynchronization", 2 },
				{ "ContainerConfigurationSynchronize", 101 },
				{ "ContainerStateCheck", 101 },
				{ "ContainerRetentionCountReset", 101 },
				{ "ContainerSessionsCleanup", 101 },
				{ "ContainerSessionsUpload", 101 },
				{ "ContainerStatusUpdate", 102 },
				{ "ContainerSynchronizeUIState", 102 },
				{ "CollectCompleteContainerDataCallBack", 102 },
				{ "ComputeContainerOperationTimeSpans", 102 },
				{ "ZeroSessionUploadStateChanged", 102 },
				{ "ContainerDataAggregation", 103 },
				{ "ContainerContentRetentionCountChanged", 104 },
				{ "ContainerContentProcessing", 104 },
				{ "SerializationItemSynchronize", 201 },
				{ "ConfigurationItemSynchronize", 201 },
				{ "ItemCollection", 202 },
				{ "ItemSessionUpload", 203 }
			};

			public static ServicesComparer Instance
			{
				get
				{
					return OperationServiceMessageHandler.ServicesComparer.instance;
				}
			}

			/// <summary>
			/// Subtracts the two priorities, so the sign gives the order. For example,
			/// ContainerSynchronize (0) against ItemCollection (202) gives -202, so
			/// ContainerSynchronize comes first. An unlisted name against ContainerSynchronize
			/// gives int.MaxValue - 0, which is positive. Because every table value is zero or
			/// more, the difference stays within int range, and two unlisted names compare as 0.
			/// </summary>
			public int Compare(OperationKey x, OperationKey y)
			{
				return OperationServiceMessageHandler.ServicesComparer.priorities.GetValueOrDefault<string, int>(x.OperationName, 2147483647) - OperationServiceMessageHandler.ServicesComparer.priorities.GetValueOrDefault<string, int>(y.OperationName, 2147483647);
			}
		}

		/// <summary>
		/// Told when the ContainerSynchronize and ContainerSynchronizeUIState services are created
		/// and executed, and when the common account synchronization has run.
		/// </summary>
		private InitialContainersServicesStateHandler initialContainersServicesStateHandler;

		/// <summary>
		/// Retention counts keyed by operation key; entries are touched when a service is added and
		/// cleared when it is removed.
		/// </summary>
		private CachingProviderProxy<OperationKey, int> retentionCountCachingProvider;

		public OperationServiceMessageHandler(ITracer tracer, InitialContainersServicesStateHandler initialContainersServicesStateHandler, CachingProviderProxy<OperationKey, int> retentionCountCachingProvider) : base(tracer)
		{
			if (initialContainersServicesStateHandler == null)
			{
				throw new ArgumentNullException("initialContainersServicesStateHandler");
			}
			this.initialContainersServicesStateHandler = initialContainersServicesStateHandler;
			if (retentionCountCachingProvider == null)
			{
				throw new ArgumentNullException("containerContentRetentionCountProvider");
			}
			this.retentionCountCachingProvider = retentionCountCachingProvider;
		}

		/// <summary>
		/// A null key yields a null name, so the message goes straight to the generic handler. For
		/// the two account operations, a non-success message also falls through to that handler.
		/// </summary>
		protected override void ProcessCommonOperationServiceMessage(CommonOperationKey commonOperationKey, Message message)
		{
			string operationName = (commonOperationKey != null ? commonOperationKey.OperationName : null);
			if (operationName == "AccountsSearchSynchronization")
			{
				// A successful account search re-runs account synchronization and the
				// configuration consistency check.
				if (message.IsSuccededOperationMessage())
				{
					base.ForceCommonIfRegistered("AccountsSynchronization");
					base.ForceCommonIfRegistered("ConfigurationConsistency");
					return;
				}
			}
			else if (operationName == "AccountsSynchronization")
			{
				// Successful account synchronization starts the next stage of the chain on every
				// container. The handler is notified only after those forces have been issued.
				if (message.IsSuccededOperationMessage())
				{
					base.ForceAllContainers("ContainerSynchronize");
					this.initialContainersServicesStateHandler.NotifyCommonSynchronizationServiceHasBeenExecuted();
					return;
				}
			}
			this.ProcessNonOperationServiceMessage(message);
		}

		protected override void ProcessCommonServiceAdded(CommonOperationKey commonOperationKey)
		{
			this.TryAddToCachingProvider(commonOperationKey);
		}

		protected override void ProcessCommonServiceRemoved(CommonOperationKey commonOperationKey)
		{
			this.TryRemoveFromCachingProvider(commonOperationKey);
		}

		/// <summary>
		/// Each named branch returns once it has acted. A status that none of its checks matches,
		/// such as a message that is neither failed, aborted nor succeeded, falls through to the
		/// generic handler.
		/// </summary>
		protected override void ProcessContainerOperationServiceMessage(ContainerOperationKey containerOperationKey, Message message)
		{
			string operationName = (containerOperationKey != null ? containerOperationKey.OperationName : null);
			if (operationName == "ContainerContentRetentionCountChanged")
			{
				// A failed or aborted retention count change resets that container's retention
				// count instead of running the data callbacks.
				if (message.IsFailedOperationMessage() || message.IsAbortedOperationMessage())
				{
					base.ForceContainerIfRegistered("ContainerRetentionCountReset", containerOperationKey.ContainerKey);
					return;
				}
				if (message.IsSuccededOperationMessage())
				{
					base.ForceContainerIfRegistered("CollectCompleteContainerDataCallBack", containerOperationKey.ContainerKey);
					base.ForceContainerIfRegistered("ZeroSessionUploadStateChanged", containerOperationKey.ContainerKey);
					base.ForceContainerIfRegistered("ComputeContainerOperationTimeSpans", containerOperationKey.ContainerKey);
					base.ForceContainerIfRegistered("ContainerSynchronizeUIState", containerOperationKey.ContainerKey);
					return;
				}
			}
			else if (operationName == "ContainerContentProcessing")
			{
				// On failure or abort, only the common-scope callback is forced and container
				// aggregation is skipped.
				if (message.IsFailedOperationMessage() || message.IsAbortedOperationMessage())
				{
					base.ForceCommonIfRegistered("CollectCompleteCommonDataCallBack");
					return;
				}
				if (message.IsSuccededOperationMessage())
				{
					base.ForceContainerIfRegistered("CollectCompleteContainerDataCallBack", containerOperationKey.ContainerKey);
					base.ForceContainerIfRegistered("ZeroSessionUploadStateChanged", containerOperationKey.ContainerKey);
					base.ForceContainerIfRegistered("ComputeContainerOperationTimeSpans", containerOperationKey.ContainerKey);
					base.ForceContainerIfRegistered("ContainerDataAggregation", containerOperationKey.ContainerKey);
					return;
				}
			}
			else if (operationName == "ContainerDataAggregation")
			{
				// After failed or aborted aggregation, common-level collection and time span work
				// still run.
				if (message.IsFailedOperationMessage() || message.IsAbortedOperationMessage())
				{
					base.ForceCommonIfRegistered("CollectCompleteCommonDataCallBack");
					base.ForceCommonIfRegistered("ComputeOperationTimeSpans");
					return;
				}
				if (message.IsSuccededOperationMessage())
				{
					base.ForceContainerIfRegistered("ContainerSynchronizeUIState", containerOperationKey.ContainerKey);
					return;
				}
			}
			else if (operationName == "ContainerSynchronize")
			{
				// Successful container synchronization continues the chain with ItemSynchronize on
				// every item in the same container.
				if (message.IsSuccededOperationMessage())
				{
					base.ForceAllItems("ItemSynchronize", containerOperationKey.ContainerKey);
					this.initialContainersServicesStateHandler.NotifyContainerSynchronizationServiceHasBeenExecuted(containerOperationKey.ContainerKey);
					return;
				}
			}
			else if (operationName == "ContainerSynchronizeUIState")
			{
				base.ForceCommonIfRegistered("CommonSynchronizeUIState");
				this.initialContainersServicesStateHandler.NotifyContainerSynchronizeUIStateServiceHasBeenExecuted(containerOperationKey.ContainerKey);
				return;
			}
			this.ProcessNonOperationServiceMessage(message);
		}

		/// <summary>
		/// The cache update runs for every container service; the notifications go only to the two
		/// synchronization services the initial state handler follows.
		/// </summary>
		protected override void ProcessContainerServiceAdded(ContainerOperationKey containerOperationKey)
		{
			this.TryAddToCachingProvider(containerOperationKey);
			string operationName = containerOperationKey.OperationName;
			if (operationName == "ContainerSynchronize")
			{
				this.initialContainersServicesStateHandler.NotifyContainerSynchronizationServiceHasBeenCreated(containerOperationKey.ContainerKey);
				return;
			}
			if (operationName != "ContainerSynchronizeUIState")
			{
				return;
			}
			this.initialContainersServicesStateHandler.NotifyContainerSynchronizeUIStateServiceHasBeenCreated(containerOperationKey.ContainerKey);
		}

		/// <summary>
		/// Removing a container's synchronization service triggers the common synchronization
		/// callback.
		/// </summary>
		protected override void ProcessContainerServiceRemoved(ContainerOperationKey containerOperationKey)
		{
			this.TryRemoveFromCachingProvider(containerOperationKey);
			if (containerOperationKey.OperationName == "ContainerSynchronize")
			{
				base.ForceCommonIfRegistered("ContainerSynchronizationCallBack");
			}
		}

		/// <summary>
		/// A null key or an unlisted operation name goes to the generic handler. An ItemCollection
		/// message never reaches it, because either its success branch or its non-success branch
		/// returns.
		/// </summary>
		protected override void ProcessItemOperationServiceMessage(ItemOperationKey itemOperationKey, Message message)
		{
			string operationName = (itemOperationKey != null ? itemOperationKey.OperationName : null);
			if (operationName == "ConfigurationItemSynchronize")
			{
				if (message.IsFailedOperationMessage() || message.IsAbortedOperationMessage())
				{
					base.ForceCommonIfRegistered("CollectCompleteCommonDataCallBack");
					return;
				}
				if (message.IsSuccededOperationMessage())
				{
					// A successful configuration sync of an item triggers a retention count change
					// on the item's owning container.
					base.ForceContainerIfRegistered("ContainerContentRetentionCountChanged", itemOperationKey.ItemKey.Container);
					return;
				}
			}
			else if (operationName == "ItemCollection")
			{
				// Successful collection is followed by configuration synchronization of the same
				// item; any other outcome runs serialization synchronization instead.
				if (message.IsSuccededOperationMessage())
				{
					base.ForceItemIfRegistered("ConfigurationItemSynchronize", itemOperationKey.ItemKey);
					return;
				}
				if (!message.IsSuccededOperationMessage())
				{
					base.ForceItemIfRegistered("SerializationItemSynchronize", itemOperationKey.ItemKey);
					return;
				}
			}
			this.ProcessNonOperationServiceMessage(message);
		}

		protected override void ProcessItemServiceAdded(ItemOperationKey itemOperationKey)
		{
			this.TryAddToCachingProvider(itemOperationKey);
		}

		/// <summary>
		/// When an item's synchronization service is removed, the container's zero-session upload
		/// state, the item's configuration sync and the common callback are all re-run.
		/// </summary>
		protected override void ProcessItemServiceRemoved(ItemOperationKey itemOperationKey)
		{
			this.TryRemoveFromCachingProvider(itemOperationKey);
			if (itemOperationKey.OperationName == "ItemSynchronize")
			{
				base.ForceContainerIfRegistered("ZeroSessionUploadStateChanged", itemOperationKey.ItemKey.Container);
				base.ForceItemIfRegistered("ConfigurationItemSynchronize", itemOperationKey.ItemKey);
				base.ForceCommonIfRegistered("ContainerSynchronizationCallBack");
			}
		}

		/// <summary>
		/// Dispatches on the message's runtime type: a force request, a container start-collection,
		/// an item start-collection or a zero-session state change. Anything else is only traced at
		/// debug level.
		/// </summary>
		protected override void ProcessNonOperationServiceMessage(Message message)
		{
			ForceOperationMessage forceOperationMessage = message as ForceOperationMessage;
			if (forceOperationMessage == null)
			{
				ContainerStartCollectionMessage containerStartCollectionMessage = message as ContainerStartCollectionMessage;
				if (containerStartCollectionMessage == null)
				{
					ItemStartCollectionMessage itemStartCollectionMessage = message as ItemStartCollectionMessage;
					if (itemStartCollectionMessage == null)
					{
						ZeroSessionUploadStateChangedMessage zeroSessionUploadStateChangedMessage = message as ZeroSessionUploadStateChangedMessage;
						if (zeroSessionUploadStateChangedMessage == null)
						{
							this.tracer.Debug(string.Format("This is not supported operation message:{0}", message));
							return;
						}
						base.ForceContainerIfRegistered("ContainerSynchronizeUIState", zeroSessionUploadStateChangedMessage.ContainerKey);
						return;
					}
					base.ForceItemIfRegistered("ItemCollection", itemStartCollectionMessage.ItemKey);
					return;
				}
				// Starting collection for a container forces ItemCollection on every item in that
				// container.
				base.ForceAllItems("ItemCollection", containerStartCollectionMessage.ContainerKey);
				return;
			}
			// For force requests, Guid.Empty as a container id and an empty item name act as
			// wildcards.
			CommonOperationKey key = forceOperationMessage.Key as CommonOperationKey;
			if (key != null)
			{
				base.ForceCommonIfRegistered(key);
				return;
			}
			ContainerOperationKey containerOperationKey = forceOperationMessage.Key as ContainerOperationKey;
			// A container key whose id is Guid.Empty means every container, so this test must come
			// before the single-container force below.
			if (containerOperationKey != null && containerOperationKey.ContainerKey.Id.Equals(Guid.Empty))
			{
				base.ForceAllContainers(containerOperationKey.OperationName);
				return;
			}
			ContainerOperationKey containerOperationKey1 = forceOperationMessage.Key as ContainerOperationKey;
			if (containerOperationKey1 != null)
			{
				base.ForceContainerIfRegistered(containerOperationKey1);
				return;
			}
			ItemOperationKey itemOperationKey = forceOperationMessage.Key as ItemOperationKey;
			// Both the container id and the name are empty, so the operation is forced on all
			// items. This must come before the single-wildcard checks; otherwise such a key would
			// match the empty-name branch and target a container with id Guid.Empty.
			if (itemOperationKey != null && itemOperationKey.ItemKey.Container.Id.Equals(Guid.Empty) && itemOperationKey.ItemKey.Name.Equals(string.Empty))
			{
				base.ForceAllItems(itemOperationKey.OperationName);
				return;
			}
			ItemOperationKey itemOperationKey1 = forceOperationMessage.Key as ItemOperationKey;
			// Only the name is empty, so the operation runs on every item in the given container.
			if (itemOperationKey1 != null && itemOperationKey1.ItemKey.Name.Equals(string.Empty))
			{
				base.ForceAllItems(itemOperationKey1.OperationName, itemOperationKey1.ItemKey.Container);
				return;
			}
			ItemOperationKey itemOperationKey2 = forceOperationMessage.Key as ItemOperationKey;
			// Only the container is empty, so the operation runs on items with this name across
			// all containers.
			if (itemOperationKey2 != null && itemOperationKey2.ItemKey.Container.Id.Equals(Guid.Empty))
			{
				base.ForceAllItems(itemOperationKey2.OperationName, itemOperationKey2.ItemKey.Name);
				return;
			}
			// No wildcard is present, so exactly the requested item operation is forced if it is
			// registered.
			ItemOperationKey itemOperationKey3 = forceOperationMessage.Key as ItemOperationKey;
			if (itemOperationKey3 != null)
			{
				base.ForceItemIfRegistered(itemOperationKey3);
				return;
			}
			this.tracer.Debug(string.Format("This is not supported operation message:{0}", message));
		}

		/// <summary>
		/// Calls Get on the provider and discards the result, so the call is made only for its
		/// effect on the provider. Any exception is traced and swallowed, so a failure here does
		/// not stop the add handling that follows.
		/// </summary>
		private void TryAddToCachingProvider(OperationKey operationKey)
		{
			try
			{
				this.retentionCountCachingProvider.Get(operationKey);
			}
			catch (Exception exception)
			{
				this.tracer.Debug(string.Format("{0}:{1}{2}", "Failed to add in caching provider", Environment.NewLine, exception));
			}
		}

		/// <summary>
		/// Clears the cached entry for the key. As with adding, exceptions are only traced, so
		/// removal handling still runs its follow-up forces.
		/// </summary>
		private void TryRemoveFromCachingProvider(OperationKey operationKey)
		{
			try
			{
				this.retentionCountCachingProvider.ClearCache(operationKey);
			}
			catch (Exception exception)
			{
				this.tracer.Debug(string.Format("{0}:{1}{2}", "Failed to remove from caching provider", Environment.NewLine, exception));
			}
		}
	}
}
