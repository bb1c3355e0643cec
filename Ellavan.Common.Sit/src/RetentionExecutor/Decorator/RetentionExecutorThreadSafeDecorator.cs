/*
 * Serializes calls to a wrapped retention executor by holding an AutoLock on the given lock policy
 * for the whole call. The action passed to ExecuteIfRetentionExceeded therefore also runs inside
 * the lock.
 */
using System;
using Ellavan.Common.Sit.LockPolicy;

namespace Ellavan.Common.Sit.RetentionExecutor.Decorator
{
	public class RetentionExecutorThreadSafeDecorator<TContext> : IRetentionExecutor<TContext>
	{
		private readonly IRetentionExecutor<TContext> _target;
		private readonly ILockPolicy _lockPolicy;

		public RetentionExecutorThreadSafeDecorator(IRetentionExecutor<TContext> target, ILockPolicy lockPolicy)
		{
			if (target == null)
				throw new ArgumentNullException("target");

			if (lockPolicy == null)
				throw new ArgumentNullException("lockPolicy");

			_target = target;
			_lockPolicy = lockPolicy;
		}

		public void ExecuteIfRetentionExceeded(Action action, TContext context)
		{
			// The using block disposes the AutoLock when the call ends, including when the target
			// or the action throws.
			using (new AutoLock(_lockPolicy))
				_target.ExecuteIfRetentionExceeded(action, context);
		}

		public void ResetRetentionState(Func<TContext, bool> predicate)
		{
			using (new AutoLock(_lockPolicy))
				_target.ResetRetentionState(predicate);
		}
	}
}
