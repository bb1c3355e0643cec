/*
 * Wraps a configuration node as a user filter entry whose four string properties read and write
 * node attributes directly. The constructor fills any missing attribute with an empty string, so
 * the getters find every attribute present. GetNode hands out a clone, while Dispose disposes the
 * wrapped node itself.
 */
using System;
using Ellavan.AuditCore;

namespace Ellavan.UAVR.ConfigurationModel
{
	public class UserFilterEntryNode : IACNodeCompatible, IDisposable
	{
		private readonly IACNode NodeReference;

		public UserFilterEntryNode(IACNode node)
		{
			NodeReference = node;
			CheckNode();
		}

		/// <summary>
		/// Only absent attributes are added; existing values, including empty ones, are kept as
		/// they are.
		/// </summary>
		private void CheckNode()
		{
			if (NodeReference.CheckAttribute("Sid") == null)
				NodeReference.SetAttribute("Sid", string.Empty);

			if (NodeReference.CheckAttribute("DisplayName") == null)
				NodeReference.SetAttribute("DisplayName", string.Empty);

			if (NodeReference.CheckAttribute("AccountName") == null)
				NodeReference.SetAttribute("AccountName", string.Empty);

			if (NodeReference.CheckAttribute("SchemaType") == null)
				NodeReference.SetAttribute("SchemaType", string.Empty);
		}

		public string Sid
		{
			get { return NodeReference.GetAttributeString("Sid"); }
			set { NodeReference.SetAttribute("Sid", value); }
		}

		public string DisplayName
		{
			get { return NodeReference.GetAttributeString("DisplayName"); }
			set { NodeReference.SetAttribute("DisplayName", value); }
		}

		public string AccountName
		{
			get { return NodeReference.GetAttributeString("AccountName"); }
			set { NodeReference.SetAttribute("AccountName", value); }
		}

		public string SchemaType
		{
			get { return NodeReference.GetAttributeString("SchemaType"); }
			set { NodeReference.SetAttribute("SchemaType", value); }
		}

		public IACNode GetNode()
		{
			return NodeReference.CloneNode(true);
		}

		/// <summary>
		/// The wrapper owns the node passed to its constructor, so disposing the wrapper also
		/// disposes that node.
		/// </summary>
		public void Dispose()
		{
			if (NodeReference != null)
				NodeReference.Dispose();
		}
	}
}
