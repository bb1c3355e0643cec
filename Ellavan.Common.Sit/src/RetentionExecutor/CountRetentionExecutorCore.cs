using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Sit.Provider;

namespace Ellavan.Common.Sit.RetentionExecutor
{
	/// <summary>
	///     <para>Represents the retention executor. If operation's maximum retention count exceeds, then the action is invoked.</para>
	/// </summary>
	/// <typeparam name="TContext">The type of the retention key object, which will be used to store the retention counter.</typeparam>
	public class CountRetentionExecutorCore<TContext> : IRetentionExecutor<TContext>
	{
		private readonly IProvider<TContext, int> _maxRetentionCountProvider;
		private readonly Dictionary<TContext, int> _retentionKeys;
		private readonly Action<TContext, Exception> _exceptionHandler;

		/// <summary>
		///     <para>Initializes the RetentionExecutor instance.</para>
		/// </summary>
		/// <exception cref="System.ArgumentNullException">maxRetentionCountProvider or exceptionHandler is null.</exception>
		/// <param name="maxRetentionCountProvider">The maximum retention count provider, accepts <typeparamref name="TContext" />.</param>
		/// <param name="exceptionHandler">Handler that processes exceptions of getting the maximum retention count.</param>
		public CountRetentionExecutorCore(IProvider<TContext, int> maxRetentionCountProvider, Action<TContext, Exception> exceptionHandler)
		{
			if (maxRetentionCountProvider == null)
				throw new ArgumentNullException("maxRetentionCountProvider");

			if (exceptionHandler == null)
				throw new ArgumentNullException("exceptionHandler");

			_maxRetentionCountProvider = maxRetentionCountProvider;
			_exceptionHandler = exceptionHandler;
			_retentionKeys = new Dictionary<TContext, int>();
		}


		/// <summary>
		///     <para>Executes the action if the operation's retention count limit is exceeded.</para>
		/// </summary>
		/// <param name="action">Action which will be executed if retention exceeded.</param>
		/// <param name="context">Value of the retention key.</param>
		public void ExecuteIfRetentionExceeded(Action action, TContext context)
		{
			int maximum;
			Exception exception;
			// If the limit cannot be read, it becomes zero so the action runs on this call; the
			// handler is told after the fallback is set.
			if (!_maxRetentionCountProvider.TryGet(context, out maximum, out exception))
			{
				maximum = 0;
				_exceptionHandler(context, exception);
			}

			if (!_retentionKeys.ContainsKey(context))
				_retentionKeys[context] = 0;

			// The counter counts calls since the last run. With a limit of 3, calls one and two
			// only count and the third runs the action.
			int count = ++_retentionKeys[context];
			if (count >= maximum)
			{
				// The key is removed before the action runs, so an exception from the action still
				// leaves the counter reset.
				_retentionKeys.Remove(context);
				action();
			}
		}

		/// <summary>
		///     <para>Resets state of retention executor.</para>
		/// </summary>
		public void ResetRetentionState(Func<TContext, bool> predicate)
		{
			// Keys are copied to a list first because removing while enumerating the dictionary
			// would throw.
			foreach (var key in _retentionKeys.Keys.Where(predicate).ToList())
				_retentionKeys.Remove(key);
		}
	}
}
