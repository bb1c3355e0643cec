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
	}
}
