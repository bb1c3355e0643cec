/*
 * Keeps one audited system's state-in-time record as a node tree in a configuration server, and
 * reads a separate update-command node for the same system. ReadSitStateNode caches the state node
 * in a field. Reads force a refetch from the server. Updates reuse the cached node, change its
 * attributes and container children in memory, then store it. A system with no state node yet gets
 * one created and seeded as Completed. Containers and sessions become child nodes named by their
 * GUIDs, with times written as local ISO 8601 strings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Time;

namespace Ellavan.ADA.StorageAuditConfiguration
{
	public partial class StateInTimeConfigurator : IStateInTimeConfigurator
	{
		/// <summary>
		/// Turns stored state text into enum values and, by reverse lookup, enum values into text.
		/// The alias members share values with these six, so they are not keys. Writing Working
		/// stores "Completed", and reading a stored "Working" would throw KeyNotFoundException.
		/// </summary>
		private readonly Dictionary<string, StateInTimeState> stateDictionary = new Dictionary<string, StateInTimeState>
		{
			{nameof(StateInTimeState.RunInProgress), StateInTimeState.RunInProgress},
			{nameof(StateInTimeState.StopInProgress), StateInTimeState.StopInProgress},
			{nameof(StateInTimeState.Completed), StateInTimeState.Completed},
			{nameof(StateInTimeState.Failed), StateInTimeState.Failed},
			{nameof(StateInTimeState.PartialCompleted), StateInTimeState.PartialCompleted},
			{nameof(StateInTimeState.Stopped), StateInTimeState.Stopped}
		};

		private readonly string auditedSystemIdentificator;
		private readonly IConfigServer configServer;
		/// <summary>
		/// Holds the cached state node. It stays null until the first ReadSitStateNode and is then
		/// shared by every update path.
		/// </summary>
		private IACNode stateNode = null;

		public StateInTimeConfigurator(string auditedSystemIdentificator, IConfigServer configServer)
		{
			this.auditedSystemIdentificator = auditedSystemIdentificator;
			this.configServer = configServer;
		}

		/// <summary>
		/// These presence checks look up paths that return null when absent. Unlike ReadState, they
		/// never create a state node.
		/// </summary>
		public bool HasStateConfiguration() => StateConfigurationPresence();
		public bool HasUpdateCommandConfiguration() => UpdateCommandConfigurationPresence();

		/// <summary>
		/// Passing true refetches from the server and replaces the cached node, so a read reflects
		/// the stored data rather than unsaved edits.
		/// </summary>
		public StateInTimeStateConfiguration ReadState() => CreateSitStateFromConfiguration(ReadSitStateNode(true));

		public void UpdateState(StateInTimeStateConfiguration sitState)
		{
			// This uses the cached node if there is one. Status and description are stamped with
			// the current time, not with sitState.StatusDateTime, which is ignored.
			var sitSate = ReadSitStateNode(false);

			UpdateSitStateInMemoryStructure(sitSate, sitState.Status, sitState.Description);

			sitSate.SetAttribute(StateInTimeConfigAttributes.StateUpdateCommandId, sitState.UpdateCommandIdentificator);
			var longtermRootNode = sitSate.GetOrCreateChild(StateInTimeConfigNodes.LongTermContainers);
			var databaseRootNode = sitSate.GetOrCreateChild(StateInTimeConfigNodes.DatabaseContainers);

			// Both roots are emptied before re-adding, so containers missing from sitState do not
			// stay in the stored tree.
			DeleteAllChildrenNodes(longtermRootNode);
			DeleteAllChildrenNodes(databaseRootNode);

			sitState.LongTermContainers.ToList().ForEach(x =>
			{
				longtermRootNode.AddChild(CreateContainerNode(x));
			});

			sitState.DatabaseContainers.ToList().ForEach(x =>
			{
				databaseRootNode.AddChild(CreateContainerNode(x));
			});

			// The state is stored with Add as well as Retry, unlike the Retry-only stores in the
			// other update methods.
			StoreSitStateNode();
		}

		public void UpdateStatusDateTime(DateTime statusDateTime)
		{
			// This refetches and changes only the timestamp attribute. Status, description and
			// containers stay as the server had them.
			var sitState = ReadSitStateNode(true);
			UpdateStatusDateTime(sitState, statusDateTime);
			configServer.Store(sitState, EnumStoreMode.Retry);
		}

		private static void UpdateStatusDateTime(IACNode stateNode, DateTime statusDateTime)
		{
			// ToLocalTime shifts a UTC value into the machine's zone before formatting, and treats
			// an Unspecified kind as UTC. All written times pass through this conversion.
			stateNode.SetAttribute(StateInTimeConfigAttributes.StateDateTime, DateTimeFunctions.DateTimeToIso8601String(statusDateTime.ToLocalTime()));
		}

		public void UpdateState(StateInTimeState status, string description)
		{
			// This changes only status, description and timestamp on the cached node. The
			// container children are left as they are.
			var sitSate = ReadSitStateNode(false);
			UpdateSitStateInMemoryStructure(sitSate, status, description);
			configServer.Store(sitSate, EnumStoreMode.Retry);
		}

		private void UpdateSitStateInMemoryStructure(IACNode stateNode, StateInTimeState status, string statusDescription)
		{
			TraceHelper.TraceVerbose("BEFORE: {0}", stateNode.ToStringPresentation(true));
			var nowDateTime = DateTime.UtcNow;
			// First throws InvalidOperationException for a value not in the dictionary, such as an
			// undefined cast integer.
			stateNode.SetAttribute(StateInTimeConfigAttributes.StateValue, stateDictionary.First(x => x.Value == status).Key);
			stateNode.SetAttribute(StateInTimeConfigAttributes.StateDescription, statusDescription);
			UpdateStatusDateTime(stateNode, nowDateTime);
		}

		public StateInTimeCommandConfiguration ReadUpdateCommand()
		{
			var idNode = ReadSitCommandIdentificatorNode();
			// The result is null when no command node exists at the command path for this system.
			return idNode == null ? null : CreateStateInTimeCommandConfiguration(idNode);
		}

		private void StoreSitStateNode()
		{
			TraceHelper.TraceVerbose("AFTER: {0}", ReadSitStateNode(false).ToStringPresentation(true));
			// Both calls pass false, so they return the same cached node that UpdateState just
			// edited.
			configServer.Store(ReadSitStateNode(false), EnumStoreMode.Add | EnumStoreMode.Retry);
		}

		private IACNode CreateContainerNode(StateInTimeContainerInfo stateInTimeContainerInfo)
		{
			IACNode containerNode = ACNodeFactory.CreateNode(stateInTimeContainerInfo.ContainerGuid.ToString());
			// An empty zero-session id is left out. On reading, a missing attribute defaults to
			// Guid.Empty, so the value survives a round trip.
			if (stateInTimeContainerInfo.ZeroSessionIdentificator != Guid.Empty)
			{
				containerNode.SetAttribute(StateInTimeConfigAttributes.LastRunSessionIdId, stateInTimeContainerInfo.ZeroSessionIdentificator.ToString());
			}

			stateInTimeContainerInfo.Sessions.ToList().ForEach(x =>
			{
				containerNode.AddChild(CreateSessionNode(x));
			});

			return containerNode;
		}

		private IACNode CreateSessionNode(StateInTimeSessionInfo stateInTimeSessionInfo)
		{
			var sessionNode = ACNodeFactory.CreateNode(stateInTimeSessionInfo.Identificator.ToString());
			sessionNode.SetAttribute(StateInTimeConfigAttributes.SessionDateTime, DateTimeFunctions.DateTimeToIso8601String(stateInTimeSessionInfo.SessionDateTime.ToLocalTime()));
			return sessionNode;
		}

		private StateInTimeStateConfiguration CreateSitStateFromConfiguration(IACNode sitStateNode)
		{
			TraceHelper.TraceVerbose(nameof(StateInTimeStateConfiguration) + ":\n{0}\n", sitStateNode.ToStringPresentation(true));
			// The indexer throws KeyNotFoundException unless both container children exist.
			// UpdateState creates them with GetOrCreateChild.
			var longTermContainersNode = sitStateNode.ChildrenDict[StateInTimeConfigNodes.LongTermContainers];
			var databaseContainersNode = sitStateNode.ChildrenDict[StateInTimeConfigNodes.DatabaseContainers];

			// The parse result is ignored, so an absent or malformed id leaves Guid.Empty.
			Guid.TryParse(sitStateNode.GetAttributeString(StateInTimeConfigAttributes.StateUpdateCommandId), out var sic);
			var result = new StateInTimeStateConfiguration
			{
				Status = stateDictionary[sitStateNode.GetAttributeString(StateInTimeConfigAttributes.StateValue)],
				StatusDateTime = ReadSdtatusDateTime(sitStateNode.GetAttributeString(StateInTimeConfigAttributes.StateDateTime)),
				Description = sitStateNode.GetAttributeString(StateInTimeConfigAttributes.StateDescription),
				UpdateCommandIdentificator = sic,
			};

			result.LongTermContainers.AddRange(longTermContainersNode.ChildrenDict.Values
				.Select(CreateStateInTimeContainerInfo));

			result.DatabaseContainers.AddRange(databaseContainersNode.ChildrenDict.Values
				.Select(CreateStateInTimeContainerInfo));

			return result;
		}

		private StateInTimeCommandConfiguration CreateStateInTimeCommandConfiguration(IACNode sitCommandNode)
		{
			// Long-term containers are optional in a command. Database containers are required,
			// and the indexer on the next line throws when they are missing.
			sitCommandNode.ChildrenDict.TryGetValue(StateInTimeConfigNodes.LongTermContainers, out var longTermContainersNode);
			var databaseContainersNode = sitCommandNode.ChildrenDict[StateInTimeConfigNodes.DatabaseContainers];

			var result = new StateInTimeCommandConfiguration
			{
				UpdateCommandIdentificator = new Guid(sitCommandNode.GetAttributeString(StateInTimeConfigAttributes.CommandIdentificator)),
				CommandName = sitCommandNode.GetAttributeString(StateInTimeConfigAttributes.CommandName),
			};

			result.DatabaseContainers.AddRange(databaseContainersNode.ChildrenDict.Values
				.Select(CreateStateInTimeContainerInfo));

			if (longTermContainersNode != null)
			{

				result.LongTermContainers.AddRange(longTermContainersNode.ChildrenDict.Values
					.Select(CreateStateInTimeContainerInfo));
			}

			return result;
		}

		/// <summary>
		/// The container node's name must parse as a GUID. Each child node is read as a session
		/// whose name is its GUID.
		/// </summary>
		private StateInTimeContainerInfo CreateStateInTimeContainerInfo(IACNode containerNode)
		{
			var result = new StateInTimeContainerInfo
			{
				ContainerGuid = new Guid(containerNode.GetName()),
				ZeroSessionIdentificator =
					new Guid(containerNode.GetAttributeString(StateInTimeConfigAttributes.LastRunSessionIdId,
						Guid.Empty.ToString())),
			};
			result.Sessions.AddRange(containerNode.ChildrenDict.Values
				.Select(x => new StateInTimeSessionInfo
				{
					Identificator = new Guid(x.GetName()),
					SessionDateTime = ReadSdtatusDateTime(x.GetAttributeString(StateInTimeConfigAttributes.SessionDateTime))
				})
			);
			return result;
		}

		private DateTime ReadSdtatusDateTime(string sdt)
		{
			// The parse outcome is ignored, so a failed parse returns whatever the parser left in
			// result.
			DateTimeFunctions.TryParceIso8601String(sdt, out var result);
			return result;
		}

		private bool StateConfigurationPresence() => configServer.RetrieveByPathIfExists(SitStateStatusNodePath) != null;
		private bool UpdateCommandConfigurationPresence() => configServer.RetrieveByPathIfExists(SitCommandNodePath) != null;
		/// <summary>
		/// The freshly added node is assigned to stateNode before UpdateState runs. UpdateState
		/// calls back here with false and gets this node from the cache instead of recursing.
		/// </summary>
		private IACNode ReadSitStateNode(bool forceUpdate = false)
		{
			if (stateNode != null && !forceUpdate)
			{
				return stateNode;
			}

			var rootNode = configServer.RetrieveByPath(StateInTimeConfigStorePaths.SitStateNodeName);
			stateNode = rootNode.CheckChildByName(auditedSystemIdentificator);
			if (stateNode != null)
			{
				return stateNode;
			}

			stateNode = rootNode.AddChild(auditedSystemIdentificator);
			UpdateState(GetInitialSitState());
			return stateNode;
		}

		/// <summary>
		/// The seed is Completed, with an empty description and Guid.Empty. Its StatusDateTime is
		/// not written, because the update stamps the current time.
		/// </summary>
		private StateInTimeStateConfiguration GetInitialSitState() => new StateInTimeStateConfiguration
		{
			Status = StateInTimeState.Completed,
			StatusDateTime = DateTime.UtcNow,
			Description = string.Empty,
			UpdateCommandIdentificator = Guid.Empty,
		};

		private IACNode ReadSitCommandIdentificatorNode() => configServer.RetrieveByPathIfExists(SitCommandNodePath);

		/// <summary>
		/// Both paths are rebuilt from the system identifier on every access.
		/// </summary>
		private string SitStateStatusNodePath => SitNodePathAccessor.SitStateStatusNodePath(auditedSystemIdentificator);
		private string SitCommandNodePath => SitNodePathAccessor.UpdateSitCommandNodePath(auditedSystemIdentificator);
	}
}
