using System;
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Provider;

namespace Ellavan.Common.Sit.RefreshableProvider
{
	/// <summary>
	/// Implements the provider which aggregates the set of expensive resources.
	/// </summary>
	/// <typeparam name="T">The type of the actual provider object.</typeparam>
	public abstract class RefreshProviderBase<T> : IRefreshProvider<T>, IProvider<T>
	{
		/// <summary>
		/// Volatile so readers in Get see the whole replaced holder; the holder is swapped, never
		/// mutated, keeping value and failure consistent.
		/// </summary>
		private volatile FailSafeProvider _instance;

		/// <summary>
		/// If <paramref name="force" /> is true, recreate instance.
		/// Otherwise create if needed.
		/// </summary>
		protected abstract bool RefreshCoreIfNeeded(bool force, ICancellationToken cancellationToken, out T instance);

		/// <summary>
		/// Calls the new instance in order to check it's valid.
		/// </summary>
		protected abstract void CheckInstanceCore(T instance);

		public void Refresh(ICancellationToken cancellationToken)
		{
			try
			{
				// Forces a rebuild when nothing was created yet, or the stored value is null or
				// default, including after a recorded failure.
				var force =
					_instance == null || _instance.Instance == null || _instance.Instance.Equals(default(T));

				T newInstance;
				if (RefreshCoreIfNeeded(force, cancellationToken, out newInstance))
				{
					// New instance was created.
					// If it's invalid, the exception will be thrown
					// and the current instance will remain unchanged
					CheckInstanceCore(newInstance);
					_instance = new FailSafeProvider(newInstance);
				}
			}
			catch (Exception fail)
			{
				// Any failure, including from the check, replaces the current instance with a
				// failed holder, so later Get calls throw until a successful Refresh.
				_instance = new FailSafeProvider(default, fail);
				throw;
			}
		}

		public T Get()
		{
			// Reads the field once so the null and failure checks see the same holder.
			var instance = _instance;
			if (instance == null)
			{
				throw new InvalidOperationException("Cannot get value before the Refresh() method call");
			}

			if (instance.Fail != null)
			{
				throw new InvalidOperationException("Error instance is provided", instance.Fail);
			}

			try
			{
				// Each Get revalidates the instance; a failed check poisons the provider just like
				// a failed refresh.
				CheckInstanceCore(_instance.Instance);
			}
			catch (Exception fail)
			{
				_instance = new FailSafeProvider(default, fail);
				throw;
			}

			return instance.Instance;
		}

		/// <summary>
		/// Immutable pair of instance and failure, replaced as a whole on every state change.
		/// </summary>
		private sealed class FailSafeProvider
		{
			private readonly T _instance;
			private readonly Exception _fail;

			public FailSafeProvider(T instance, Exception fail = null)
			{
				_instance = instance;
				_fail = fail;
			}

			public T Instance
			{
				get { return _instance; }
			}

			public Exception Fail
			{
				get { return _fail; }
			}
		}
	}
}
