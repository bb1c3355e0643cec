namespace Ellavan.Common.Powershell.Exchange
{
    using System;
    using System.Diagnostics;
    using System.Management.Automation;
    using System.Management.Automation.Remoting;
    using System.Management.Automation.Runspaces;
    using System.Threading;
    using Ellavan.Common.Powershell.Properties;
    using Ellavan.Common.Powershell.Throttling;

    /// <summary>
    ///     Provides a method to process errors when working with ExchangeOnline v2, encountered during Powershell commands executions.
    /// </summary>
    internal class ExchangeOnlineV2SessionErrorHandler : ExchangeOnlineSessionErrorHandler
    {
        /// <summary>
        ///     Processes the error occurred during Powershell command execution.
        ///     Depending on the error type it waits, reopens the connection or rethrows the error.
        /// </summary>
        /// <param name="ex">
        ///     The exception that is the cause of the current exception.
        ///     We treat the exception like change of session system state caused by remote termination of the session.
        /// </param>
        /// <param name="connection">The powershell object where the request was invoked.</param>
        internal override void Handle(Exception ex, ExchangeOnlineConnection connection = null)
        {
            Trace.TraceInformation("Starting to handle errors for '{0}' exception. Inner exception(s) {0}", ex);
            PowershellCommandException pce = ex as PowershellCommandException;

            if (pce != null)
            {
                // Set when any inner exception was matched; one match is enough to suppress the
                // rethrow and the reconnect below.
                var handled = false;
                // Every inner exception is handled in turn, so one batch with several transport
                // errors sleeps once per error.
                foreach (var innerException in pce.InnerExceptions)
                {
                    var transporEx = innerException as PSRemotingTransportException;
                    if (transporEx != null)
                    {
                        handled = true;
                        HandlePSRemotingTransportException(transporEx, connection);
                    }
                    else
                    {
                        var runspaceEx = innerException as InvalidRunspaceStateException;
                        if (runspaceEx != null)
                        {
                            handled = true;
                            this.HandleInvalidRunspaceException(runspaceEx);
                        }
                        else
                        {
                            var runtimeEx = innerException as RuntimeException;
                            if (runtimeEx == null)
                            {
                                // Inner exceptions of any other type are ignored; if all are
                                // ignored, the connection check below decides.
                                continue;
                            }

                            // A runtime error is only logged; marking it handled stops the command
                            // error from being rethrown.
                            Trace.TraceError("HResult: {0}", runtimeEx.HResult);
                            handled = true;
                        }
                    }
                }

                if (handled)
                {
                    return;
                }

                // Without a connection, or with one that still answers, the error is not a session
                // fault and goes back to the caller.
                if (connection == null || connection.IsAlive())
                {
                    throw pce;
                }

                // The old session is disposed before reopening so the same connection object is
                // reused in place.
                connection.Dispose();
                connection.Open();
                return;
            }

            TimeoutException te = ex as TimeoutException;
            if (te != null)
            {
                // The connection is marked broken before the timeout is rethrown, so it is not
                // reused as live.
                connection?.SetBroken();
                this.HandleTimeoutException(te);
                return;
            }

            // Only the inner exception is inspected here; a runtime exception at the top level
            // falls through unhandled.
            RuntimeException rexc = ex.InnerException as RuntimeException;
            if (rexc != null)
            {
                this.HandleRuntimeException(rexc, connection);
            }
        }

        /// <summary>
        ///     Handles MS Powershell throttling issues.
        ///     Please look for 'About Throttling' article.
        /// </summary>
        /// <param name="x">PSRemotingTransportException exception instance.</param>
        /// <param name="connection">The powershell object where the request was invoked.</param>
        private static void HandlePSRemotingTransportException(PSRemotingTransportException x, ExchangeOnlineConnection connection)
        {
            Trace.TraceInformation("Handling PSRemotingTransportException with '{0}' ErrorCode", x.ErrorCode);
#pragma warning disable S2589, MA0045
            var ec = x;
            // Without a connection the idle wait defaults to 900000 ms, which is 15 minutes.
            var configuredIdleTimeoutMs = connection == null ? 900000 : connection.Options.IdleTimeoutMs;
            // A false result means none of the known codes matched; the session is then rebuilt
            // after the default wait.
            if (!HandlePSRemotingTransportExceptionFurther(ec, configuredIdleTimeoutMs))
#pragma warning restore S2589, MA0045
            {
                connection?.Dispose();
                connection?.Open();
            }
        }

        /// <summary>
        ///     Handles MS Powershell throttling issues.
        ///     Please look for 'About Throttling' article.
        /// </summary>
        /// <param name="x">PSRemotingTransportException exception instance.</param>
        /// <param name="configuredIdleTimeoutMs">The configured idle timeout of the connection in milliseconds.</param>
        private static bool HandlePSRemotingTransportExceptionFurther(PSRemotingTransportException x, int configuredIdleTimeoutMs)
        {
            // These two codes get a fixed 30 second wait and keep the current session.
            if (x.ErrorCode == -2144108103 || x.ErrorCode == -2144108102)
            {
                var retryTimeDelay = TimeSpan.FromSeconds(30);
                Trace.TraceWarning("Handling Quota limitations for '{0}' seconds", retryTimeDelay);
                Thread.Sleep(retryTimeDelay);

                return true;
            }

            if (x.ErrorCode == -2141974624)
            {
                var retryTimeDelay = TimeSpan.FromSeconds(10);
                // If the message cannot be parsed, the 10 second default stands.
                if (PowershellThrottlingLimitsParser.Parse(x.Message, out var limits))
                {
                    // With no runspaces left, the wait spans the whole limit period, given in
                    // seconds.
                    if (limits.RunSpacesRemaining.Value == 0)
                    {
                        retryTimeDelay = TimeSpan.FromSeconds(limits.MaxRunspacesTimePeriod);
                    }
                    else if (limits.ActiveRunspaces.Value == limits.ActiveRunspaces.Limit)
                    {
                        // When all active runspaces are used, waiting one idle timeout lets the
                        // server drop idle ones.
                        retryTimeDelay = TimeSpan.FromMilliseconds(configuredIdleTimeoutMs);
                    }
                }

                Trace.TraceWarning("Handling Quota limitations for '{0}' seconds", retryTimeDelay.TotalSeconds);
                Thread.Sleep(retryTimeDelay);

                return true;
            }

            if (x.ErrorCode == -2144108477)
            {
                // This code blocks the calling thread for 10 minutes.
                var retryTimeDelay = TimeSpan.FromMinutes(10);
                Trace.TraceWarning("Handling OPERATION_ABORTED limitations for '{0}' minutes", retryTimeDelay.TotalMinutes);
                Thread.Sleep(retryTimeDelay);

                return true;
            }

            if (x.ErrorCode == 995)
            {
                var retryTimeDelay = TimeSpan.FromSeconds(5);
                Trace.TraceWarning("Handling ABORT__TARGET_NOT_AVAILABLE limitations for '{0}' seconds", retryTimeDelay.TotalSeconds);
                Thread.Sleep(retryTimeDelay);

                return true;
            }

            if (x.ErrorCode == -2144108453)
            {
                var retryTimeDelay = TimeSpan.FromMilliseconds(configuredIdleTimeoutMs);
                Trace.TraceWarning("Handling ABORT__TARGET_NOT_AVAILABLE limitations for '{0}' seconds", retryTimeDelay.TotalSeconds);
                Thread.Sleep(retryTimeDelay);

                return true;
            }

            // Code 5 is not retried: it is rethrown as a PowershellException and the caller sees
            // it.
            if (x.ErrorCode == 5)
            {
                throw new PowershellException(x.Message, x);
            }

            var afterDefaultRetryTimeDelay = TimeSpan.FromSeconds(60);
            Trace.TraceWarning("Handling ABORT__TARGET_NOT_AVAILABLE limitations for '{0}' seconds", afterDefaultRetryTimeDelay.TotalSeconds);
            // 60000 ms matches the 60 seconds logged above; both must change together.
            Thread.Sleep(60000);

            return false;
        }

        /// <summary>
        ///     Handles MS Powershell Runspaces issues.
        ///     Please look for 'About Throttling' article.
        /// </summary>
        /// <param name="x">InvalidRunspaceStateException exception instance.</param>
        private void HandleInvalidRunspaceException(InvalidRunspaceStateException x)
        {
            // A fixed 5 second pause; the runspace itself is not reopened here.
            var retryTimeDelay = TimeSpan.FromSeconds(5);

            Trace.TraceWarning("Handling ABORT__TARGET_NOT_AVAILABLE limitations for '{0}' seconds", retryTimeDelay.TotalSeconds);
            Thread.Sleep(retryTimeDelay);
        }

        /// <summary>
        ///     Handles invocation Powershell command processing timeout exceptions.
        /// </summary>
        /// <param name="x">TimeoutException exception instance.</param>
        private void HandleTimeoutException(TimeoutException x)
        {
            // The original timeout is replaced by one carrying a resource message, so its stack
            // trace is lost.
            throw new TimeoutException(Resources.PowerShellCommandExcecutionTimeout);
        }

        /// <summary>
        /// Handles powershell commands runtime language specific exceptions.
        /// </summary>
        /// <param name="x">The Runtime language specific exceptions exception instance.</param>
        /// <param name="connection">The powershell object where the request was invoked.</param>
        private void HandleRuntimeException(RuntimeException x, ExchangeOnlineConnection connection)
        {
            int hresult = x.HResult;

            Trace.TraceInformation("HResult: {0}", hresult);

            // Only this HResult triggers a reconnect; other runtime errors are logged and
            // swallowed.
            if (hresult == -2146233087)
            {
                connection?.Dispose();
                connection?.Open();
            }
        }
    }
}
