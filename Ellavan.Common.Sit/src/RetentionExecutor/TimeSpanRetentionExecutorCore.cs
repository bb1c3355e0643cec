using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.Sit.Provider;
using Ellavan.Common.Sit.Time;

namespace Ellavan.Common.Sit.RetentionExecutor
{
	/// <summary>
	///     <para>Represents the retention executor. If operation's maximum retention time span exceeds, then the action is invoked.</para>
	/// </summary>
	/// <typeparam name="TContext">The type of the retention key object, which will be used to store the retention counter.</typeparam>
	public class TimeSpanRetentionExecutorCore<TContext> : IRetentionExecutor<TContext>
	{
		private readonly IDateTime _dateTime;
		private readonly Action<TContext, Exception> _exceptionHandler;
		private readonly IProvider<TContext, TimeSpan> _retentionPeriodProvider;
		private readonly Dictionary<TContext, DateTime> _retentionKeys;

		/// <summary>
		///     <para>Initializes the RetentionExecutor instance.</para>
		/// </summary>
		/// <exception cref="System.ArgumentNullException">getRetentionPeriodExceptionHandler.</exception>
		/// <param name="retentionPeriodProvider">The maximum retention time span provider, accepts <typeparamref name="TContext" /> for
		/// retention period determination.</param>
		/// <param name="getRetentionPeriodExceptionHandler">Handler that processes exceptions getRetentionPeriod.</param>
		/// <param name="dateTime">The date time.</param>
		public TimeSpanRetentionExecutorCore(IProvider<TContext, TimeSpan> retentionPeriodProvider,
			Action<TContext, Exception> getRetentionPeriodExceptionHandler, IDateTime dateTime = null)
		{
			if (retentionPeriodProvider == null)
				throw new ArgumentNullException("retentionPeriodProvider");

			if (getRetentionPeriodExceptionHandler == null)
				throw new ArgumentNullException("getRetentionPeriodExceptionHandler");

			_retentionPeriodProvider = retentionPeriodProvider;
			_exceptionHandler = getRetentionPeriodExceptionHandler;

			// Without an injected clock the system clock is used; tests can pass their own.
			_dateTime = dateTime ?? SystemDateTime.Instance;
			_retentionKeys = new Dictionary<TContext, DateTime>();
		}

		/// <summary>
		///     <para>Executes the action if the operation's retention time span limit is exceeded.</para>
		/// </summary>
		/// <param name="action">Action that will be executed if retention executor exceeded.</param>
		/// <param name="context">The context for retention period determining.</param>
		public void ExecuteIfRetentionExceeded(Action action, TContext context)
		{
			// Time is taken before the provider call so a slow provider does not shift the
			// measured period.
			var now = _dateTime.UtcNow;

			TimeSpan retentionPeriod;
			Exception exception;
			// An unreadable period becomes zero, so the action runs now and the handler is
			// informed.
			if (!_retentionPeriodProvider.TryGet(context, out retentionPeriod, out exception))
			{
				retentionPeriod = TimeSpan.Zero;
				_exceptionHandler(context, exception);
			}

			DateTime lastExecutionTime;
			// The first call for a context stores the current time as the start; with a zero
			// period it runs at once, otherwise it waits a full period. With a five-minute period
			// first seen at 10:00, calls run from 10:05 on.
			if (!_retentionKeys.TryGetValue(context, out lastExecutionTime))
			{
				lastExecutionTime = now;
				_retentionKeys[context] = lastExecutionTime;
			}

			if (now - lastExecutionTime >= retentionPeriod)
			{
				// The time is stored before the action runs, so a throwing action still restarts
				// the period.
				_retentionKeys[context] = now;
				action();
			}
		}

		/// <summary>
		///     <para>Resets state of retention executor.</para>
		/// </summary>
		public void ResetRetentionState(Func<TContext, bool> predicate)
		{
			// Keys are copied first so entries can be removed during the loop.
			foreach (var key in _retentionKeys.Keys.Where(predicate).ToList())
				_retentionKeys.Remove(key);
		}
	}
}
