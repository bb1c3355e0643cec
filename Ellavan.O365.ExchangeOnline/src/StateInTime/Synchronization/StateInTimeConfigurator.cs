/*
 * Reads and writes the state-in-time state of one audited system in the configuration server. The
 * state lives in a child node, named by the audited-system id, under the state root, and is
 * created with a default Completed state on first access. ReadState always reloads the node and
 * converts its attributes and its container and session child nodes into a state object.
 * UpdateState reuses the cached node, rewrites its attributes, replaces both container groups
 * wholesale and stores the node. State strings and the enum are translated through one map in both
 * directions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Time;
using TraceHelper = Ellavan.Common.Services.TraceHelper;

namespace Ellavan.O365.ExchangeOnline.StateInTime.Synchronization
{
	public partial class StateInTimeConfigurator
	{
		private readonly string _auditedSystemIdentificator;
		private readonly IConfigServer _configServer;
		private IACNode _sitStateAuditedSystemNode;
		/// <summary>
		/// Used both ways: a keyed lookup on read, and a search by value on write, where an enum
		/// value not listed here makes First throw InvalidOperationException.
		/// </summary>
		private readonly Dictionary<string, StateInTimeState> _stateInTimeStateMap = new Dictionary<string, StateInTimeState>
		{
			{StateInTimeConfigStorePaths.StateRunInProgressValue, StateInTimeState.RunInProgress},
			{StateInTimeConfigStorePaths.StateStopInProgressValue, StateInTimeState.StopInProgress},
			{StateInTimeConfigStorePaths.StateCompletedValue, StateInTimeState.Completed},
			{StateInTimeConfigStorePaths.StateFailedValue, StateInTimeState.Failed},
			{StateInTimeConfigStorePaths.StateCompletedPartiallyValue, StateInTimeState.PartialCompleted},
			{StateInTimeConfigStorePaths.StateStoppedValue, StateInTimeState.Stopped}
		};

		public StateInTimeConfigurator(string auditedSystemIdentificator, IConfigServer configServer)
		{
			_auditedSystemIdentificator = auditedSystemIdentificator;
			_configServer = configServer;
		}

		public StateInTimeStateConfiguration ReadState()
		{
			return ConvertConfigurationStorageNodeToStateInTimeState(GetSitStateNode(true));
		}

		private StateInTimeStateConfiguration ConvertConfigurationStorageNodeToStateInTimeState(IACNode node)
		{
			TraceHelper.TraceVerbose(DataProcessing.Utils.d32, new object[] { node.ToStringPresentation(true) });
			// Both group children are expected to exist; UpdateState creates them, and it also
			// runs when the node is first created.
			IACNode longTermContainers = node.ChildrenDict[StateInTimeConfigStorePaths.LongTermStorageNodeName];
			IACNode databaseContainers = node.ChildrenDict[StateInTimeConfigStorePaths.DatabaseNodeName];
			// An unknown state string throws KeyNotFoundException from the map lookup, and a
			// malformed command guid throws FormatException.
			var result = new StateInTimeStateConfiguration()
			{
				Status = _stateInTimeStateMap[node.GetAttributeString(StateInTimeConfigStorePaths.StateAttribute)],
				StatusDateTime = GetDateTimeFromString(node.GetAttributeString(StateInTimeConfigStorePaths.StatusDateTimeAttribute)),
				Description = node.GetAttributeString(StateInTimeConfigStorePaths.DescriptionAttribute),
				UpdateCommandIdentificator = new Guid(node.GetAttributeString(StateInTimeConfigStorePaths.UpdateCommandGUIDAttribute))
			};
			result.LongTermContainers.AddRange(longTermContainers.ChildrenDict.Values.Select(ConverNodeToSitContainerInfoItem));
			result.DatabaseContainers.AddRange(databaseContainers.ChildrenDict.Values.Select(ConverNodeToSitContainerInfoItem));
			return result;
		}

		private DateTime GetDateTimeFromString(string value)
		{
			// The success flag is not checked; whatever value the parser left in the out parameter
			// is returned.
			DateTimeFunctions.TryParceIso8601String(value, out var result);
			return result;
		}

		private StateInTimeContainerInfo ConverNodeToSitContainerInfoItem(IACNode node)
		{
			var result = new StateInTimeContainerInfo
			{
				ContainerGuid = new Guid(node.GetName()),
				ZeroSessionIdentificator = new Guid(node.GetAttributeString(StateInTimeConfigStorePaths.ZeroSessionIdentificatorAttribute, Guid.Empty.ToString()))
			};
			result.Sessions.AddRange(node.ChildrenDict.Values.Select(ConvertNodeToStateInTimeSessionInfo));
			return result;
		}

		private StateInTimeSessionInfo ConvertNodeToStateInTimeSessionInfo(IACNode node)
		{
			return new StateInTimeSessionInfo
			{
				Identificator = new Guid(node.GetName()),
				SessionDateTime = GetDateTimeFromString(node.GetAttributeString(StateInTimeConfigStorePaths.SessionTimeDateTimeAttribute))
			};
		}

		private IACNode GetSitStateNode(bool forceReload)
		{
			// ReadState passes true and always refetches from the server; UpdateState and
			// StoreConfigurationToStorage pass false and reuse the cached node.
			if (_sitStateAuditedSystemNode != null && !forceReload)
				return _sitStateAuditedSystemNode;
			IACNode sitState = _configServer.RetrieveByPath(StateInTimeConfigStorePaths.SitStateNodeName);
			_sitStateAuditedSystemNode = sitState.CheckChildByName(_auditedSystemIdentificator);
			if (_sitStateAuditedSystemNode != null)
				return _sitStateAuditedSystemNode;
			// The field is set before UpdateState runs, so its GetSitStateNode(false) returns this
			// new node instead of fetching again; UpdateState then writes the default state and
			// stores it.
			_sitStateAuditedSystemNode = sitState.AddChild(_auditedSystemIdentificator);
			UpdateState(CreateDefaultSitState());
			return _sitStateAuditedSystemNode;
		}

		private StateInTimeStateConfiguration CreateDefaultSitState()
		{
			return new StateInTimeStateConfiguration() { Status = StateInTimeState.Completed, StatusDateTime = DateTime.UtcNow, Description = string.Empty, UpdateCommandIdentificator = Guid.Empty };
		}

		private void SetStateInTimeStateToNode(IACNode node, StateInTimeState state, string description)
		{
			TraceHelper.TraceVerbose(DataProcessing.Utils.d39, new object[] { node.ToStringPresentation(true) });
			// The stored status time is always the moment of writing; the state object's
			// StatusDateTime is not used here.
			DateTime statusDateTime = DateTime.UtcNow;
			node.SetAttribute(StateInTimeConfigStorePaths.StateAttribute, _stateInTimeStateMap.First(item => item.Value == state).Key);
			node.SetAttribute(StateInTimeConfigStorePaths.DescriptionAttribute, description);
			SetTime(node, statusDateTime);
		}

		private static void SetTime(IACNode node, DateTime time)
		{
			// The time is converted to local time before formatting: a UTC value of 12:00Z is
			// stored as 14:00 on a machine two hours ahead, while a Local value is unchanged.
			node.SetAttribute(StateInTimeConfigStorePaths.StatusDateTimeAttribute, DateTimeFunctions.DateTimeToIso8601String(time.ToLocalTime()));
		}

		public void UpdateState(StateInTimeStateConfiguration sitState)
		{
			IACNode node = GetSitStateNode(false);
			SetStateInTimeStateToNode(node, sitState.Status, sitState.Description);
			node.SetAttribute(StateInTimeConfigStorePaths.UpdateCommandGUIDAttribute, sitState.UpdateCommandIdentificator);
			IACNode longTermStorageNode = node.GetOrCreateChild(StateInTimeConfigStorePaths.LongTermStorageNodeName);
			IACNode databaseNode = node.GetOrCreateChild(StateInTimeConfigStorePaths.DatabaseNodeName);
			// Both groups are cleared and rebuilt from the lists, so entries removed from the
			// lists disappear from the store.
			RemoveAllContainerNodes(longTermStorageNode);
			RemoveAllContainerNodes(databaseNode);
			sitState.LongTermContainers.ToList().ForEach(item => longTermStorageNode.AddChild(CreateNode(item)));
			sitState.DatabaseContainers.ToList().ForEach(item => databaseNode.AddChild(CreateNode(item)));
			StoreConfigurationToStorage();
		}

		// Lost from the tree: empties a container group before its list is written again.
		private static void RemoveAllContainerNodes(IACNode node)
		{
			while (node.GetChildCount() > 0)
			{
				node.RemoveChildByIndex(0);
			}
		}

		private IACNode CreateNode(StateInTimeContainerInfo container)
		{
			IACNode node = ACNodeFactory.CreateNode(container.ContainerGuid.ToString());
			if (container.ZeroSessionIdentificator != Guid.Empty)
				node.SetAttribute(StateInTimeConfigStorePaths.ZeroSessionIdentificatorAttribute, container.ZeroSessionIdentificator.ToString());
			container.Sessions.ToList().ForEach(item => node.AddChild(CreateNode(item)));
			return node;
		}

		private IACNode CreateNode(StateInTimeSessionInfo session)
		{
			Guid identificator = session.Identificator;
			IACNode node = ACNodeFactory.CreateNode(identificator.ToString());
			DateTime localTime = session.SessionDateTime;
			// Session times go through ToLocalTime like the status time; this conversion treats a
			// value of Kind Unspecified as UTC.
			node.SetAttribute(StateInTimeConfigStorePaths.SessionTimeDateTimeAttribute, DateTimeFunctions.DateTimeToIso8601String(localTime.ToLocalTime()));
			return node;
		}

		private void StoreConfigurationToStorage()
		{
			TraceHelper.TraceVerbose(DataProcessing.Utils.d55, new object[] { GetSitStateNode(false).ToStringPresentation(true) });
			// Writes the whole audited-system node, including both rebuilt groups, in
			// insert-or-update mode.
			_configServer.Store(GetSitStateNode(false), EnumStoreMode.ModeInsertOrUpdate);
		}
	}
}
