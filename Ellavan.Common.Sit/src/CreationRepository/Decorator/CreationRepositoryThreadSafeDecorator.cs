/*
 * Wraps a creation repository, with or without a context key, so that each Get and Delete call to
 * the wrapped repository runs inside a using block around an AutoLock built from the shared lock
 * policy. The AutoLock is disposed when the call returns or throws. The decorator holds no
 * instance state of its own; caching and deletion stay with the target.
 */
using System;
using Ellavan.Common.Sit.LockPolicy;

namespace Ellavan.Common.Sit.CreationRepository.Decorator
{
	/// <summary>
	/// Creation repository thread safe decorator.
	/// </summary>
	public class CreationRepositoryThreadSafeDecorator<T> : ICreationRepository<T>
	{
		private readonly ICreationRepository<T> target;
		private readonly ILockPolicy lockPolicy;

		public CreationRepositoryThreadSafeDecorator(ICreationRepository<T> target, ILockPolicy lockPolicy)
		{
			this.target = target ?? throw new ArgumentNullException("target");
			this.lockPolicy = lockPolicy ?? throw new ArgumentNullException("lockPolicy");
		}

		/// <summary>
		/// Thread safe get.
		/// </summary>
		/// <returns>The instance.</returns>
		public T Get()
		{
			// The value is returned only after the using block has disposed the AutoLock.
			T result = default(T);
			using (new AutoLock(lockPolicy))
				result = target.Get();
			return result;
		}

		/// <summary>
		/// Thread safe delete.
		/// </summary>
		public void Delete()
		{
			using (new AutoLock(lockPolicy))
				target.Delete();
		}
	}

	/// <summary>
	/// Same as the single-instance form, but the context is passed through unchanged.
	/// </summary>
	public class CreationRepositoryThreadSafeDecorator<TContext, T> : ICreationRepository<TContext, T>
	{
		private readonly ICreationRepository<TContext, T> target;
		private readonly ILockPolicy lockPolicy;

		public CreationRepositoryThreadSafeDecorator(ICreationRepository<TContext, T> target, ILockPolicy lockPolicy)
		{
			this.target = target ?? throw new ArgumentNullException("target");
			this.lockPolicy = lockPolicy ?? throw new ArgumentNullException("lockPolicy");
		}

		/// <summary>
		/// Thread safe get.
		/// </summary>
		/// <returns>The instance.</returns>
		public T Get(TContext context)
		{
			T result = default(T);
			using (new AutoLock(lockPolicy))
				result = target.Get(context);
			return result;
		}

		/// <summary>
		/// Thread safe delete.
		/// </summary>
		public void Delete(TContext context)
		{
			using (new AutoLock(lockPolicy))
				target.Delete(context);
		}
	}
}
