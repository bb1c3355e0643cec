/*
 * Keeps a state record for each product in the config server tree. The record is a node named
 * after the product description, under the state path. It holds Status, DateTime, Description and
 * CommandIdentificator attributes, plus LongTermContainers and DatabaseContainers children whose
 * container nodes hold session nodes. ReadState fetches the node again and maps it into a
 * StateInTimeStateConfiguration, while UpdateState replaces both container lists from a
 * configuration and stores the whole node. The node is cached in ctxNode, and a missing node is
 * created and stored with a default Completed state on first access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.AuditCoreHelpers;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Time;

namespace Ellavan.O365.AzureAd.StateInTime
{
	internal class StateInTimeConfigurator
	{
		/// <summary>
		/// Cached product node, reused by writes and replaced on each ReadState because that path
		/// skips the cache.
		/// </summary>
		private IACNode ctxNode;

		private readonly string ctxProductDescription;

		/// <summary>
		/// Maps stored Status text to enum values; writes search it by value, so a status absent
		/// here cannot be written.
		/// </summary>
		private readonly Dictionary<string, StateInTimeState> ctxConvertStatus = new Dictionary<string, StateInTimeState>
		{
			{
				"RunInProgress",
				StateInTimeState.RunInProgress
			},
			{
				"StopInProgress",
				StateInTimeState.StopInProgress
			},
			{
				"Completed",
				StateInTimeState.Completed
			},
			{
				"Failed",
				StateInTimeState.Failed
			},
			{
				"PartialCompleted",
				StateInTimeState.PartialCompleted
			},
			{
				"Stopped",
				StateInTimeState.Stopped
			}
		};

		private readonly IConfigServer ctxConfigServer;

		public StateInTimeConfigurator(string productDescription, IConfigServer configServer)
		{
			ctxProductDescription = productDescription;
			ctxConfigServer = configServer;
		}

		public StateInTimeStateConfiguration ReadState()
		{
			// skipCached: true fetches the node through RetrieveByPath on every call instead of
			// returning ctxNode.
			return GetStateInfo(CheckAndCreateNodeIfNotExists(skipCached: true));
		}

		private StateInTimeStateConfiguration GetStateInfo(IACNode node)
		{
			TraceHelper.TraceVerbose("Node structure:{0}", new object[] { node.ToStringPresentation(true) });
			// The indexer throws KeyNotFoundException if either container child is missing;
			// UpdateState requests both through GetOrCreateChild.
			IACNode longTermNode = node.ChildrenDict["LongTermContainers"];
			IACNode databaseNode = node.ChildrenDict["DatabaseContainers"];
			// Unknown Status text throws from the dictionary, and a CommandIdentificator that is
			// not GUID text throws from the Guid constructor.
			StateInTimeStateConfiguration configuration = new StateInTimeStateConfiguration
			{
				Status = ctxConvertStatus[node.GetAttributeString("Status")],
				StatusDateTime = ConvertStringToDateTime(node.GetAttributeString("DateTime")),
				Description = node.GetAttributeString("Description"),
				UpdateCommandIdentificator = new Guid(node.GetAttributeString("CommandIdentificator"))
			};
			configuration.LongTermContainers.AddRange(longTermNode.ChildrenDict.Values.Select((IACNode x) => ReadContainerInfo(x)));
			configuration.DatabaseContainers.AddRange(databaseNode.ChildrenDict.Values.Select((IACNode x) => ReadContainerInfo(x)));
			return configuration;
		}

		private DateTime ConvertStringToDateTime(string isoTimeString)
		{
			DateTime result;
			// The parse flag is not checked; the value returned is whatever the call left in the
			// out variable.
			DateTimeFunctions.TryParceIso8601String(isoTimeString, out result);
			return result;
		}

		private StateInTimeContainerInfo ReadContainerInfo(IACNode node)
		{
			StateInTimeContainerInfo containerInfo = new StateInTimeContainerInfo
			{
				ContainerGuid = new Guid(node.GetName())
			};
			// A missing ZeroSessionId reads as Guid.Empty, which matches the writer, since it
			// omits the attribute for an empty GUID.
			containerInfo.ZeroSessionIdentificator = new Guid(node.GetAttributeString("ZeroSessionId", Guid.Empty.ToString()));
			containerInfo.Sessions.AddRange(node.ChildrenDict.Values.Select((IACNode x) => ReadSessionInfo(x)));
			return containerInfo;
		}

		private StateInTimeSessionInfo ReadSessionInfo(IACNode node)
		{
			StateInTimeSessionInfo sessionInfo = new StateInTimeSessionInfo();
			// Session node names are the GUID strings written by CreateSessionNode.
			sessionInfo.Identificator = new Guid(node.GetName());
			sessionInfo.SessionDateTime = ConvertStringToDateTime(node.GetAttributeString("SessionDateTime"));
			return sessionInfo;
		}

		private IACNode CheckAndCreateNodeIfNotExists(bool skipCached = false)
		{
			if (ctxNode != null && !skipCached)
			{
				return ctxNode;
			}
			IACNode item = ctxConfigServer.RetrieveByPath(StateInTimeConfigStorePaths.SitStateNodeName);
			// Reads and writes both reach the same child, found under the state root by
			// ctxProductDescription.
			ctxNode = item.CheckChildByName(ctxProductDescription);
			if (ctxNode == null)
			{
				// ctxNode is set before UpdateState runs, so UpdateState's own call back here
				// returns the cached node and does not recurse.
				ctxNode = item.AddChild(ctxProductDescription);
				// A new node gets Completed status, the current time, an empty description and an
				// empty command GUID, and it is stored at once.
				UpdateState(GetDefaultState());
			}
			return ctxNode;
		}

		private StateInTimeStateConfiguration GetDefaultState()
		{
			return new StateInTimeStateConfiguration
			{
				Status = StateInTimeState.Completed,
				StatusDateTime = DateTime.UtcNow,
				Description = string.Empty,
				UpdateCommandIdentificator = Guid.Empty
			};
		}

		private void UpdateStatusAndDescription(IACNode node, StateInTimeState status, string description)
		{
			TraceHelper.TraceVerbose("Call UpdateSatusAndDescription for node {0}", new object[] { node.ToStringPresentation(true) });
			DateTime utcNow = DateTime.UtcNow;
			// Looks up the stored text from the enum value, so StopInProgress becomes
			// "StopInProgress"; First throws InvalidOperationException for a value absent from
			// ctxConvertStatus.
			node.SetAttribute("Status", ctxConvertStatus.First((KeyValuePair<string, StateInTimeState> x) => x.Value == status).Key);
			node.SetAttribute("Description", description);
			SetStateInTimeDateTimeNowUsingDateTime(node, utcNow);
		}

		private static void SetStateInTimeDateTimeNowUsingDateTime(IACNode node, DateTime dateTime)
		{
			// The time is converted to local time before ISO 8601 formatting; session dates are
			// written the same way.
			node.SetAttribute("DateTime", DateTimeFunctions.DateTimeToIso8601String(dateTime.ToLocalTime()));
		}

		public void UpdateState(StateInTimeStateConfiguration configuration)
		{
			IACNode iACNode = CheckAndCreateNodeIfNotExists();
			UpdateStatusAndDescription(iACNode, configuration.Status, configuration.Description);
			iACNode.SetAttribute("CommandIdentificator", configuration.UpdateCommandIdentificator);
			IACNode node = ConfigServerNodeHelper.GetOrCreateChild(iACNode, "LongTermContainers");
			IACNode node2 = ConfigServerNodeHelper.GetOrCreateChild(iACNode, "DatabaseContainers");
			// Both lists are cleared before rebuilding, so the stored containers equal the
			// configuration's lists instead of piling up.
			RemoveAllNodeChildren(node);
			RemoveAllNodeChildren(node2);
			configuration.LongTermContainers.ToList().ForEach(delegate(StateInTimeContainerInfo x)
			{
				node.AddChild(CreateStateInTimeContainerInfo(x));
			});
			configuration.DatabaseContainers.ToList().ForEach(delegate(StateInTimeContainerInfo x)
			{
				node2.AddChild(CreateStateInTimeContainerInfo(x));
			});
			// Persists the whole node with FullStore; none of the changes above reach the server
			// before this call.
			StoreStateNode();
		}

		private IACNode CreateStateInTimeContainerInfo(StateInTimeContainerInfo stateInTimeContainerInfo)
		{
			IACNode iACNode = ACNodeFactory.CreateNode(stateInTimeContainerInfo.ContainerGuid.ToString());
			// An empty GUID is left unwritten, and ReadContainerInfo restores it as the default.
			if (stateInTimeContainerInfo.ZeroSessionIdentificator != Guid.Empty)
			{
				iACNode.SetAttribute("ZeroSessionId", stateInTimeContainerInfo.ZeroSessionIdentificator.ToString());
			}
			stateInTimeContainerInfo.Sessions.ToList().ForEach(delegate(StateInTimeSessionInfo sessionInfo)
			{
				iACNode.AddChild(CreateSessionNode(sessionInfo));
			});
			return iACNode;
		}

		private IACNode CreateSessionNode(StateInTimeSessionInfo stateInTimeSessionInfo)
		{
			Guid identificator = stateInTimeSessionInfo.Identificator;
			DateTime sessionDateTime = stateInTimeSessionInfo.SessionDateTime;
			IACNode iACNode = ACNodeFactory.CreateNode(identificator.ToString());
			iACNode.SetAttribute("SessionDateTime", DateTimeFunctions.DateTimeToIso8601String(sessionDateTime.ToLocalTime()));
			return iACNode;
		}

		private void StoreStateNode()
		{
			TraceHelper.TraceVerbose("Node structure:{0}", new object[] { CheckAndCreateNodeIfNotExists().ToStringPresentation(true) });
			// Both calls return the cached ctxNode, which UpdateState has already obtained.
			ctxConfigServer.Store(CheckAndCreateNodeIfNotExists(), EnumStoreMode.FullStore);
		}

		// Lost from the tree: empties a node before its list is written again.
		private static void RemoveAllNodeChildren(IACNode node)
		{
			while (node.GetChildCount() > 0)
			{
				node.RemoveChildByIndex(0);
			}
		}
	}
}
