/*
 * Reads and writes the state-in-time record of one audited system as a tree of config server
 * nodes. It also reads the update command stored for that system under a separate path. The state
 * node's attributes hold status, description, status time and update command id. Its
 * LongTermContainers and DatabaseContainers children each hold containers named by Guid, and each
 * container holds sessions named by Guid. The state node is cached in _stateNode: ReadState
 * refreshes it, and the full UpdateState writes through it and then releases it. A missing node is
 * created with a default RunInProgress state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers;
using System.Collections.Generic;
using Ellavan.Common.Services.Time;
using Ellavan.Common.SitLib.Management.Utils;

namespace Ellavan.Common.SitLib.Management.Configuration
{
	public partial class StateInTimeConfigurationUpdater
	{
		private readonly string _auditedSystemIdentificator;
		private readonly IConfigServer configServer;
		/// <summary>
		/// Cached state node shared by ReadState and both UpdateState overloads;
		/// ReleaseSitStateNode disposes and clears it before it is replaced.
		/// </summary>
		private IACNode _stateNode;
		/// <summary>
		/// Maps stored status strings to enum values. ReadState looks up by key, while
		/// UpdateStateProperties searches by value with First, which throws
		/// InvalidOperationException for a status outside these six.
		/// </summary>
		private readonly Dictionary<string, StateInTimeState> _stateToStringDict = new Dictionary<string, StateInTimeState> {
				{ Constants.RunInProgress, StateInTimeState.RunInProgress },
				{ Constants.StopInProgress, StateInTimeState.StopInProgress },
				{ Constants.Completed, StateInTimeState.Completed },
				{ Constants.Failed, StateInTimeState.Failed },
				{ Constants.PartialCompleted, StateInTimeState.PartialCompleted },
				{ Constants.Stopped, StateInTimeState.Stopped },
			};

		public StateInTimeConfigurationUpdater(string auditedSystemIdentificator, IConfigServer configServer)
		{
			this._auditedSystemIdentificator = auditedSystemIdentificator;
			this.configServer = configServer;
		}

		public bool HasStateConfiguration()
		{
			return this.HasSitStateNode();
		}

		public bool HasUpdateCommandConfiguration()
		{
			return this.HasSitUpdateCommandNode();
		}

		public StateInTimeStateConfiguration ReadState()
		{
			// Forces a fresh retrieval, disposing any cached node first, instead of reusing
			// _stateNode.
			IACNode sitStateNode = this.GetSitStateNode(reWrite: true);
			return ReadState(sitStateNode);
		}

		public void UpdateState(StateInTimeStateConfiguration sitState)
		{
			UpdateState(GetSitStateNode(), sitState);
			// Releasing after the write means the next GetSitStateNode call retrieves the node
			// again.
			this.ReleaseSitStateNode();
		}

		/// <summary>
		/// Rewrites the whole state, attributes and both container lists, then stores with
		/// CreateAll. It is also used to seed a newly created node with DefaultUpdateKey.
		/// </summary>
		private void UpdateState(IACNode node, StateInTimeStateConfiguration sitState)
		{
			UpdateStateProperties(node, sitState.Status, sitState.Description);
			node.SetAttribute(Constants.UpdateCommandIdentificator, sitState.UpdateCommandIdentificator);

			IACNode longTermContainersNode = ConfigServerNodeHelper.GetOrCreateChild(node, Constants.LongTermContainers);
			IACNode databaseContainersNode = ConfigServerNodeHelper.GetOrCreateChild(node, Constants.DatabaseContainers);

			WriteEmptyIfNotInclude(longTermContainersNode);
			WriteEmptyIfNotInclude(databaseContainersNode);

			// Each container becomes a child named by its Guid, with one child per session, built
			// by GetSitStateContainerNode.
			sitState.LongTermContainers.ToList().ForEach(x =>
			{
				longTermContainersNode.AddChild(GetSitStateContainerNode(x));
			});

			sitState.DatabaseContainers.ToList().ForEach(x =>
			{
				databaseContainersNode.AddChild(GetSitStateContainerNode(x));
			});

			this.Store(node);
		}

		public void UpdateStatusDateTime(DateTime statusDateTime)
		{
			// Bypasses the cache and retrieves with isOnlyRead true. The node is disposed when the
			// using block ends, after the store, and only attributes are stored.
			using (var node = this.GetSitStateAuditedSystemNode(true))
			{
				var statusNode = node;
				var date = statusDateTime;

				UpdateText(statusNode, date);

				this.configServer.Store(node, EnumStoreMode.UpdateAttributes);
			}
		}

		private static void UpdateText(IACNode node, DateTime date)
		{
			// The time goes through ToLocalTime before ISO 8601 formatting; a value already of
			// Local kind is left unchanged.
			node.SetAttribute(Constants.StatusDateTimeString, DateTimeFunctions.DateTimeToIso8601String(date.ToLocalTime()));
		}

		public void UpdateState(StateInTimeState status, string description)
		{
			// Reuses the cached node if present and, unlike the full overload, does not release it
			// afterwards; it stores with UpdateAttributes rather than CreateAll.
			IACNode node = this.GetSitStateNode(reWrite: false);
			UpdateStateProperties(node, status, description);
			this.configServer.Store(node, EnumStoreMode.UpdateAttributes);
		}

		private void UpdateStateProperties(IACNode node, StateInTimeState status, string description)
		{
			Trace.TraceInformation($"New state: {status}");
			// The status time is always stamped with the current time here, never with a time the
			// caller holds.
			DateTime updateKeyTimestamp = DateTime.UtcNow;
			node.SetAttribute(Constants.State, _stateToStringDict.First(x => x.Value == status).Key);
			node.SetAttribute(Constants.Description, description);
			UpdateText(node, updateKeyTimestamp);
		}

		public StateInTimeCommandConfiguration ReadUpdateCommand()
		{
			IACNode commandNode = this.GetSitUpdateCommandNode();
			// Null when no node exists at the command path.
			return commandNode != null ? this.ReadUpdateCommand(commandNode) : null;
		}

		private void Store(IACNode sitStateNode)
		{
			VerboseTracer.Trace("Writing state:" + sitStateNode.ToStringPresentation(true));
			this.configServer.Store(sitStateNode, EnumStoreMode.CreateAll);
		}

		private IACNode GetSitStateContainerNode(StateInTimeContainerInfo container)
		{
			var containerNode = ACNodeFactory.CreateNode(container.ContainerGuid.ToString());
			// The attribute is omitted when empty, and DeserializeStateInTimeContainerInfo falls
			// back to Guid.Empty in that case, so both forms read back the same.
			if (container.ZeroSessionIdentificator != Guid.Empty)
			{
				containerNode.SetAttribute(Constants.ZeroSessionIdentificator, container.ZeroSessionIdentificator.ToString());
			}
			container.Sessions.ToList().ForEach(x =>
			{
				containerNode.AddChild(GetSitStateSessionNode(x));
			});

			return containerNode;
		}

		private IACNode GetSitStateSessionNode(StateInTimeSessionInfo session)
		{
			Guid sessionIdentificator = session.Identificator;
			var sessionNode = ACNodeFactory.CreateNode(sessionIdentificator.ToString());
			// Written as ISO 8601 local time and read back through ParseDateTime.
			sessionNode.SetAttribute(Constants.SessionDateTime, DateTimeFunctions.DateTimeToIso8601String(session.SessionDateTime.ToLocalTime()));

			return sessionNode;
		}

		private StateInTimeStateConfiguration ReadState(IACNode node)
		{
			VerboseTracer.Trace("Reading INcluded:" + node.ToStringPresentation(true));
			// Both container children are fetched with the indexer rather than TryGetValue, so
			// neither is treated as optional here, unlike LongTermContainers in ReadUpdateCommand.
			IACNode longTermContainersNode = node.ChildrenDict[Constants.LongTermContainers];
			IACNode databaseContainersNode = node.ChildrenDict[Constants.DatabaseContainers];

			// The State attribute must be a key of _stateToStringDict and the command id must
			// parse as a Guid, or construction throws.
			var sitState = new StateInTimeStateConfiguration
			{
				Status = _stateToStringDict[node.GetAttributeString(Constants.State)],
				StatusDateTime = ParseDateTime(node.GetAttributeString(Constants.StatusDateTimeString)),
				Description = node.GetAttributeString(Constants.Description),
				UpdateCommandIdentificator = new Guid(node.GetAttributeString(Constants.UpdateCommandIdentificator))
			};
			sitState.LongTermContainers.AddRange(longTermContainersNode.ChildrenDict.Values.Select(DeserializeStateInTimeContainerInfo));
			sitState.DatabaseContainers.AddRange(databaseContainersNode.ChildrenDict.Values.Select(DeserializeStateInTimeContainerInfo));

			return sitState;
		}

		private StateInTimeCommandConfiguration ReadUpdateCommand(IACNode node)
		{
			// LongTermContainers is optional for a command; when it is absent, ltcNode stays null
			// and that list is left empty.
			node.ChildrenDict.TryGetValue(Constants.LongTermContainers, out var ltcNode);
			IACNode dbContainersNode = node.ChildrenDict[Constants.DatabaseContainers];

			var updateCommand = new StateInTimeCommandConfiguration
			{
				UpdateCommandIdentificator = new Guid(node.GetAttributeString(Constants.UpdateCommandIdentificator)),
				CommandName = node.GetAttributeString(Constants.CommandName)
			};
			updateCommand.DatabaseContainers.AddRange(dbContainersNode.ChildrenDict.Values.Select(DeserializeStateInTimeContainerInfo));
			if (ltcNode != null)
			{
				updateCommand.LongTermContainers.AddRange(ltcNode.ChildrenDict.Values.Select(DeserializeStateInTimeContainerInfo));
			}

			return updateCommand;
		}

		private StateInTimeContainerInfo DeserializeStateInTimeContainerInfo(IACNode node)
		{
			// The node name must be a Guid string; a missing zero session attribute yields
			// Guid.Empty.
			var container = new StateInTimeContainerInfo
			{
				ContainerGuid = new Guid(node.GetName()),
				ZeroSessionIdentificator = new Guid(node.GetAttributeString(Constants.ZeroSessionIdentificator, Guid.Empty.ToString()))
			};
			// Each child is a session named by its Guid, with a SessionDateTime attribute.
			container.Sessions.AddRange(node.ChildrenDict.Values.Select(x => new StateInTimeSessionInfo
			{
				Identificator = new Guid(x.GetName()),
				SessionDateTime = ParseDateTime(x.GetAttributeString(Constants.SessionDateTime))
			}));

			return container;
		}

		private DateTime ParseDateTime(string input)
		{
			// The success flag is discarded, and the out value is returned either way.
			DateTimeFunctions.TryParceIso8601String(input, out var resultTime);
			return resultTime;
		}

		private bool HasSitStateNode()
		{
			return this.configServer.RetrieveByPathIfExists(GetSitStateNodePath()) != null;
		}

		private bool HasSitUpdateCommandNode()
		{
			return this.configServer.RetrieveByPathIfExists(GetSitUpdateCommandNodePath()) != null;
		}

		private void ReleaseSitStateNode()
		{
			this._stateNode?.Dispose();
			this._stateNode = null;
		}

		private IACNode GetSitStateNode(bool reWrite = false)
		{
			// Returns the cached node unless reWrite is set.
			if (this._stateNode != null && !reWrite)
			{
				return _stateNode;
			}

			this.ReleaseSitStateNode();
			this._stateNode = this.GetSitStateAuditedSystemNode(false);

			return this._stateNode;
		}

		private IACNode GetSitStateAuditedSystemNode(bool isOnlyRead)
		{
			var nodePath = string.Format(StateInTimeConfigurationPaths.SitStateAuditedSystemNodeName, this._auditedSystemIdentificator);
			// isOnlyRead selects the second argument: 0 for UpdateStatusDateTime, int.MaxValue for
			// the cached state node.
			IACNode result = configServer.RetrieveByPathIfExists(nodePath, (uint)(isOnlyRead ? 0 : int.MaxValue));

			// A missing node is added under the parent and stored at once with the default state.
			// Later reads then find State, Description, the command id and both container
			// children.
			if (result == null)
			{
				using (IACNode auditedSystemsNode = configServer.RetrieveByPath(StateInTimeConfigurationPaths.SitStateNodeName, 1u))
				{
					Trace.TraceInformation("Creating 'DefaultGroup'...");
					result = auditedSystemsNode.AddChild(this._auditedSystemIdentificator);
					UpdateState(result, this.DefaultUpdateKey());
				}
			}

			return result;
		}

		/// <summary>
		/// Default state for a new node: RunInProgress, empty description and empty command id.
		/// StatusDateTime is not written by UpdateState, which stamps the current time instead.
		/// </summary>
		private StateInTimeStateConfiguration DefaultUpdateKey()
		{
			var key = new StateInTimeStateConfiguration
			{
				Status = StateInTimeState.RunInProgress,
				StatusDateTime = DateTime.UtcNow,
				Description = string.Empty,
				UpdateCommandIdentificator = Guid.Empty
			};

			return key;
		}

		private IACNode GetSitUpdateCommandNode()
		{
			IACNode commandNode = configServer.RetrieveByPathIfExists(GetSitUpdateCommandNodePath());
			return commandNode;
		}

		/// <summary>
		/// Used only for the existence check in HasSitStateNode; retrieval goes through the
		/// formatted SitStateAuditedSystemNodeName path instead.
		/// </summary>
		private string GetSitStateNodePath()
		{
			string updateTargetNodePath = StateInTimeConfigurationPaths.SitStateNodeName;
			var updateKeyNodePath = Path.Combine(updateTargetNodePath, this._auditedSystemIdentificator);

			return updateKeyNodePath;
		}

		/// <summary>
		/// Command path: UpdateSITCommandNodeName joined with the audited system id by
		/// Path.Combine.
		/// </summary>
		private string GetSitUpdateCommandNodePath()
		{
			string updateTargetNodePath = StateInTimeConfigurationPaths.UpdateSITCommandNodeName;
			var updateKeyCommandNodePath = Path.Combine(updateTargetNodePath, this._auditedSystemIdentificator);

			return updateKeyCommandNodePath;
		}
	}
}
