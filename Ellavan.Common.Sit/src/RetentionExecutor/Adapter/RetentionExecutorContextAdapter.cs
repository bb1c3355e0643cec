/*
 * Binds one fixed context to a context-keyed retention executor so that callers can use the
 * context-free IRetentionExecutor.
 */
using System;

namespace Ellavan.Common.Sit.RetentionExecutor.Adapter
{
	public class RetentionExecutorContextAdapter<TContext> : IRetentionExecutor
	{
		private readonly TContext _context;
		private readonly IRetentionExecutor<TContext> _target;

		public RetentionExecutorContextAdapter(IRetentionExecutor<TContext> target, TContext context)
		{
			Throw.IfNull(target, "target");
			Throw.IfNull(context, "context");

			_target = target;
			_context = context;
		}

		public void ExecuteIfRetentionExceeded(Action action)
		{
			_target.ExecuteIfRetentionExceeded(action, _context);
		}

		public void ResetRetentionState()
		{
			// Resets only the state kept under a key equal to this adapter's context.
			_target.ResetRetentionState(x => _context.Equals(x));
		}
	}
}
