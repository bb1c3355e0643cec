/*
 * Decides how to react to a failed Exchange Online PowerShell call: wait so the caller can retry,
 * reconnect, or rethrow. Handle sorts the exception by type; remoting transport errors go to
 * HandlePsRemotingErrorCode, which sleeps for a span chosen by error code and reports whether that
 * wait alone was enough, otherwise the connection is disposed and reopened. Every wait blocks the
 * calling thread with Thread.Sleep. When no connection is passed, as in ExchangeOnlineConnection's
 * open-retry path, reconnect steps are skipped and only waits, rethrows and logging remain.
 */
using System;
using System.Management.Automation;
using System.Management.Automation.Remoting;
using System.Management.Automation.Runspaces;
using System.Threading;
using Ellavan.Common.Powershell.Throttling;

namespace Ellavan.Common.Powershell.Exchange
{
	/// <summary>
	/// An exception handler which is used to implement appropriate behavior under evry possible error
	/// </summary>
	class ExchangeOnlineSessionErrorHandler
	{
		/// <summary>
		/// Handles exception
		/// </summary>
		/// <param name="exception">Exception</param>
		/// <param name="connection">Powershell connection</param>
		internal virtual void Handle(Exception exception, ExchangeOnlineConnection connection = null)
		{
			System.Diagnostics.Trace.TraceInformation("Unhandled exception: {0}", exception);

			// A command exception can wrap several inner errors; each is examined in turn, so one
			// call may sleep more than once before returning.
			if (exception is PowershellCommandException powershellCmdException)
			{
				bool hanled = false;
				foreach (Exception e in powershellCmdException.InnerExceptions)
				{
					if (e is PSRemotingTransportException psRemotingTransportException)
					{
						HandlePsRemotingException(psRemotingTransportException, connection);
						hanled = true;
						continue;
					}

					if (e is InvalidRunspaceStateException invalidRunspaceStateException)
					{
						HandleInvalidRunspaceStateException(invalidRunspaceStateException);
						hanled = true;
						continue;
					}

					if (e is RuntimeException runtimeException)
					{
						System.Diagnostics.Trace.TraceError("ExchangeOnlineSessionCacheProcessingException HResult: {0}", runtimeException.HResult);
					}
				}

				// If no inner error was recognised, the original exception is rethrown unless a
				// connection was given and its probe command fails; then the connection is rebuilt
				// and the call returns normally so the caller can retry.
				if (!hanled)
				{
					if (connection == null || connection.IsAlive())
					{
						throw powershellCmdException;
					}

					connection.Dispose();
					connection.Open();
				}

				return;
			}
			else if (exception is TimeoutException timeoutException) 
			{ 
				connection?.SetBroken();
				HandleTimeoutException(timeoutException);
				return;
			}
			else
			{
				// Any other exception is not rethrown; it only leads to action when it wraps a
				// RuntimeException.
				var runtimeException = exception.InnerException as RuntimeException;
				if (runtimeException != null)
				{
					this.HandleRuntimeException(runtimeException, connection);
				}
			}			
		}

		static void HandlePsRemotingException(PSRemotingTransportException exception, ExchangeOnlineConnection connection)
		{
			{
				System.Diagnostics.Trace.TraceInformation("PSRemotingTransportException HResult: {0}", exception.ErrorCode);

				// A false result means the fixed waits did not cover this code, so after the
				// 60-second pause the connection is rebuilt. Without a connection the idle timeout
				// falls back to 900000 ms, the same as the default IdleTimeoutMs of 15 minutes.
				if (!HandlePsRemotingErrorCode(exception, connection?.Options.IdleTimeoutMs ?? 900000))
				{
					connection?.Dispose();
					connection?.Open();
				}
			}
		}

		/// <summary>
		/// Returns true when sleeping is the whole remedy. Error code 5 throws PowershellException
		/// instead. Any other code sleeps 60 seconds and returns false so the caller reconnects.
		/// </summary>
		static bool HandlePsRemotingErrorCode(PSRemotingTransportException exception, int connectionIdleTimeoutMs)
		{
			if (exception.ErrorCode == -2144108103 || exception.ErrorCode == -2144108102)
			{
				var span = TimeSpan.FromSeconds(30);
				System.Diagnostics.Trace.TraceWarning("A transient error has occurred. Waiting {0} to proceed.", span);
				Thread.Sleep(span);
				return true;
			}

			if (exception.ErrorCode == -2141974624)
			{
				var span = TimeSpan.FromSeconds(10);
				// When the message parses into throttling limits, the wait adapts. With no
				// runspaces remaining, it waits MaxRunspacesTimePeriod seconds. With all active
				// runspaces in use, it waits one idle timeout; for example, 900000 ms gives 900 s.
				// If parsing fails or neither case holds, the 10-second default stays.
				if (PowershellThrottlingLimitsParser.Parse(exception.Message, out PowershellThrottlingLimits limits))
				{
					if (limits.RunSpacesRemaining.Value == 0)
					{
						span = TimeSpan.FromSeconds(limits.MaxRunspacesTimePeriod);
					}
					else if (limits.ActiveRunspaces.Value == limits.ActiveRunspaces.Limit)
					{
						span = TimeSpan.FromMilliseconds(connectionIdleTimeoutMs);
					}
				}

				System.Diagnostics.Trace.TraceWarning("A transient error has occurred. Waiting {0} to proceed.", span.TotalSeconds);
				Thread.Sleep(span);
				return true;
			}

			if (exception.ErrorCode == -2144108477)
			{
				var span = TimeSpan.FromMinutes(10);
				System.Diagnostics.Trace.TraceWarning("A transient error has occurred. Waiting {0} to proceed.", span.TotalMinutes);
				Thread.Sleep(span);
				return true;
			}

			if (exception.ErrorCode == 995)
			{
				var span = TimeSpan.FromSeconds(5);
				System.Diagnostics.Trace.TraceWarning("A transient error has occurred. Waiting {0} to proceed.", span.TotalSeconds);
				Thread.Sleep(span);
				return true;
			}

			if (exception.ErrorCode == -2144108453)
			{
				var span = TimeSpan.FromMilliseconds(connectionIdleTimeoutMs);
				System.Diagnostics.Trace.TraceWarning("A transient error has occurred. Waiting {0} to proceed.", span.TotalSeconds);
				Thread.Sleep(span);
				return true;
			}

			if (exception.ErrorCode == 5)
			{
				throw new PowershellException(exception.Message, exception);
			}

			var s = TimeSpan.FromSeconds(60);
			System.Diagnostics.Trace.TraceWarning("A transient error has occurred. Waiting {0} to proceed.", s.TotalSeconds);
			Thread.Sleep(s);

			return false;
		}

		private static void HandleInvalidRunspaceStateException(InvalidRunspaceStateException invalidRunspaceStateException)
		{
			var span = TimeSpan.FromSeconds(5);
			System.Diagnostics.Trace.TraceWarning("A transient error has occurred. Waiting {0} to proceed.", span.TotalSeconds);
			Thread.Sleep(span);
		}

		private static void HandleTimeoutException(TimeoutException timeoutException)
		{
			throw new TimeoutException( Properties.Resources.PowerShellCommandExcecutionTimeout);
		}

		void HandleRuntimeException(RuntimeException exception, ExchangeOnlineConnection connection)
		{
			// Only this one HResult triggers a reconnect; every other runtime error is logged and
			// ignored.
			int code = exception.HResult;

			System.Diagnostics.Trace.TraceInformation("ExchangeOnlineSessionCacheProcessingException HResult: {0}", code);
			if (code == -2146233087)
			{
				connection?.Dispose();
				connection?.Open();
				return;
			}
		}
	}
}
