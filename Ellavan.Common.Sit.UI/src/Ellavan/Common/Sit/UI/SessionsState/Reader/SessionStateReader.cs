/*
 * Reads the session-upload state of one audited system from a tree of config-server nodes and
 * turns it into value objects. GetZeroSessionState takes the lock policy, walks from the system's
 * status node through fixed children to the container's latest session, and reads that session's
 * times and state. ReadContainersSessions merges container ids from two children of a caller's
 * node. For each container it builds the latest session's times and state plus a date-keyed map of
 * older sessions. GetHistoricalSessionsOnStorage fills a holder from two caller-supplied container
 * nodes, which it never disposes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.UI.ExtensionsAndHelpers;
using NodeKeys = SitConstants.NodeStrings.PathStrings.NodeKeys;
using ErrorKeys = SitConstants.NodeStrings.PathStrings.ErrorKeys;

namespace Ellavan.Common.Sit.UI.SessionsState.Reader
{
	public class SessionStateReader : ISessionStateReader
	{
		private readonly ILockPolicy _lockPolicy;
		/// <summary>
		/// Queried through Get() on every GetZeroSessionState call; a null result nulls the whole
		/// node chain, so the default state is returned.
		/// </summary>
		private readonly IProvider<IConfigServer> _configServerProvider;
		private readonly string _auditedSystemId;

		/// <summary>
		/// Every argument is checked up front, so later code never tests these fields for null; an
		/// empty system id is rejected as well.
		/// </summary>
		public SessionStateReader(string auditedSystemId, IProvider<IConfigServer> configServerProvider, ILockPolicy lockPolicy)
		{
			_auditedSystemId = Throw.IfNullOrEmptyElseReturn(auditedSystemId, "auditedSystemId cannot be null.");
			_configServerProvider = Throw.IfNullElseReturn(configServerProvider, "configServerProvider cannot be null.");
			_lockPolicy = Throw.IfNullElseReturn(lockPolicy, "lockPolicy cannot be null.");
		}

		/// <summary>
		/// Returns MinValue for both times and None as the state when any node on the path, or the
		/// latest-session node, is missing.
		/// </summary>
		public ZeroSessionUploadState GetZeroSessionState(ContainerKey containerKey)
		{
			IACNode zeroSessionUploadStateNode = null;
			var zeroSessionUploadState = new ZeroSessionUploadState(DateTime.MinValue, DateTime.MinValue, SessionState.None);
			// The lock is held across the whole walk and the attribute reads, and is released when
			// the using ends, including on the early return.
			using (new AutoLock(_lockPolicy))
			{
				// Each step uses ?. so a missing node makes every later node null;
				// GetLatestSessionNode then returns null and the early return fires.
				using (var sitStateStatusNode = _configServerProvider.Get()?.RetrieveByPathIfExists(SitStatusNodePathAccessor.SitStateStatusNodePath(_auditedSystemId)))
				{
					using (var allStorageSessionsNode = sitStateStatusNode?.CheckChildByName(NodeKeys.NodeKeyOne))
					{
						using (var containersRootNode = allStorageSessionsNode?.CheckChildByName(containerKey.Id.ToString()))
						{
							// The latest-session node is disposed by its own using block.
							using (zeroSessionUploadStateNode = GetLatestSessionNode(containersRootNode))
							{
							if (zeroSessionUploadStateNode == null)
							{
								return zeroSessionUploadState;
							}
							var lastInitiationAttempAttributeNode = zeroSessionUploadStateNode.CheckAttribute(NodeKeys.NodeKeyFour);
							var lastSucceededInitiationAttemtAttributeNode = zeroSessionUploadStateNode.CheckAttribute(NodeKeys.NodeKeyFive);
							var stateAttributeNode = zeroSessionUploadStateNode.CheckAttribute(NodeKeys.NodeKeyThree);
							// Missing attributes fall back to the string form of MinValue or the
							// None name, so parsing and conversion run the same way on every path;
							// a None string matches no lookup and converts to UISessionState.None.
							var lastInitiationAttemp = lastInitiationAttempAttributeNode?.GetString() ?? DateTime.MinValue.ToStringAttributeValue();
							var lastSucceededInitiationAttempt = lastSucceededInitiationAttemtAttributeNode?.GetString() ?? DateTime.MinValue.ToStringAttributeValue();
							var stateString = stateAttributeNode?.GetString() ?? UISessionState.None.ToString();

							zeroSessionUploadState = new ZeroSessionUploadState(
								lastInitiationAttemp.ParseDateTimeFromString(),
								lastSucceededInitiationAttempt.ParseDateTimeFromString(),
								ConvertStateStringToSessionState(stateString));
							}
						}
					}
				}
			}

			return zeroSessionUploadState;
		}

		/// <summary>
		/// Either node may be null; that source then adds nothing. Children are read but not
		/// disposed here.
		/// </summary>
		public ContainerHistoricalSessionsHolder GetHistoricalSessionsOnStorage(IACNode databaseContainerNode, IACNode ltsContainerNode)
		{
			var result = new ContainerHistoricalSessionsHolder();

			// The NodeKeyTwo attribute names one session id to leave out; new Guid(string) throws
			// FormatException if the value, or any child name below, is not a GUID.
			var previousSessionsIdsFromDb = databaseContainerNode?.CheckAttribute(NodeKeys.NodeKeyTwo);
			var previousSessionsIdset = Guid.Empty;
			if (previousSessionsIdsFromDb != null)
			{
				previousSessionsIdset = new Guid(previousSessionsIdsFromDb.GetString());
			}

			if (databaseContainerNode != null)
			{
				foreach (var sessionNode in databaseContainerNode.GetChildrenDict())
				{
					var sessionId = new Guid(sessionNode.Key);
					// With no attribute the id stays Guid.Empty and nothing is skipped; e.g.
					// attribute X with children X and Y adds only Y.
					if (previousSessionsIdset.Equals(Guid.Empty) || !sessionId.Equals(previousSessionsIdset))
					{
						var sessionInitiationTimeAttribute = sessionNode.Value.CheckAttribute(NodeKeys.NodeKeyFour);
						// Sessions without an initiation-time attribute are silently left out of
						// the holder.
						if (sessionInitiationTimeAttribute != null)
						{
							var initTime = sessionInitiationTimeAttribute.GetString().ParseDateTimeFromString();
							result.AddSession(initTime, SessionState.StoredInSqlDatabase, sessionId);
						}
					}
				}
			}

			if (ltsContainerNode != null)
			{
				// Unlike the first node, no session is skipped here; each child with the attribute
				// is added as Archived.
				foreach (var sessionNode in ltsContainerNode.GetChildrenDict())
				{
					var sessionId = new Guid(sessionNode.Key);
					var initTimeAttribute = sessionNode.Value.CheckAttribute(NodeKeys.NodeKeyFour);
					if (initTimeAttribute != null)
					{
						var initTime = initTimeAttribute.GetString().ParseDateTimeFromString();
						result.AddSession(initTime, SessionState.Archived, sessionId);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Throws on a null node; yields one entry per distinct container id found under either of
		/// the two children.
		/// </summary>
		public IDictionary<ContainerKey, ContainerSessionsStateExtended> ReadContainersSessions(IACNode auditedSystemNode)
		{
            Throw.IfNull(auditedSystemNode, "auditedSystemNode cannot be null.");

			var allContainersState = new Dictionary<ContainerKey, ContainerSessionsStateExtended>();

			using (var allContainersSessionsNode = auditedSystemNode?.CheckChildByName(ErrorKeys.ErrorKeyOne))
			using (var sitStateContainersNode = auditedSystemNode?.CheckChildByName(NodeKeys.NodeKeyOne))
			{
				// The two ids come from different child names of the same container, which is why
				// each child is looked up separately below.
				foreach (var containerGuid in GetContainersIds(sitStateContainersNode, allContainersSessionsNode))
				{
					var containerKey = new ContainerKey(containerGuid);
					using (var allContainersSessionForGivenContainerIdNode = allContainersSessionsNode?.CheckChildByName(containerKey.Id.ToString()))
					using (var sitStateContainersForGivenContainerIdNode = sitStateContainersNode?.CheckChildByName(containerGuid.ToString()))
					{
						allContainersState.Add(containerKey, GetHistoricalSessionsForContainer(sitStateContainersForGivenContainerIdNode, allContainersSessionForGivenContainerIdNode));
					}
				}
			}

			return allContainersState;
		}

		/// <summary>
		/// Keeps first-seen order: ids from the status children, then ids only present under the
		/// other node. Names are compared as parsed Guids, so differently cased spellings of one id
		/// collapse into one entry.
		/// </summary>
		private IEnumerable<Guid> GetContainersIds(IACNode sitStateContainersNode, IACNode allContainersSessionsNode)
		{
			var uniqueContainersIds = new List<Guid>();

			if (sitStateContainersNode != null)
			{
				foreach (var containerIdString in sitStateContainersNode.GetChildrenDict())
				{
					var containerId = new Guid(containerIdString.Key);
					if (uniqueContainersIds.Contains(containerId))
					{
						continue;
					}

					uniqueContainersIds.Add(containerId);
				}
			}

			if (allContainersSessionsNode != null)
			{
				foreach (var containerIdString in allContainersSessionsNode.GetChildrenDict())
				{
					var containerId = new Guid(containerIdString.Key);
					if (!uniqueContainersIds.Contains(containerId))
					{
						uniqueContainersIds.Add(containerId);
					}
				}
			}

			return uniqueContainersIds;
		}

		private ContainerSessionsStateExtended GetHistoricalSessionsForContainer(IACNode sitStateContainersForGivenContainerIdNode, IACNode allContainersSessionForGivenContainerIdNode)
		{
			// With no NodeKeyTwo attribute, the Guid.Empty string is used as the child name. If no
			// such child exists, the latest node is null, both times are MinValue and the state is
			// None.
			string databaseLatestProcessedSessionId = (sitStateContainersForGivenContainerIdNode?.CheckAttribute(NodeKeys.NodeKeyTwo))?.GetString()
				?? Guid.Empty.ToString();

			using (var containerStatusLatestSessionNode = sitStateContainersForGivenContainerIdNode?.CheckChildByName(databaseLatestProcessedSessionId))
			{
				var lastInitiationTime = GetTimeFromAttribute(containerStatusLatestSessionNode, NodeKeys.NodeKeyFour);
				var lastInitiationAttempt = GetTimeFromAttribute(containerStatusLatestSessionNode, NodeKeys.NodeKeyFive);

				var historicalContainerSessionsNodesSet = allContainersSessionForGivenContainerIdNode?.GetChildrenDict()
					.Select(kvp => kvp.Value)
					.ToList() ?? Enumerable.Empty<IACNode>().ToList();

				// The latest session is excluded here so it is reported only through the
				// latest-session fields, not also in the historical map.
				var historicalContainerSessionsNodesGet = sitStateContainersForGivenContainerIdNode?.GetChildrenDict()
					.Select(kvp => kvp.Value)
					.Where(node => node.Name != databaseLatestProcessedSessionId)
					.ToList() ?? Enumerable.Empty<IACNode>().ToList();

				// The finally block disposes every child node from both lists even if building the
				// result throws; the latest node is disposed by the enclosing using.
				try
				{
					return new ContainerSessionsStateExtended(
						lastInitiationTime,
						lastInitiationAttempt,
						GetLatestSessionSessionState(containerStatusLatestSessionNode),
						GetHistoricalContainerSessionState(historicalContainerSessionsNodesSet, historicalContainerSessionsNodesGet));
				}
				finally
				{
					foreach (var node in historicalContainerSessionsNodesSet)
					{
						node.Dispose();
					}

					foreach (var node in historicalContainerSessionsNodesGet)
					{
						node.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// Returns the child named by the NodeKeyTwo attribute, or null; the caller owns and must
		/// dispose the returned node.
		/// </summary>
		private IACNode GetLatestSessionNode(IACNode containersRootNode)
		{
			if (containersRootNode == null)
			{
				return null;
			}

			var latestSessionIdAttribute = containersRootNode.CheckAttribute(NodeKeys.NodeKeyTwo);
			if (latestSessionIdAttribute != null)
			{
				var sessionNode = latestSessionIdAttribute.GetString();
				return containersRootNode.CheckChildByName(sessionNode);
			}

			return null;
		}

		/// <summary>
		/// Compares against three looked-up strings in order; any other value, null included, maps
		/// to None.
		/// </summary>
		private SessionState ConvertStateStringToSessionState(string stringValue)
		{
			if (stringValue == ResourceLoader.Lookup(72555382))
			{
				return UISessionState.Completed.ConvertToSessionState();
			}
			if (stringValue == ResourceLoader.Lookup(72555334))
			{
				return UISessionState.RunInProgress.ConvertToSessionState();
			}
			if (stringValue == ResourceLoader.Lookup(72555306))
			{
				return UISessionState.NotUploaded.ConvertToSessionState();
			}

			return UISessionState.None.ConvertToSessionState();
		}

		/// <summary>
		/// A null node or missing attribute gives DateTime.MinValue, which equals default(DateTime)
		/// and is what the historical loops test for.
		/// </summary>
		private DateTime GetTimeFromAttribute(IACNode node, string attributeName)
		{
			var attribute = node?.CheckAttribute(attributeName);
			if (attribute != null)
			{
				var date = attribute.GetString().ParseDateTimeFromString();
				return date.DiscardSeconds();
			}

			return DateTime.MinValue;
		}

		private SessionState GetLatestSessionSessionState(IACNode node)
		{
			var latestSessionStateAttribute = node?.CheckAttribute(NodeKeys.NodeKeyThree);
			if (latestSessionStateAttribute != null)
			{
				return ConvertStateStringToSessionState(latestSessionStateAttribute.GetString());
			}

			return SessionState.None;
		}

		/// <summary>
		/// The second loop runs after the first, so a time present in both lists ends as
		/// StoredInSqlDatabase. Two sessions with equal adjusted times keep only the later-written
		/// state. The first list reads ErrorKeyTwo, the second NodeKeyFour.
		/// </summary>
		private Dictionary<DateTime, SessionState> GetHistoricalContainerSessionState(IEnumerable<IACNode> sessionNodesSet, IEnumerable<IACNode> sessionNodesGet)
		{
			var lastSeenSessionTimes = new Dictionary<DateTime, SessionState>();

			foreach (var node in sessionNodesSet)
			{
				var date = GetTimeFromAttribute(node, ErrorKeys.ErrorKeyTwo);
				// Nodes lacking the attribute yield MinValue and are skipped rather than stored
				// under that key.
				if (date == default)
				{
					continue;
				}

				lastSeenSessionTimes[date] = SessionState.Archived;
			}

			foreach (var node in sessionNodesGet)
			{
				var date = GetTimeFromAttribute(node, NodeKeys.NodeKeyFour);
				if (date == default)
				{
					continue;
				}

				lastSeenSessionTimes[date] = SessionState.StoredInSqlDatabase;
			}

			return lastSeenSessionTimes;
		}
	}
}
