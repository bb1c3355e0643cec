using Ellavan.Common.Sit.CreationPolicy;
using System;
using System.Collections.Generic;

namespace Ellavan.Common.Sit.CreationRepository
{
	/// <summary>
	/// Creation repository that can maintain a map between a context type and an instance
	/// </summary>
	public class CreationRepositoryMap<TContext, T> : ICreationRepository<TContext, T>
	{
		private readonly Action<TContext, T> deletePolicy;
		private readonly Dictionary<TContext, T> instances;
		private readonly ICreationPolicy<TContext, T> creationPolicy;

		public CreationRepositoryMap(ICreationPolicy<TContext, T> creationPolicy, Action<TContext, T> deletePolicy)
			: this()
		{
			this.creationPolicy = creationPolicy ??
				  throw new ArgumentNullException("creationPolicy");

			this.deletePolicy = deletePolicy;
		}

		CreationRepositoryMap()
		{
			instances = new Dictionary<TContext, T>();
		}

		public T Get(TContext context)
		{
			// Branch on context to create the instance if not exists
			if (!instances.TryGetValue(context, out T instance))
			{
				instance = creationPolicy.Create(context);
				instances.Add(context, instance);
			}
			return instance;
		}

		public void Delete(TContext context)
		{
			// The indexer throws KeyNotFoundException for an unknown key; deleting twice without a
			// Get between fails.
			T currentInstance = instances[context];
			// Removed before the delete policy runs, so a policy exception cannot leave a stale
			// entry.
			instances.Remove(context);

			deletePolicy?.Invoke(context, currentInstance);
		}
	}
}
