/*
 * Presents the children of a filter node as UserFilterEntryNode items that can be added, cleared
 * and enumerated; it applies no defaults and does not rename the node.
 */
using System.Collections.Generic;
using System.Collections;

using Ellavan.AuditCore;

namespace Ellavan.UAVR.ConfigurationModel
{
	public class UserFilterEntries : IEnumerable<UserFilterEntryNode>, IACNodeCompatible

	{
		readonly IACNode _node;
		public UserFilterEntries(IACNode node)
		{
			_node = node;
		}

		#region Public methods
		public void Add(UserFilterEntryNode enty)
		{
			using (var node = enty.GetNode())
			{
				_node.AddChild(node);
			}
		}

		public void Clear()
		{
			// Removes from the last index down so the remaining indices do not shift; with 3
			// children it removes 2, then 1, then 0, and the i > 0 test keeps the uint from
			// wrapping below zero.
			for (uint i = _node.GetChildCount(); i > 0; i--)
			{
				_node.RemoveChildByIndex(i - 1);				
			}
		}
		#endregion

		/// <summary>
		/// The creation policy wraps each child from ChildrenDict.Values in a new
		/// UserFilterEntryNode, and the items come in the order the dictionary's Values yields
		/// them.
		/// </summary>
		public IEnumerator<UserFilterEntryNode> GetEnumerator()
		{
			return new NodeEnumerator<UserFilterEntryNode>(
				_node.ChildrenDict.Values.GetEnumerator(), 
				new CreationPolicy<UserFilterEntryNode>((n) => new UserFilterEntryNode(n)));
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#region IACNodeCompatible
		public IACNode GetNode()
		{
			return _node.CloneNode(true);
		}

		public void Dispose()
		{
			if (_node != null)
			{
				_node.Dispose();
			}
		}
		#endregion
	}
}
