/*
 * Two ways to reach a collector's configuration. CollectorNode turns a managed-object id and a
 * collector id into string paths and fetches each node through the config server on every call.
 * CollectorNode2 wraps a collector node that is already loaded and navigates relative to it. Both
 * pass item lookup by value through an overridable hook to NodeUtils. Both dispose the scope-items
 * container after reading its children.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
	public class CollectorNode : ICollectorNode, IDisposable
	{
		private readonly string collectorPath;
		private readonly IConfigServer server;
		private readonly string managedObjectPath;

		public CollectorNode(IConfigServer server, string managedObjectId, string collectorId)
		{
			this.server = server;
			// Root, then ManagedObjects, then the managed-object id; the collector path below
			// extends this.
			managedObjectPath = NodeExtensions.BuildPath(
				Interfaces.Nodes.Root.Name,
				Interfaces.Nodes.Root.ManagedObjects.Name,
				managedObjectId);
			// Managed object, then AuditedSystems, then the collector id. This two-level gap is
			// why CollectorNode2 climbs two parents to reach the managed object.
			collectorPath = NodeExtensions.BuildPath(
				this.managedObjectPath,
				Interfaces.Nodes.AuditedSystems.Name,
				collectorId);
		}

		public IACNode GetNode()
		{
			return Server.RetrieveByPath(CollectorPath);
		}

		/// <summary>
		/// This class cannot create nodes, so a missing node with createIfNotExists set throws.
		/// Otherwise the node is returned as is, which may be null.
		/// </summary>
		protected static IACNode ValidateResult(IACNode node, bool createIfNotExists)
		{
			if (node == null && createIfNotExists)
				throw new NotSupportedException();

			return node;
		}

		public IACNode GetManagedObjectNode()
		{
			return Server.RetrieveByPath(managedObjectPath);
		}

		public IACNode GetWorkstationNode(bool createIfNotExists = false)
		{
			// The IfExists lookup is used so that a missing workstation yields null rather than
			// failing, and ValidateResult then decides.
			var result = Server.RetrieveByPathIfExists(NodeExtensions.BuildPath(CollectorPath, Interfaces.Nodes.AuditedSystems.CollectorNode.Workstation.Name));

			return ValidateResult(result, createIfNotExists);
		}

		public ICollection<IACNode> GetItemNodes()
		{
			// A missing ScopeItems container gives an empty list. The container itself is disposed
			// once its children have been read.
			using (var itemsConatinerNode = Server.RetrieveByPathIfExists(NodeExtensions.BuildPath(CollectorPath, Interfaces.Nodes.AuditedSystems.CollectorNode.ScopeItems.Name))) 
			{
				return itemsConatinerNode == null ? new List<IACNode>() : itemsConatinerNode.GetChildNodes();
			}
		}

		public ICollection<IACNode> GetItemNodes(string itemValue)
		{
			return GetItemNodesCore(itemValue);
		}

		/// <summary>
		/// Subclasses can replace how items are matched by value.
		/// </summary>
		protected virtual ICollection<IACNode> GetItemNodesCore(string itemValue)
		{
			return NodeUtils.GetItemNodesByName(this, itemValue);
		}

		/// <summary>
		/// The class holds only paths and a server reference, so there is nothing to release.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{ }

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		public IACNode GetSpaConfigurationNode()
		{
			return Server.RetrieveByPath(NodeExtensions.BuildPath(CollectorPath, Interfaces.Nodes.AuditedSystems.CollectorNode.SPAConfiguration.Name));
		}

		public IACNode GetStateInTimeReportingNode()
		{
			return Server.RetrieveByPath(NodeExtensions.BuildPath(CollectorPath, Interfaces.Nodes.AuditedSystems.CollectorNode.StateInTimeReporting.Name));
		}

		protected string CollectorPath { get { return collectorPath; } }

		protected IConfigServer Server { get { return server; } }
	}

	public class CollectorNode2 : ICollectorNode, IDisposable
	{
		private readonly IACNode source;
		private readonly bool ownsNode;

		public CollectorNode2(IACNode source, bool ownsNode)
		{
			if (source == null)
				throw new ArgumentNullException("source");

			this.source = source;
			this.ownsNode = ownsNode;
		}

		public IACNode GetNode()
		{
			// A shallow copy is returned rather than the wrapped instance itself.
			return Source.ShallowCopy();
		}

		public IACNode GetManagedObjectNode()
		{
			// Collector, then AuditedSystems, then managed object: two levels up.
			return Source.GetParent(2);
		}

		public IACNode GetWorkstationNode(bool createIfNotExists = false)
		{
			// Unlike CollectorNode, which throws, this asks GetChildByName with true when creation
			// is requested.
			return !createIfNotExists ? Source.CheckChildByName(Interfaces.Nodes.AuditedSystems.CollectorNode.Workstation.Name) : Source.GetChildByName(Interfaces.Nodes.AuditedSystems.CollectorNode.Workstation.Name, true);
		}

		public ICollection<IACNode> GetItemNodes()
		{
			using (var itemsConatinerNode = Source.CheckChildByName(Interfaces.Nodes.AuditedSystems.CollectorNode.ScopeItems.Name)) 
			{
				return itemsConatinerNode == null ? new List<IACNode>() : itemsConatinerNode.GetChildNodes();
			}
		}

		public ICollection<IACNode> GetItemNodes(string itemValue)
		{
			return GetItemNodesCore(itemValue);
		}

		/// <summary>
		/// Subclasses can replace how items are matched by value.
		/// </summary>
		protected virtual ICollection<IACNode> GetItemNodesCore(string itemValue)
		{
			return NodeUtils.GetItemNodesByName(this, itemValue);
		}

		public IACNode GetSpaConfigurationNode()
		{
			return Source.CheckChildByName(Interfaces.Nodes.AuditedSystems.CollectorNode.SPAConfiguration.Name);
		}

		public IACNode GetStateInTimeReportingNode()
		{
			return Source.CheckChildByName(Interfaces.Nodes.AuditedSystems.CollectorNode.StateInTimeReporting.Name);
		}

		public IACNode GetAicNode()
		{
			return Source.CheckChildByName(Interfaces.Nodes.AuditedSystems.CollectorNode.AIC.Name);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposing)
				return;

			if (ownsNode) Source.Dispose();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected IACNode Source { get { return source; } }
	}
}
