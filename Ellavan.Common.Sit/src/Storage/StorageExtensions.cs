using System;
using Ellavan.Common.Sit.Storage.Adapter;

namespace Ellavan.Common.Sit.Storage
{
	// Lost from the decompiled tree; written from its callers (063 StorageServiceStatusRegistratorFactory,
	// 154 SqlaSitManagerServiceFactory), like RetentionExecutor.Extensions.AdaptContext.
	public static class StorageExtensions
	{
		/// <summary>
		/// Narrows a keyed storage to one context.
		/// </summary>
		public static IStorage<T> AdaptContext<TContext, T>(this IStorage<TContext, T> storage, TContext context)
		{
			return new ContextStorageAdapter<TContext, T>(storage, context);
		}

		/// <summary>
		/// A storage of one part of the stored value: forward reads the part, backward puts a new
		/// part into the stored value (StorageConverterAdapter). Written from its caller (154).
		/// </summary>
		public static IStorage<T2> Adapt<T1, T2>(this IStorage<T1> storage, Func<T1, T2> forward, Func<T1, T2, T1> backward)
		{
			return new StorageConverterAdapter<T1, T2>(storage, forward, backward);
		}
	}
}
