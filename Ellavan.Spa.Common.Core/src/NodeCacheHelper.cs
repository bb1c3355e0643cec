namespace Ellavan.Spa.Common.Core
{
	/// <summary>
	/// Extension methods that split a HostItemKey into its ContainerId and ItemValue and forward
	/// them to the matching INodeCache method, so both overloads reach the same cache entry.
	/// </summary>
	public static class NodeCacheHelper
	{
		#region Methods

		/// <summary> A Ellavan.Spa.Common.Core.INodeCache extension method that gets a node. </summary>
		/// <param name="source"> The source to act on. </param>
		/// <param name="key">    The node key. </param>
		/// <returns> The node. </returns>
		public static AuditCore.IACNode GetNode(this Ellavan.Spa.Common.Core.INodeCache source, Ellavan.Spa.Common.Core.Configurations.HostItemKey key) => source.GetNode(key.ContainerId, key.ItemValue);

		/// <summary> A Ellavan.Spa.Common.Core.INodeCache extension method that sets a node. </summary>
		/// <param name="source"> The source to act on. </param>
		/// <param name="key">    The node key. </param>
		/// <param name="node">   The node. </param>
		public static void SetNode(this Ellavan.Spa.Common.Core.INodeCache source, Ellavan.Spa.Common.Core.Configurations.HostItemKey key, Ellavan.AuditCore.IACNode node) => source.SetNode(key.ContainerId, key.ItemValue, node);

		/// <summary> A Ellavan.Spa.Common.Core.INodeCache extension method that removes the node. </summary>
		/// <param name="source"> The source to act on. </param>
		/// <param name="key">    The node key. </param>
		public static void RemoveNode(this Ellavan.Spa.Common.Core.INodeCache source, Ellavan.Spa.Common.Core.Configurations.HostItemKey key) => source.RemoveNode(key.ContainerId, key.ItemValue);

		#endregion Methods
	}
}
