// Lost half of StateInTimeConfigurator (the class is partial): the emptying of a container list node.
using Ellavan.AuditCore;

namespace Ellavan.ADA.StorageAuditConfiguration
{
	public partial class StateInTimeConfigurator
	{
		/// <summary>
		/// Empties a container list node, in hand and in the store, so that the list stored next
		/// holds only the containers given.
		/// </summary>
		private void DeleteAllChildrenNodes(IACNode listNode)
		{
			foreach (var child in listNode.Children)
				listNode.RemoveChild(child);
			configServer.DeleteByParentPath(listNode.Path);
		}
	}
}
