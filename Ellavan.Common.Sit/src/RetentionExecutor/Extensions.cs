/*
 * Lets a context-keyed retention executor be used as a context-free one bound to a given context.
 */
using Ellavan.Common.Sit.RetentionExecutor.Adapter;

namespace Ellavan.Common.Sit.RetentionExecutor
{
	public static class Extensions
	{
		public static IRetentionExecutor AdaptContext<TContext>(this IRetentionExecutor<TContext> target, TContext context)
		{
			return new RetentionExecutorContextAdapter<TContext>(target, context);
		}
	}
}
