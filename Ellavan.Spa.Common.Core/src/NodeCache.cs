using System;
using System.Collections.Generic;
using Ellavan.AuditCore;

namespace Ellavan.Spa.Common.Core
{
	/// <summary>
	/// Thread-safe cache of nodes keyed by container and item; every access to the dictionary runs
	/// under the lock policy.
	/// </summary>
	public class NodeCache : INodeCache, IDisposable
	{
		#region Private fileds

		/// <summary>The lock policy</summary>
		private readonly ILockPolicy _lockPolicy = null;

		/// <summary>The cache</summary>
		private readonly IDictionary<CacheKey, IACNode> _cache = null;
		#endregion Private fileds

		/// <summary>Initializes a new instance of the Ellavan.Spa.Common.Core.NodeCache class</summary>
		/// <param name="lockPolicy">The lock policy.</param>
		public NodeCache(ILockPolicy lockPolicy)
		{
			_cache = new Dictionary<CacheKey, IACNode>();
			_lockPolicy = lockPolicy;
		}

		#region INodeCache implementation

		/// <summary>Sets a node</summary>
		/// <param name="containerId">Identifier for the container.</param>
		/// <param name="itemValue">The item value.</param>
		/// <param name="node">   The node</param>
		public void SetNode(string containerId, string itemValue, IACNode node)
		{
			// SetNode overwrites an existing entry without disposing the previous node.
			using (new AutoLock(_lockPolicy))
			{
				CacheKey key = CreateCacheKey(containerId, itemValue);
				_cache[key] = node;
			}
		}

		/// <summary>Gets a node</summary>
		/// <exception cref="KeyNotFoundException">Thrown when a Key Not Found error
		/// condition occurs.</exception>
		/// <param name="containerId">Identifier for the container.</param>
		/// <param name="itemValue">The item value.</param>
		/// <returns>The node.</returns>
		public IACNode GetNode(string containerId, string itemValue)
		{
			IACNode result = null;

			using (new AutoLock(_lockPolicy))
			{
				CacheKey key = CreateCacheKey(containerId, itemValue);
				// A missing key throws, while a key stored with a null node returns null.
				if (!ContainsKey(key))
					throw new KeyNotFoundException($"Node is not found in cache. Key: {key}");

				// Callers get a deep copy, so changing the returned node does not alter the cached
				// one.
				result = _cache[key]?.CloneNode(deep: true);
			}

			return result;
		}

		/// <summary>Removes the node</summary>
		/// <param name="containerId">Identifier for the container.</param>
		/// <param name="itemValue">The item value.</param>
		public void RemoveNode(string containerId, string itemValue)
		{
			using (new AutoLock(_lockPolicy))
			{
				CacheKey key = CreateCacheKey(containerId, itemValue);
				if (ContainsKey(key))
				{
					// The node is disposed before its key is removed, so the cache never holds a
					// disposed node after this call.
					_cache[key]?.Dispose();
					_cache.Remove(key);
				}
			}
		}

		#endregion INodeCache implementation

		#region Private utilities

		/// <summary>Creates cache key</summary>
		/// <param name="containerId">Identifier for the container.</param>
		/// <param name="itemValue">The item value.</param>
		/// <returns>The new cache key.</returns>
		private CacheKey CreateCacheKey(string containerId, string itemValue)
		{
			var key = new CacheKey();
			key.ContainerId = containerId;
			key.ItemValue = itemValue;

			return key;
		}

		/// <summary>Queries if a given key exists</summary>
		/// <param name="key">The key.</param>
		/// <returns>True if it exists, false if it does not.</returns>
		private bool ContainsKey(CacheKey key) => _cache.ContainsKey(key);

		#endregion Private utilities

		#region Disposable implemenation

		/// <summary>Dispose method</summary>
		public void Dispose()
		{
			using (new AutoLock(_lockPolicy))
			{
				// Keys are only read during the loop; the dictionary is cleared afterwards,
				// because removing entries mid-enumeration would throw.
				foreach (var id in _cache.Keys)
				{
					var disposable = _cache[id] as IDisposable;
					if (disposable != null)
						disposable.Dispose();
				}
				_cache.Clear();
			}
		}

		#endregion Disposable implemenation
	}
}
