/*
 * Wraps the configuration node of one collector scope item. The item's id comes from the node's
 * name, its value from an attribute and its type from the node's type. The credentials type, the
 * account-info children and the managed-object ancestor are all read relative to that node.
 * Disposing releases the wrapped node only when the wrapper was built as its owner.
 */
using System;
using Ellavan.AuditCore;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
	public class CollectorItemNode2 : ICollectorItemNode, IDisposable
	{
		private readonly IACNode source;
		/// <summary>
		/// When true, this wrapper is responsible for disposing the node it was given.
		/// </summary>
		private readonly bool ownsNode;

		public CollectorItemNode2(IACNode source, bool ownsNode)
		{
			if (source == null)
				throw new ArgumentNullException("source");

			this.source = source;
			this.ownsNode = ownsNode;
		}

		public string ItemId { get { return Source.Name; } }

		public string ItemValue { get { return Source.GetAttributeString(Interfaces.Nodes.AuditedSystems.CollectorNode.ScopeItems.Item.Value); } }

		public string ItemType { get { return Source.NodeType; } }

		public CredentialsType GetCredentialsType()
		{
			var credentialsTypeAttribute = Source.CheckAttribute(Interfaces.Nodes.AuditedSystems.CollectorNode.ScopeItems.Item.CredentialsTypeAttribute);

			// A missing attribute defaults to CredentialsType.Account; otherwise the stored
			// integer is cast to the enum without checking its range.
			return credentialsTypeAttribute == null ? CredentialsType.Account : (CredentialsType)credentialsTypeAttribute.GetInt32();
		}

		public IACNode GetAccountInfoNode()
		{
			return Source.GetChildByName(Interfaces.Nodes.AccountInfo.GetDefault().Name);
		}

		public IACNode GetAppAccountInfoNode()
		{
			return Source.GetChildByName(Interfaces.Nodes.AppAccountInfo.GetDefault().Name);
		}

		public IACNode GetManagedObjectNode()
		{
			// The managed-object node sits four levels above an item node, so this walks up four
			// parents.
			return Source.GetParent(4);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposing)
				return;

			// A node the wrapper does not own is left to its caller.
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
