/*
 * Fixes one context at construction so a context-taking creation policy can act as a parameterless
 * ICreationPolicy<T>.
 */
using System;

namespace Ellavan.Common.Sit.CreationPolicy.Adapter
{
	public class CreationPolicyAdapter<TContext, T>: ICreationPolicy<T>
	{
		private readonly TContext context;
		private readonly ICreationPolicy<TContext, T> contextCreationPolicy;

		public CreationPolicyAdapter(ICreationPolicy<TContext, T> contextCreationPolicy, TContext context)
		{
			// The context is not null-checked; only the policy is.
			this.context = context;
			this.contextCreationPolicy = contextCreationPolicy ?? throw new ArgumentNullException("contextCreationPolicy");
		}

		public T Create()
		{
			// Every call passes the same stored context.
			return contextCreationPolicy.Create(context);
		}
	}
}
