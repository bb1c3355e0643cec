/*
 * Wraps another IContainerCollectManager so that each command and both completion events pass
 * through a replaceable interceptor delegate before reaching their target. An interceptor receives
 * the call's arguments plus a continuation. For a command, the continuation is bound to the
 * wrapped manager's matching method. For an event, it is bound to a method that raises this
 * object's own event. The interceptor decides whether, when and with what arguments to invoke that
 * continuation. The private constructor installs pass-through interceptors, and the public
 * constructor chains to it before subscribing to the wrapped manager. When a method finds its
 * interceptor null, the call or event is dropped without error.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Configurations;
using Ellavan.Spa.Common.Sit.Collect;
using Ellavan.Spa.Common.Sit.Config;

namespace Ellavan.O365.Spa.Sit.Collect.Manager
{
	internal class ContainerCollectManagerProxy : IContainerCollectManager
	{
		/// <summary>
		/// The wrapped manager that receives every command once its interceptor invokes the
		/// continuation; assigned only in the public constructor.
		/// </summary>
		private readonly IContainerCollectManager baseContainerCollectManager;

		/// <summary>
		/// Each interceptor field takes the original arguments followed by a continuation of the
		/// same shape. An interceptor that never calls the continuation suppresses the operation,
		/// and one that alters the arguments before calling it changes what the wrapped manager or
		/// subscribers see.
		/// </summary>
		private Action<object, HostItemSnapshotEventArgs, Action<object, HostItemSnapshotEventArgs>> _collectFinishedOnItemProxy;

		private Action<object, HostItemSnapshotEventArgs, Action<object, HostItemSnapshotEventArgs>> _collectAicFinishedOnItemProxy;

		private Action<Action> _collectFailedItemsProxy;

		private Action<HostItemKey, Action<HostItemKey>> _collectItemProxy;

		private Action<HostItemKey, Action<HostItemKey>> _collectAicItemProxy;

		private Action<Action> _collectItemsProxy;

		private Action<Action> _collectAicItemsProxy;

		private Action<Action> _stopCollectProxy;

		private Action<Action> _stopCollectAicProxy;

		private Action<CommonConfiguration, Action<CommonConfiguration>> _updateCommonConfigurationProxy;

		private Action<bool, bool, bool, IDictionary<HostItemKey, ItemConfiguration>, Action<bool, bool, bool, IDictionary<HostItemKey, ItemConfiguration>>> _updateConfigurationProxy;

		/// <summary>
		/// Chaining to the private constructor with this() installs the pass-through interceptors
		/// first, so events raised by the wrapped manager after subscription always find a default
		/// interceptor unless a caller has replaced it.
		/// </summary>
		public ContainerCollectManagerProxy(IContainerCollectManager baseContainerCollectManager) : this()
		{
			this.baseContainerCollectManager = Throw.IfNullElseReturn(baseContainerCollectManager, "baseContainerCollectManager");
			// Completion events from the wrapped manager are not forwarded directly; they go
			// through CollectFinishedOnItemProxy, whose continuation raises this object's
			// CollectFinishedOnItem event.
			baseContainerCollectManager.CollectFinishedOnItem += delegate(object sender, HostItemSnapshotEventArgs e)
			{
				// The property is copied to a local before the null check, so a concurrent
				// reassignment to null between the check and the call cannot cause a null
				// invocation.
				Action<object, HostItemSnapshotEventArgs, Action<object, HostItemSnapshotEventArgs>> collectFinishedOnItemProxy = this.CollectFinishedOnItemProxy;
				if (collectFinishedOnItemProxy != null)
				{
					collectFinishedOnItemProxy(sender, e, new Action<object, HostItemSnapshotEventArgs>(this.NotifyOwnerCollectFinishedOnItem));
				}
			};
			// The AIC completion path uses a named method rather than an inline handler, but
			// follows the same route through its interceptor to this object's event.
			baseContainerCollectManager.CollectAicFinishedOnItem += new EventHandler<HostItemSnapshotEventArgs>(this.NotifyCollectAicFinishedOnItem);
		}

		/// <summary>
		/// Defaults for every interceptor: each one forwards its arguments unchanged to the
		/// continuation, making the proxy behave like the wrapped manager until a caller swaps one
		/// out.
		/// </summary>
		private ContainerCollectManagerProxy()
		{
			this.CollectFinishedOnItemProxy = delegate(object sender, HostItemSnapshotEventArgs e, Action<object, HostItemSnapshotEventArgs> action)
			{
				action(sender, e);
			};
			this.CollectAicFinishedOnItemProxy = delegate(object sender, HostItemSnapshotEventArgs e, Action<object, HostItemSnapshotEventArgs> action)
			{
				action(sender, e);
			};
			this.CollectFailedItemsProxy = delegate(Action action)
			{
				action();
			};
			this.CollectItemProxy = delegate(HostItemKey snapshotKey, Action<HostItemKey> action)
			{
				action(snapshotKey);
			};
			this.CollectAicItemProxy = delegate(HostItemKey snapshotKey, Action<HostItemKey> action)
			{
				action(snapshotKey);
			};
			this.CollectItemsProxy = delegate(Action action)
			{
				action();
			};
			this.CollectAicItemsProxy = delegate(Action action)
			{
				action();
			};
			this.StopCollectProxy = delegate(Action action)
			{
				action();
			};
			this.StopCollectAicProxy = delegate(Action action)
			{
				action();
			};
			this.UpdateCommonConfigurationProxy = delegate(CommonConfiguration config, Action<CommonConfiguration> action)
			{
				action(config);
			};
			this.UpdateConfigurationProxy = delegate(bool onlyCollectEnabled, bool includeLogicalViewInAlerts, bool collectAicEnabled, IDictionary<HostItemKey, ItemConfiguration> items, Action<bool, bool, bool, IDictionary<HostItemKey, ItemConfiguration>> action)
			{
				action(onlyCollectEnabled, includeLogicalViewInAlerts, collectAicEnabled, items);
			};
		}

		/// <summary>
		/// Handler for the wrapped manager's CollectAicFinishedOnItem; passes sender and arguments
		/// to CollectAicFinishedOnItemProxy with NotifyOwnerCollectAicFinishedOnItem as the
		/// continuation.
		/// </summary>
		private void NotifyCollectAicFinishedOnItem(object sender, HostItemSnapshotEventArgs e)
		{
			Action<object, HostItemSnapshotEventArgs, Action<object, HostItemSnapshotEventArgs>> collectAicFinishedOnItemProxy = this.CollectAicFinishedOnItemProxy;
			if (collectAicFinishedOnItemProxy != null)
			{
				collectAicFinishedOnItemProxy(sender, e, new Action<object, HostItemSnapshotEventArgs>(this.NotifyOwnerCollectAicFinishedOnItem));
			}
		}

		public Action<object, HostItemSnapshotEventArgs, Action<object, HostItemSnapshotEventArgs>> CollectFinishedOnItemProxy
		{
			get
			{
				return this._collectFinishedOnItemProxy;
			}
			set
			{
				this._collectFinishedOnItemProxy = value;
			}
		}

		public Action<object, HostItemSnapshotEventArgs, Action<object, HostItemSnapshotEventArgs>> CollectAicFinishedOnItemProxy
		{
			get
			{
				return this._collectAicFinishedOnItemProxy;
			}
			set
			{
				this._collectAicFinishedOnItemProxy = value;
			}
		}

		/// <summary>
		/// Raised only when CollectFinishedOnItemProxy invokes its continuation, not directly by
		/// the wrapped manager.
		/// </summary>
		public event EventHandler<HostItemSnapshotEventArgs> CollectFinishedOnItem;

		public event EventHandler<HostItemSnapshotEventArgs> CollectAicFinishedOnItem;

		public Action<Action> CollectFailedItemsProxy
		{
			get
			{
				return this._collectFailedItemsProxy;
			}
			set
			{
				this._collectFailedItemsProxy = value;
			}
		}

		/// <summary>
		/// Uses CollectItemsProxy rather than an interceptor of its own. Replacing
		/// CollectItemsProxy therefore affects both this call and CollectItems.
		/// </summary>
		public void CollectStatistics()
		{
			Action<Action> collectItemsProxy = this.CollectItemsProxy;
			if (collectItemsProxy != null)
			{
				collectItemsProxy(new Action(this.baseContainerCollectManager.CollectStatistics));
			}
		}

		/// <summary>
		/// Routes through CollectFailedItemsProxy with the wrapped manager's CollectFailedItems as
		/// the continuation.
		/// </summary>
		public void CollectFailedItems()
		{
			Action<Action> collectFailedItemsProxy = this.CollectFailedItemsProxy;
			if (collectFailedItemsProxy != null)
			{
				collectFailedItemsProxy(new Action(this.baseContainerCollectManager.CollectFailedItems));
			}
		}

		public Action<HostItemKey, Action<HostItemKey>> CollectItemProxy
		{
			get
			{
				return this._collectItemProxy;
			}
			set
			{
				this._collectItemProxy = value;
			}
		}

		public Action<HostItemKey, Action<HostItemKey>> CollectAicItemProxy
		{
			get
			{
				return this._collectAicItemProxy;
			}
			set
			{
				this._collectAicItemProxy = value;
			}
		}

		/// <summary>
		/// The key is passed to the interceptor, which may forward it or a different key to the
		/// wrapped manager's CollectItem.
		/// </summary>
		public void CollectItem(HostItemKey snapshotKey)
		{
			Action<HostItemKey, Action<HostItemKey>> collectItemProxy = this.CollectItemProxy;
			if (collectItemProxy != null)
			{
				collectItemProxy(snapshotKey, new Action<HostItemKey>(this.baseContainerCollectManager.CollectItem));
			}
		}

		/// <summary>
		/// Routes through CollectAicItemsProxy with the wrapped manager's CollectAicItems as the
		/// continuation.
		/// </summary>
		public void CollectAicItems()
		{
			Action<Action> collectAicItemsProxy = this.CollectAicItemsProxy;
			if (collectAicItemsProxy != null)
			{
				collectAicItemsProxy(new Action(this.baseContainerCollectManager.CollectAicItems));
			}
		}

		public Action<Action> CollectItemsProxy
		{
			get
			{
				return this._collectItemsProxy;
			}
			set
			{
				this._collectItemsProxy = value;
			}
		}

		public Action<Action> CollectAicItemsProxy
		{
			get
			{
				return this._collectAicItemsProxy;
			}
			set
			{
				this._collectAicItemsProxy = value;
			}
		}

		/// <summary>
		/// Shares CollectItemsProxy with CollectStatistics; the continuation distinguishes the two
		/// calls.
		/// </summary>
		public void CollectItems()
		{
			Action<Action> collectItemsProxy = this.CollectItemsProxy;
			if (collectItemsProxy != null)
			{
				collectItemsProxy(new Action(this.baseContainerCollectManager.CollectItems));
			}
		}

		public Action<Action> StopCollectProxy
		{
			get
			{
				return this._stopCollectProxy;
			}
			set
			{
				this._stopCollectProxy = value;
			}
		}

		public Action<Action> StopCollectAicProxy
		{
			get
			{
				return this._stopCollectAicProxy;
			}
			set
			{
				this._stopCollectAicProxy = value;
			}
		}

		/// <summary>
		/// StopCollect and StopCollectStatistics both read StopCollectProxy, so one replacement
		/// intercepts both stop operations.
		/// </summary>
		public void StopCollect()
		{
			Action<Action> stopCollectProxy = this.StopCollectProxy;
			if (stopCollectProxy != null)
			{
				stopCollectProxy(new Action(this.baseContainerCollectManager.StopCollect));
			}
		}

		/// <summary>
		/// Same interceptor as StopCollect, but the continuation is bound to the wrapped manager's
		/// StopCollectStatistics.
		/// </summary>
		public void StopCollectStatistics()
		{
			Action<Action> stopCollectProxy = this.StopCollectProxy;
			if (stopCollectProxy != null)
			{
				stopCollectProxy(new Action(this.baseContainerCollectManager.StopCollectStatistics));
			}
		}

		/// <summary>
		/// Routes through StopCollectAicProxy with the wrapped manager's StopCollectAic as the
		/// continuation.
		/// </summary>
		public void StopCollectAic()
		{
			Action<Action> stopCollectAicProxy = this.StopCollectAicProxy;
			if (stopCollectAicProxy != null)
			{
				stopCollectAicProxy(new Action(this.baseContainerCollectManager.StopCollectAic));
			}
		}

		public Action<CommonConfiguration, Action<CommonConfiguration>> UpdateCommonConfigurationProxy
		{
			get
			{
				return this._updateCommonConfigurationProxy;
			}
			set
			{
				this._updateCommonConfigurationProxy = value;
			}
		}

		/// <summary>
		/// The interceptor sees the configuration before the wrapped manager does and can
		/// substitute another one when calling the continuation.
		/// </summary>
		public void UpdateCommonConfiguration(CommonConfiguration config)
		{
			Action<CommonConfiguration, Action<CommonConfiguration>> updateCommonConfigurationProxy = this.UpdateCommonConfigurationProxy;
			if (updateCommonConfigurationProxy != null)
			{
				updateCommonConfigurationProxy(config, new Action<CommonConfiguration>(this.baseContainerCollectManager.UpdateCommonConfiguration));
			}
		}

		public Action<bool, bool, bool, IDictionary<HostItemKey, ItemConfiguration>, Action<bool, bool, bool, IDictionary<HostItemKey, ItemConfiguration>>> UpdateConfigurationProxy
		{
			get
			{
				return this._updateConfigurationProxy;
			}
			set
			{
				this._updateConfigurationProxy = value;
			}
		}

		/// <summary>
		/// All three flags and the item dictionary are handed to UpdateConfigurationProxy in the
		/// same order the wrapped manager's UpdateConfiguration expects them.
		/// </summary>
		public void UpdateConfiguration(bool onlyCollectEnabled, bool includeLogicalViewInAlerts, bool collectAicEnabled, IDictionary<HostItemKey, ItemConfiguration> items)
		{
			Action<bool, bool, bool, IDictionary<HostItemKey, ItemConfiguration>, Action<bool, bool, bool, IDictionary<HostItemKey, ItemConfiguration>>> updateConfigurationProxy = this.UpdateConfigurationProxy;
			if (updateConfigurationProxy != null)
			{
				updateConfigurationProxy(onlyCollectEnabled, includeLogicalViewInAlerts, collectAicEnabled, items, new Action<bool, bool, bool, IDictionary<HostItemKey, ItemConfiguration>>(this.baseContainerCollectManager.UpdateConfiguration));
			}
		}

		/// <summary>
		/// Continuation given to CollectFinishedOnItemProxy; raises this object's event with the
		/// sender and arguments it receives. The handler list is copied first so a concurrent
		/// unsubscribe cannot null it mid-call.
		/// </summary>
		private void NotifyOwnerCollectFinishedOnItem(object sender, HostItemSnapshotEventArgs e)
		{
			EventHandler<HostItemSnapshotEventArgs> collectFinishedOnItem = this.CollectFinishedOnItem;
			if (collectFinishedOnItem != null)
			{
				collectFinishedOnItem(sender, e);
			}
		}

		/// <summary>
		/// Continuation given to CollectAicFinishedOnItemProxy; raises CollectAicFinishedOnItem the
		/// same way, doing nothing when there are no subscribers.
		/// </summary>
		private void NotifyOwnerCollectAicFinishedOnItem(object sender, HostItemSnapshotEventArgs e)
		{
			EventHandler<HostItemSnapshotEventArgs> collectAicFinishedOnItem = this.CollectAicFinishedOnItem;
			if (collectAicFinishedOnItem != null)
			{
				collectAicFinishedOnItem(sender, e);
			}
		}
	}
}
