/*
 * Runs a PowerShell command over an Exchange Online connection with timeout, retry, one optional
 * re-run on an empty result, tracing and a timing callback, all driven by
 * ExchangeOnlineCommandOptions. ExecuteCore wraps the base execution in RetryExecutionPolicy
 * inside TimeoutExecutionPolicy. Each failed attempt is passed, with the connection, to the
 * session error handler. The final elapsed time and the response warnings go to the options'
 * ExecutionCallback.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Management.Automation;

namespace Ellavan.Common.Powershell.Exchange
{
    internal class ExchangeOnlineCommand : PowershellCommand
    {
        private readonly ExchangeOnlineConnection _connection;
        private readonly ExchangeOnlineCommandOptions _options;
        private readonly ExchangeOnlineSessionErrorHandler _errorHandler;

        public ExchangeOnlineCommand(ExchangeOnlineConnection connection, 
            ExchangeOnlineCommandOptions options, ExchangeOnlineSessionErrorHandler errorHandler)
            : base(connection.InternalConnection)
        {
            _connection = connection;
            _options = options;
            _errorHandler = errorHandler;
        }

        protected override PowershellResponse ExecuteCore()
        {
            if (_options.TraceCommands)
            {
                Trace.TraceInformation(ToString());
            }

            // One stopwatch covers every attempt: Start has no effect while it is already running,
            // and it is paused while the error handler runs, so the reported time leaves out
            // handling time.
            var stopwatch = new Stopwatch();

            var response = TimeoutExecutionPolicy.Execute(() =>
            {
                return RetryExecutionPolicy.Execute(() =>
                {
                    stopwatch.Start();
                    var r = this.base_ExecuteCore();
                    return r;

                }, _options.ExecutionRetryCount, (ex) =>
                {
                    stopwatch.Stop();
                    _errorHandler.Handle(ex, _connection);
                });
            }, this.CommandTimeout);

            // Runs the whole timed, retried execution once more when CommandText is listed in
            // CommandsToRetry (an exact, case-sensitive match) and the first response has no
            // results. The second response is used whatever it holds.
            if (_options.CommandsToRetry.Contains(this.CommandText) && !response.Result.Any())
            {
                response = TimeoutExecutionPolicy.Execute(() =>
                {
                    return RetryExecutionPolicy.Execute(() =>
                    {
                        stopwatch.Start();
                        var r = this.base_ExecuteCore();
                        return r;

                    }, _options.ExecutionRetryCount, (ex) =>
                    {
                        stopwatch.Stop();
                        _errorHandler.Handle(ex, _connection);
                    });
                }, this.CommandTimeout);
            }

            stopwatch.Stop();

            if (_options.TraceResponse)
            {
                Trace.TraceInformation(EllavanLocalization.db(394024138));
                foreach (var psobject in response.Result)
                {
                    Trace.TraceInformation(psobject.ToString());
                }
            }

            _options.ExecutionCallback?.Invoke(new ExchangeOnlineCommandExecutionEventArgs(stopwatch.Elapsed, response.Warnings));

            return response;
        }

        /// <summary>
        /// Lets the lambdas above call the base implementation instead of this override.
        /// </summary>
        private PowershellResponse base_ExecuteCore()
        {
            return base.ExecuteCore();
        }
    }
}
