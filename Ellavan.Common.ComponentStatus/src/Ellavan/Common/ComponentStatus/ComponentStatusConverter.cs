/*
 * Reduces the statuses reported by the components of one subsystem into a single CommonStatus,
 * plus a list of item statuses to forward per scope. It can also merge a keyed set of item
 * statuses into one. ConsolidateStatuses first drops components that are not configured and states
 * that are suppressed. It groups the remaining scope statuses by ItemId in a StatusCollector,
 * tracking the newest one and gathering the container statuses. GetMinimalPriority picks the one
 * priority level whose components may speak for each scope. Convert then joins failure
 * descriptions and chooses the final state from the failures or the newest status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Ellavan.AuditCoreHelpers.ConfigServerHelpers;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.Common.ComponentStatus
{
	public class ComponentStatusConverter : IComponentStatusConverter
	{
		#region Constructors

		public ComponentStatusConverter(CommonContainerConfiguration containerConfiguration, StatusForwardingStrategy forwardingStrategy)
		{
			this._containerConfiguration = containerConfiguration;
			this._statusForwardingStrategy = forwardingStrategy;
		}

		#endregion

		#region IComponentStatusConverter implementation

		/// <summary>
		/// Returns Failed with the joined failure descriptions when a failure is found and the
		/// strategy is exactly Failed. Otherwise it takes the state and description of the newest
		/// kept scope status, or Completed when there is none. itemStatuses gets at most one entry
		/// per configured scope.
		/// </summary>
		public CommonStatus Convert(IEnumerable<ContainerComponentStatus> statuses, SubsystemStatusConfiguration configuration, out List<ItemStatus> itemStatuses)
		{
			CommonStatus commonStatus = new CommonStatus();
			itemStatuses = new List<ItemStatus>();

			var consolidatedStatus = ConsolidateStatuses(statuses, configuration);
			int minimalPriority = GetMinimalPriority(statuses, configuration);
			// The subsystem's strategy is OR-ed into the instance field, so the combined value
			// stays on this converter for later calls as well.
			this._statusForwardingStrategy |= configuration.StatusForwardingStrategy;

			var descriptionBuilder = new StringBuilder();
			if (consolidatedStatus.GetScopeStatusesById().Any())
			{
				foreach (var scope in consolidatedStatus.GetScopeStatusesById())
				{
					// Scopes missing from the container configuration are skipped, so their
					// statuses neither fail the result nor get forwarded.
					var scopeConfiguration = _containerConfiguration.ScopeCommonSettings.FirstOrDefault(x => x.Id == scope.Key);
					if (scopeConfiguration == null)
						continue;

					var currentScopeItemStatuses = new List<ItemStatus>();

					foreach (var scopeStatus in scope.Value)
					{
						var componentConfiguration = configuration.DependentComponents.FirstOrDefault(
							x => x.ComponentId == scopeStatus.ComponentId);

						bool isEnabled = true;
						if (!string.IsNullOrEmpty(componentConfiguration.ComponentSubNodeName))
						{
							isEnabled = ConfigurationDataModelHelper.ChildAuditedSystemNodeEnabled(
								_containerConfiguration.AuditSystemSettings.ContainerId,
								_containerConfiguration.AuditSystemSettings.Id,
								componentConfiguration.ComponentSubNodeName);
						}

						// Only components at the minimal reported priority count. With priorities
						// 1 and 2 both reporting, statuses from priority-2 components are ignored
						// in every scope.
						if (componentConfiguration != null && componentConfiguration.Priority == minimalPriority && isEnabled)
							currentScopeItemStatuses.Add(scopeStatus);
					}

					ItemStatus itemFailedStatus = null;

					// Sorts newest first. The query is lazy and is run again by the loop, Any and
					// First below.
					var itemStatusesOrdered = currentScopeItemStatuses.OrderByDescending(s => s.CreationTime);
					// Failure descriptions are appended newest first. Because itemFailedStatus is
					// overwritten on each match, it ends up holding the oldest failed status of
					// the scope.
					foreach (ItemStatus status in itemStatusesOrdered)
						if (status.State == ComponentExecutionState.Failed)
						{
							if (descriptionBuilder.Length > 0) descriptionBuilder.AppendLine();
							descriptionBuilder.Append(status.Description);

							commonStatus.State = ComponentExecutionState.Failed;
							itemFailedStatus = status;
						}

					// Only an exact Failed strategy forwards the failure; any other value forwards
					// the newest status of the scope.
					if (this._statusForwardingStrategy == StatusForwardingStrategy.Failed
					    && itemFailedStatus != null)
					{
						itemStatuses.Add(itemFailedStatus);
					}
					else if(itemStatusesOrdered.Any())
						itemStatuses.Add(itemStatusesOrdered.First());
				}
			}
			// Set only by failures at container level, not by scope failures.
			bool anyItemsFailed = false;
			if (consolidatedStatus.GetContainerStatuses().Any())
			{
				foreach (var containerStatus in consolidatedStatus.GetContainerStatuses())
				{
					if (containerStatus.State == ComponentExecutionState.Failed)
					{
						if (descriptionBuilder.Length > 0) descriptionBuilder.AppendLine();
						anyItemsFailed = true;

						descriptionBuilder.Append(containerStatus.Description);

						commonStatus.State = ComponentExecutionState.Failed;
					}
				}
			}

			// A container failure marks every forwarded item status Failed, changing the same
			// ItemStatus objects that the collector holds.
			if (this._statusForwardingStrategy == StatusForwardingStrategy.Failed && anyItemsFailed)
				foreach (var itemStatus in itemStatuses)
					itemStatus.State = ComponentExecutionState.Failed;

			// When a failure exists but the strategy is not exactly Failed, the Failed state set
			// above is replaced by the state of the newest status.
			if (commonStatus.State == ComponentExecutionState.Failed && this._statusForwardingStrategy == StatusForwardingStrategy.Failed) commonStatus.Description = descriptionBuilder.ToString();
			else if (consolidatedStatus.GetLatestStatus() != null) {
				commonStatus.State = consolidatedStatus.GetLatestStatus().State;
				commonStatus.Description = consolidatedStatus.GetLatestStatus().Description;
			} else commonStatus.State = ComponentExecutionState.Completed;

			return commonStatus;
		}

		private static StatusCollector ConsolidateStatuses(IEnumerable<ContainerComponentStatus> statuses, SubsystemStatusConfiguration configuration)
		{
			var consolidationResult = new StatusCollector();

			foreach (var componentStatus in statuses)
			{
				var componentConfig = configuration.DependentComponents.FirstOrDefault(x => x.ComponentId == componentStatus.ComponentId);
				if (componentConfig == null)
					continue;

				// Drops the whole component when its container state is suppressed or when all of
				// its scope states are. All is true on an empty list, so a component with no scope
				// statuses is dropped even if its container status is not suppressed.
				if ((componentStatus.ContainerStatus != null && componentConfig.SupressStatuses.Any(x => x == componentStatus.ContainerStatus.State))
				    || componentStatus.ScopeStatuses.All(st => componentConfig.SupressStatuses.Contains(st.State)))
					continue;

				if (componentStatus.ContainerStatus != null)
					consolidationResult.GetContainerStatuses().Add(componentStatus.ContainerStatus);

				foreach (var itemStatus in componentStatus.ScopeStatuses)
				{
					if (componentConfig.SupressStatuses.Any(x => x == itemStatus.State))
						continue;

					if (!consolidationResult.GetScopeStatusesById().TryGetValue(itemStatus.ItemId, out var statusesByScope))
					{
						statusesByScope = new List<ItemStatus>();
						consolidationResult.GetScopeStatusesById().Add(itemStatus.ItemId, statusesByScope);
					}

					statusesByScope.Add(itemStatus);

					// The strict comparison keeps the first of several statuses that share a
					// CreationTime.
					if (consolidationResult.GetLatestStatus() == null || consolidationResult.GetLatestStatus().CreationTime < itemStatus.CreationTime)
						consolidationResult.SetLatestStatus(itemStatus);
				}
			}

			return consolidationResult;
		}

		/// <summary>
		/// Returns the lowest priority among configured components that reported a status.
		/// </summary>
		private static int GetMinimalPriority(IEnumerable<ContainerComponentStatus> statuses, SubsystemStatusConfiguration configuration)
		{
			// Stays int.MaxValue when no configured component reported, and then Convert forwards
			// no scope statuses unless some component has exactly that priority.
			int minimalPriority = int.MaxValue;

			foreach(var component in configuration.DependentComponents)
			{
				// Skips components with no status in the input; statuses is enumerated again for
				// each configured component.
				if (statuses.FirstOrDefault(x => x.ComponentId == component.ComponentId) == null)
					continue;

				if (minimalPriority > component.Priority)
					minimalPriority = component.Priority;
			}

			return minimalPriority;
		}

		/// <summary>
		/// Joins entries as "key: description" lines, with no newline after the last. The state is
		/// the greatest in the enum's order, starting from Completed. Entries a and b give "a: …",
		/// a newline, then "b: …". Empty input returns null.
		/// </summary>
		public ItemStatus Convert(IDictionary<string, ItemStatus> statuses)
		{
			if (!statuses.Any()) return null;

			var builder = new StringBuilder();
			ComponentExecutionState state = ComponentExecutionState.Completed;

			int processed = 0;
			foreach (var kvp in statuses)
			{
				builder.Append($"{kvp.Key}: {kvp.Value.Description}");
				if (state < kvp.Value.State) state = kvp.Value.State;

				if (++processed != statuses.Count) builder.AppendLine();
			}

			return new ItemStatus { State = state, Description = builder.ToString() };
		}

		#endregion

		#region Private Members

		/// <summary>
		/// Accumulator returned by ConsolidateStatuses; its getters hand out the live collections,
		/// which ConsolidateStatuses fills directly.
		/// </summary>
		private sealed class StatusCollector
		{
			private readonly Dictionary<Guid, List<ItemStatus>> _statusesByScope = new Dictionary<Guid, List<ItemStatus>>();
			private readonly List<ItemStatus> _containerStatuses = new List<ItemStatus>();

			private ItemStatus _latestStatus;

			public List<ItemStatus> GetContainerStatuses()
			{
				return this._containerStatuses;
			}

			public Dictionary<Guid, List<ItemStatus>> GetScopeStatusesById()
			{
				return this._statusesByScope;
			}

			public ItemStatus GetLatestStatus()
			{
				return this._latestStatus;
			}

			public void SetLatestStatus(ItemStatus itemStatus)
			{
				this._latestStatus = itemStatus;
			}
		}

		private CommonContainerConfiguration _containerConfiguration;
		/// <summary>
		/// Starts as the configuration-wide strategy and gathers each subsystem's flags through
		/// Convert.
		/// </summary>
		private StatusForwardingStrategy _statusForwardingStrategy;
		#endregion
	}
}
