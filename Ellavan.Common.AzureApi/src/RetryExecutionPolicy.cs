using System;
using System.Net;

using System.Diagnostics;
using Ellavan.Common.AzureApi.Helpers;
using Ellavan.Common.AzureAd.Authentication;

namespace Ellavan.Common.AzureApi
{
	/*
 * Provides basic logic for performing retry policy.
 * Performs retry through making needed count attempts of calling requested action or function.
 */

	/// <summary>
	/// Provides basic logic for performing retry policy. Performs retry through making needed count attempts of calling requested action or function.
	/// </summary>
	public static class RetryExecutionPolicy
	{
		/// <summary>
		/// Executes requested action with defined retries count for catching breaks.
		/// </summary>
		/// <param name="action">Action for executing.</param>
		/// <param name="retryCount">Retries count. Count for reties of executing requested action.</param>
		/// <param name="errorHandler">Action performes when action throws exceptiont. Additional logic for handling error.</param>
		/// <exception cref="System.Exception"></exception>
		public static void Execute(Action action, int retryCount, Action<Exception> errorHandler)
		{
			Exception exception = null;

			// attempt counts calls, not retries. retryCount 3 allows up to 4 calls, and 0 or a
			// negative value allows exactly one.
			int attempt = 0;
			do
			{
				attempt++;
				try
				{
					action();
					// Success leaves the loop at once, so no more calls or pauses happen.
					break;
				}
				catch (Exception ex)
				{
					exception = ex;

					if (exception is WebException)
					{
						WebHelper.TraceWebException(AzureApi.Resources.Messages.AzureApiRetryException, (WebException)exception);
					}
					else
					{
						Trace.TraceError(Resources.Messages.AzureApiRetryUnknownException + exception.ToString());
					}

					// The last failure is rethrown with its original stack trace, and the handler
					// does not run for it.
					if (attempt > retryCount)
					{
						Trace.TraceInformation(String.Format(Resources.Messages.AzureApiRetryStopWarn, attempt));
						throw;
					}

					// The handler runs only when another attempt will follow, so any pause it
					// makes sits between calls.
					if (errorHandler != null)
						errorHandler(exception);

					continue;
				}
			} while (attempt <= retryCount);
		}

		/// <summary>
		/// Executes requested func with defined retries count for catching breaks.
		/// </summary>
		/// <typeparam name="TResult">Type of result of executing <paramref name="func"/></typeparam>
		/// <param name="func">Func for executing.</param>
		/// <param name="retryCount">Retries count. Count for reties of executing requested <paramref name="func"/>.</param>
		/// <param name="errorHandler">Action performes when action throws exceptiont. Additional logic for handling error.</param>
		/// <exception cref="System.Exception"></exception>
		public static TResult Execute<TResult>(Func<TResult> func, int retryCount, Action<Exception> errorHandler)
		{
			TResult result = default(TResult);

			int attempt = 0;
			do
			{
				attempt++;
				try
				{
					result = func();
					break;
				}
				catch (Exception ex)
				{
					// if graph API auth one then can't skip this exception, need to tell about problems with 
					// app registration in target tenant - throw.
					if (ex is GraphAPIAuthException)
					{
						throw;
					}

					if (ex is WebException)
					{
						WebHelper.TraceWebException(AzureApi.Resources.Messages.AzureApiRetryException, (WebException)ex);
					}
					else
					{
						Trace.TraceError(Resources.Messages.AzureApiRetryUnknownException + ex.ToString());
					}

					// Same limit as the Action overload: with retryCount 2, the third failure is
					// rethrown.
					if (attempt > retryCount)
					{
						Trace.TraceInformation(String.Format(Resources.Messages.AzureApiRetryStopWarn, attempt));
						throw;
					}

					if (errorHandler != null)
						errorHandler(ex);
				}
			} while (attempt <= retryCount);

			// Reached only after a successful call, because the final failure always throws.
			return result;
		}

		/// <summary>
		/// Overload method.
		/// </summary>
		/// <param name="action"></param>
		/// <param name="retryCount"></param>
		public static void Execute(Action action, int retryCount)
		{
			Execute(action, retryCount, null);
		}

		/// <summary>
		/// Overload method.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="action"></param>
		/// <param name="param"></param>
		/// <param name="retryCount"></param>
		public static void Execute<T>(Action<T> action, T param, int retryCount)
		{
			Execute(action, param, retryCount, null);
		}

		/// <summary>
		/// Overload method.
		/// </summary>
		/// <typeparam name="TResult"></typeparam>
		/// <param name="func"></param>
		/// <param name="retryCount"></param>
		public static TResult Execute<TResult>(Func<TResult> func, int retryCount)
		{
			return Execute(func, retryCount, null);
		}

		/// <summary>
		/// Overload method.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <typeparam name="TResult"></typeparam>
		/// <param name="func"></param>
		/// <param name="param"></param>
		/// <param name="retryCount"></param>
		public static TResult Execute<T, TResult>(Func<T, TResult> func, T param, int retryCount)
		{
			return Execute(func, param, retryCount, null);
		}

		/// <summary>
		/// Overload method.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="action"></param>
		/// <param name="param"></param>
		/// <param name="retryCount"></param>
		public static void Execute<T>(Action<T> action, T param, int retryCount, Action<Exception> errorHandler)
		{
			// The parameter is captured once, so every retry receives the same value.
			Execute(() => action(param), retryCount, errorHandler);
		}

		/// <summary>
		/// Overload method.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <typeparam name="TResult"></typeparam>
		/// <param name="func"></param>
		/// <param name="param"></param>
		/// <param name="retryCount"></param>
		public static TResult Execute<T, TResult>(Func<T, TResult> func, T param, int retryCount, Action<Exception> errorHandler)
		{
			return Execute(() => func(param), retryCount, errorHandler);
		}

	}

}
