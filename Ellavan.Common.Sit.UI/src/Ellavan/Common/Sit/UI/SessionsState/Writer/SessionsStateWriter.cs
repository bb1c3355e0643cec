/*
 * Persists per-container session state into a configuration node tree under the audited system's
 * status node, and prunes container nodes that are no longer wanted. Every public method takes the
 * lock policy first. It then walks or creates the path SecondaryLabel, auditedSystemId, which has
 * two sibling branches, NodeKeyOne and ErrorKeyOne. Each branch holds one child per container Id.
 * A container is written by reading its stored historical sessions through the session reader,
 * clearing both of its container nodes and rewriting them. Each public method stores its changes
 * through the config server after all of its edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.AuditCore;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Keys;
using Ellavan.Common.Sit.LockPolicy;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.UI.ExtensionsAndHelpers;
using Ellavan.Common.Sit.UI.SessionsState.Reader;
using Ellavan.Common.Sit.UI.Status;

namespace Ellavan.Common.Sit.UI.SessionsState.Writer
{
	public class SessionsStateWriter : ISessionsStateWriter
	{
		private readonly IProvider<IConfigServer> configServerProvider;

		private readonly string auditedSystemId;

		private readonly ILockPolicy lockPolicy;

		private readonly ISessionStateReader sessionReader;

		/// <summary>
		/// configServerProvider and lockPolicy are passed through Throw.IfNullElseReturn and
		/// auditedSystemId through Throw.IfNullOrEmptyElseReturn; sessionReader is assigned as
		/// given.
		/// </summary>
		public SessionsStateWriter(IProvider<IConfigServer> configServerProvider, string auditedSystemId, ISessionStateReader sessionReader, ILockPolicy lockPolicy)
		{
			this.sessionReader       = sessionReader;
			this.configServerProvider = Throw.IfNullElseReturn(configServerProvider, "configServerProvider");
			this.auditedSystemId      = Throw.IfNullOrEmptyElseReturn(auditedSystemId, "auditedSystemId");
			this.lockPolicy           = Throw.IfNullElseReturn(lockPolicy, "lockPolicy");
		}

		public void WriteContainerSessionState(ContainerKey containerKey, ContainerSessionsStateExtended sessionsState)
		{
			// The lock covers the whole read, clear, rewrite and store sequence, so writers
			// sharing this lock policy do not interleave on the same container nodes.
			using (new AutoLock(this.lockPolicy))
			{
var config = this.configServerProvider.Get();
				using (var statusNode = config.RetrieveByPath(SitConstants.NodeStrings.SecondaryLabel))
				{
					// Each level is looked up with CheckChildByName and added only when absent, so
					// repeated calls reuse existing nodes rather than adding siblings with the
					// same name.
					using (var systemStatusNode = statusNode.CheckChildByName(this.auditedSystemId) ?? statusNode.AddChild(this.auditedSystemId))
					{
						using (var sessionsStateSystemNode = systemStatusNode.CheckChildByName(SitConstants.NodeStrings.PathStrings.NodeKeys.NodeKeyOne) ?? systemStatusNode.AddChild(SitConstants.NodeStrings.PathStrings.NodeKeys.NodeKeyOne))
						{
							using (var zeroSessionContainerNode = sessionsStateSystemNode.CheckChildByName(containerKey.Id.ToString()) ?? sessionsStateSystemNode.AddChild(containerKey.Id.ToString()))
							{
								using (var systemHistoricalSessionsStateNode = systemStatusNode.CheckChildByName(SitConstants.NodeStrings.PathStrings.ErrorKeys.ErrorKeyOne) ??
								                                               systemStatusNode.AddChild(SitConstants.NodeStrings.PathStrings.ErrorKeys.ErrorKeyOne))
								{
									using (var historicalSessionsContainerNode =
									       systemHistoricalSessionsStateNode.CheckChildByName(containerKey.Id.ToString()) ?? systemHistoricalSessionsStateNode.AddChild(containerKey.Id.ToString()))
									{
										this.WriteSessionsState(sessionsState, zeroSessionContainerNode, historicalSessionsContainerNode);
										// systemStatusNode is the common parent of both branches,
										// so one Store call covers the zero-session and historical
										// container changes.
										config.Store(systemStatusNode, (EnumStoreMode)3);
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// The walk matches WriteContainerSessionState, but the shared parent nodes are opened once
		/// and Store runs once after every map entry is written. An empty map still creates the
		/// parent nodes and stores them.
		/// </summary>
		public void WriteSessionsState(IDictionary<ContainerKey, ContainerSessionsStateExtended> map)
		{
			using (new AutoLock(this.lockPolicy))
			{
var config = this.configServerProvider.Get();
				using (var statusNode = config.RetrieveByPath(SitConstants.NodeStrings.SecondaryLabel))
				{
					using (var systemStatusNode = statusNode.CheckChildByName(this.auditedSystemId) ?? statusNode.AddChild(this.auditedSystemId))
					{
						using (var sessionsStateSystemNode = systemStatusNode.CheckChildByName(SitConstants.NodeStrings.PathStrings.NodeKeys.NodeKeyOne) ?? systemStatusNode.AddChild(SitConstants.NodeStrings.PathStrings.NodeKeys.NodeKeyOne))
						{
							using (var systemHistoricalSessionsStateNode = systemStatusNode.CheckChildByName(SitConstants.NodeStrings.PathStrings.ErrorKeys.ErrorKeyOne) ??
							                                               systemStatusNode.AddChild(SitConstants.NodeStrings.PathStrings.ErrorKeys.ErrorKeyOne))
							{
								foreach (var keyValuePair in map)
								{
									// The per-container nodes are disposed at the end of each
									// iteration; only the branch nodes live for the whole loop.
									using (var zeroSessionContainerNode = sessionsStateSystemNode.CheckChildByName(keyValuePair.Key.Id.ToString()) ?? sessionsStateSystemNode.AddChild(keyValuePair.Key.Id.ToString()))
									{
										using (var historicalSessionsContainerNode =
										       systemHistoricalSessionsStateNode.CheckChildByName(keyValuePair.Key.Id.ToString()) ?? systemHistoricalSessionsStateNode.AddChild(keyValuePair.Key.Id.ToString()))
										{
											this.WriteSessionsState(keyValuePair.Value, zeroSessionContainerNode, historicalSessionsContainerNode);
										}
									}
								}

								config.Store(systemStatusNode, (EnumStoreMode)3);
							}
						}
					}
				}
			}
		}

		public void RemoveDeletedContainers(ICollection<ContainerKey> availableContainers, ICancellationToken cancellationToken)
		{
			using (new AutoLock(this.lockPolicy))
			{
				// If Get returns null or the status node path does not exist, sitStateStatusNode
				// is null and the method returns without changes.
				using (var sitStateStatusNode = this.configServerProvider.Get()
				                                    ?.RetrieveByPathIfExists(SitStatusNodePathAccessor.SitStateStatusNodePath(this.auditedSystemId)))
				{
					if (sitStateStatusNode == null)
					{
						return;
					}

					using (var historicalSessionStateNode = sitStateStatusNode?.CheckChildByName(SitConstants.NodeStrings.PathStrings.ErrorKeys.ErrorKeyOne))
					{
						using (var sessionStatusNode = sitStateStatusNode?.CheckChildByName(SitConstants.NodeStrings.PathStrings.NodeKeys.NodeKeyOne))
						{
							// A branch that is missing comes back null from CheckChildByName and
							// is skipped inside RemoveDeletedContainerNode.
							this.RemoveDeletedContainerNode(sessionStatusNode, availableContainers, cancellationToken);
							this.RemoveDeletedContainerNode(historicalSessionStateNode, availableContainers, cancellationToken);

							// Store runs when at least one branch exists, even if no container was
							// removed.
							if (sessionStatusNode != null || historicalSessionStateNode != null)
							{
								this.configServerProvider.Get().Store(sitStateStatusNode, (EnumStoreMode)3);
							}
						}
					}
				}
			}
		}

		public void RemoveContainerSessions(ContainerKey containerKey)
		{
			using (new AutoLock(this.lockPolicy))
			{
				using (var statusNode = this.configServerProvider.Get().RetrieveByPath(SitStatusNodePathAccessor.SitStateStatusNodePath(this.auditedSystemId)))
				{
					using (var historicalSessionStateNode = statusNode.CheckChildByName(SitConstants.NodeStrings.PathStrings.ErrorKeys.ErrorKeyOne))
					{
						using (var sessionStatusNode = statusNode.CheckChildByName(SitConstants.NodeStrings.PathStrings.NodeKeys.NodeKeyOne))
						{
							using (var sessionStatusContainerNode = sessionStatusNode?.CheckChildByName(containerKey.Id.ToString()))
							{
								using (var historicalSessionStateContainerNode = historicalSessionStateNode?.CheckChildByName(containerKey.Id.ToString()))
								{
									// The direct children of each container node are removed and
									// deleted by path before the container node itself. Container
									// nodes that were not found are null and are ignored by both
									// helpers.
									this.RemoveChildNodeRecursive(sessionStatusContainerNode);
									this.RemoveChildNodeRecursive(historicalSessionStateContainerNode);

									this.RemoveContainerNode(sessionStatusNode, sessionStatusContainerNode);
									this.RemoveContainerNode(historicalSessionStateNode, historicalSessionStateContainerNode);
									this.configServerProvider.Get().Store(statusNode, (EnumStoreMode)3);
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Order matters. The stored sessions are read before the container nodes are cleared,
		/// because clearing removes the children the reader looks at. The holder captured here then
		/// supplies the node names for the rewrite.
		/// </summary>
		private void WriteSessionsState(ContainerSessionsStateExtended sessionsState, IACNode zeroContainerStatusNode, IACNode historicalContainerStatusNode)
		{
			var historicalSessionsHolder = this.sessionReader.GetHistoricalSessionsOnStorage(zeroContainerStatusNode, historicalContainerStatusNode);

			this.RemoveChildNodeRecursive(zeroContainerStatusNode);
			this.RemoveChildNodeRecursive(historicalContainerStatusNode);

			this.WriteHistoricalSessionsToStorage(zeroContainerStatusNode, historicalContainerStatusNode, sessionsState, historicalSessionsHolder);
			this.WriteZeroSessionDateTimeToStorage(zeroContainerStatusNode, sessionsState.ZeroSessionDateTime, sessionsState.ZeroSessionState, sessionsState.ZeroSessionLastCompletedDateTime);
		}

		private void WriteHistoricalSessionsToStorage(
			IACNode            zeroContainerStatusNode,
			IACNode            historicalContainerStatusNode,
			ContainerSessionsState          containerSession,
			ContainerHistoricalSessionsHolder historicalSessionsHolder)
		{
			// An entry whose time matches the zero session time or DateTime.MinValue under
			// EqualsUpToSeconds is skipped. The zero session is written separately by
			// WriteZeroSessionDateTimeToStorage.
			foreach (var kvp in containerSession.HistoricalSessionsState)
			{
				if (kvp.Key.EqualsUpToSeconds(containerSession.ZeroSessionDateTime))
				{
					continue;
				}

				if (kvp.Key.EqualsUpToSeconds(DateTime.MinValue))
				{
					continue;
				}

				// Unknown or NeverStarted throws, which propagates out of the public write method
				// before config.Store is reached.
				if (kvp.Value == SessionState.Unknown || kvp.Value == SessionState.NeverStarted)
				{
					throw new ArgumentException($"Storing state '{kvp.Value}' in historical sessions state node is not permitted.");
				}

				switch (kvp.Value)
				{
					// Succeeded sessions go under the container node from the NodeKeyOne branch.
					// Processing sessions go under the container node from the ErrorKeyOne branch.
					case SessionState.Succeeded:
						this.WriteHistoricalSessionNode(zeroContainerStatusNode, kvp.Key, kvp.Value, historicalSessionsHolder);
						break;
					case SessionState.Processing:
						this.WriteHistoricalSessionNode(historicalContainerStatusNode, kvp.Key, kvp.Value, historicalSessionsHolder);
						break;
					default:
					case SessionState.Unknown:
					case SessionState.NeverStarted:
						throw new ArgumentException($"Historical Session state for data time  {kvp.Key} is '{kvp.Value}'");
				}
			}
		}

		private void WriteHistoricalSessionNode(
			IACNode nodeForSaving,
			DateTime             dataTime,
			SessionState         state,
			ContainerHistoricalSessionsHolder sessionsInfo)
		{
			// The child is always added, never looked up. This relies on the caller having cleared
			// the container node first. Its name is the GUID the holder returns for this time and
			// state, and the ErrorKeyTwo attribute holds the data time.
			using (var sessionNode = nodeForSaving.AddChild(sessionsInfo.GetOrCreateSessionGuid(dataTime, state).ToString()))
			{
				sessionNode.SetAttribute(SitConstants.NodeStrings.PathStrings.ErrorKeys.ErrorKeyTwo, dataTime.ToStringAttributeValue());
			}
		}

		private void WriteZeroSessionDateTimeToStorage(IACNode zeroContainerStatusNode, DateTime dateTime, SessionState state, DateTime lastCompletedDataTime)
		{
			// When the zero session time is MinValue, nothing is written, so after the clear the
			// container has no zero session child.
			if (dateTime == DateTime.MinValue || dateTime.EqualsUpToSeconds(DateTime.MinValue))
			{
				return;
			}

			using (var zeroSessionNode = this.CheckZeroSessionNode(zeroContainerStatusNode))
			{
				// NodeKeyFour holds the session time and NodeKeyThree the state after
				// ConvertToUISessionState.
				zeroSessionNode.SetAttribute(SitConstants.NodeStrings.PathStrings.NodeKeys.NodeKeyFour, dateTime.ToStringAttributeValue());
				zeroSessionNode.SetAttribute(SitConstants.NodeStrings.PathStrings.NodeKeys.NodeKeyThree, state.ConvertToUISessionState().ToString());

				// NodeKeyFive is written only when a last completed time is set. Otherwise the
				// attribute is not written on this call.
				if (lastCompletedDataTime != DateTime.MinValue)
				{
					zeroSessionNode.SetAttribute(SitConstants.NodeStrings.PathStrings.NodeKeys.NodeKeyFive, lastCompletedDataTime.ToStringAttributeValue());
				}
			}
		}

		/// <summary>
		/// Keeps the zero session's node name stable across rewrites. A name already stored in the
		/// container's NodeKeyTwo attribute is reused. A new GUID is generated and recorded in that
		/// attribute only when the attribute is missing. After the caller's clear, the child lookup
		/// normally misses, and AddChild recreates the node under the same name. The caller
		/// disposes the returned node.
		/// </summary>
		private IACNode CheckZeroSessionNode(IACNode zeroContainerStatusNode)
		{
			var    zeroAttrVal = zeroContainerStatusNode.CheckAttribute(SitConstants.NodeStrings.PathStrings.NodeKeys.NodeKeyTwo)?.GetString();
			string zeroSessionNode;
			if (zeroAttrVal == null)
			{
				var zeroSessionGuid = Guid.NewGuid();
				zeroSessionNode = zeroSessionGuid.ToString();
			}
			else
			{
				zeroSessionNode = zeroAttrVal;
			}

			var zeroAttribute = zeroContainerStatusNode.CheckAttribute(SitConstants.NodeStrings.PathStrings.NodeKeys.NodeKeyTwo);
			if (zeroAttribute == null)
			{
				zeroContainerStatusNode.SetAttribute(SitConstants.NodeStrings.PathStrings.NodeKeys.NodeKeyTwo, zeroSessionNode);
			}

			return zeroContainerStatusNode.CheckChildByName(zeroSessionNode) ?? zeroContainerStatusNode.AddChild(zeroSessionNode);
		}

		private void RemoveDeletedContainerNode(IACNode containerNodeHolder, ICollection<ContainerKey> availableContainers, ICancellationToken cancellationToken)
		{
			if (containerNodeHolder == null || availableContainers == null)
			{
				return;
			}

			// The children are copied with ToList before any removal, so the loop does not
			// enumerate a collection it is changing. The cancellation token is applied through
			// ToCancellableEnumerable.
			foreach (var containerNodePair in containerNodeHolder.GetChildrenDict().ToList().ToCancellableEnumerable(cancellationToken))
			{
				// Children whose names do not parse as a GUID are left in place.
				if (!Guid.TryParse(containerNodePair.Value.Name, out var containerGuid))
				{
					continue;
				}

				var containerNode = new ContainerKey(containerGuid);

				// A child is removed when its GUID, wrapped in a ContainerKey, is not contained in
				// availableContainers.
				if (!availableContainers.Contains(containerNode))
				{
					this.RemoveContainerNode(containerNodeHolder, containerNodePair.Value);
				}
			}
		}

		private void RemoveContainerNode(IACNode containerNodeHolder, IACNode containerNode)
		{
			// Both nulls are ignored, so callers can pass lookups that found nothing.
			if (containerNodeHolder == null || containerNode == null)
			{
				return;
			}

			// The child is detached from the in-memory holder, and its path is also deleted on the
			// config server.
			containerNodeHolder.RemoveChild(containerNode);
			this.configServerProvider.Get().DeleteByPath(containerNode.Path);
		}

		private void RemoveChildNodeRecursive(IACNode node)
		{
			if (node == null)
			{
				return;
			}

			// Only direct children are removed. The list is built before any removal, so
			// RemoveChild does not change what is being iterated.
			var childrenNodes = node.GetChildrenDict().Select(pair => pair.Value).ToList();

			try
			{
				foreach (var childNode in childrenNodes)
				{
					this.RemoveContainerNode(node, childNode);
				}
			}
			finally
			{
				// Every child node is disposed, even if a removal throws partway through the list.
				foreach (var childNode in childrenNodes)
				{
					childNode.Dispose();
				}
			}
		}
	}
}
