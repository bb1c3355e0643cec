/*
 * Runs the base PowerShell command inside a timeout policy and a retry policy. When a command
 * error happens on a connection that no longer answers, the shared connection is reopened before
 * the retry. Each successful run is timed, and its duration and warnings go to the execution
 * callback.
 */
namespace Ellavan.Common.Powershell.AzureAD;

using global::System;
using global::System.Diagnostics;
using global::Ellavan.Common.Powershell.Properties;

internal class AzureADPowershellCommand : PowershellCommand
{
    private AzureADConnection _connection;
    private AzureADCommandOptions _commandOptions;

    public AzureADPowershellCommand(AzureADConnection connection, AzureADCommandOptions commandOptions) : base(connection.InternalConnection)
    {
        _connection = connection;
        _commandOptions = commandOptions;
    }

    protected override PowershellResponse ExecuteCore()
    {
        // Tracing happens once per call, before any attempt or reconnect.
        if (this._commandOptions.TraceCommands)
        {
            Trace.TraceInformation(ToString());
        }

        Stopwatch watch = Stopwatch.StartNew();

        // CommandTimeout bounds the attempts together with any reconnect made in the handler.
        PowershellResponse response = TimeoutExecutionPolicy.Execute<PowershellResponse>(() =>
        {
            return RetryExecutionPolicy.Execute<PowershellResponse>(() =>
            {
                return base.ExecuteCore();
            }, 
            attemptCount: 1,
            handler: (exc) =>
            {
                // A command error on a live connection is treated as a real failure and rethrown.
                // Otherwise the shared connection is disposed and reopened so the retry runs on a
                // fresh session.
                if (exc is PowershellCommandException)
                {
                    if (_connection.IsAlive())
                    {
                        throw exc;
                    }
                    else
                    {
                        _connection.Dispose();
                        _connection.Open();

                        var connectionOpened = _connection.Options.ConnectionOpened;
                        if (connectionOpened != null)
                        {
                            connectionOpened(this._connection);
                        }
                    }
                }
                else if (exc is TimeoutException)
                {
                    // Replaces the policy's timeout with one carrying the resource message.
                    throw new TimeoutException(Resources.PowerShellCommandExcecutionTimeout);
                }
            });
        }, CommandTimeout);
        
        // The elapsed time includes any reconnect and retry, not just the final attempt.
        watch.Stop();

        // Only reached when a response was produced; exceptions thrown above skip the callback.
        var executionCallback = _commandOptions.ExecutionCallback;
        if (executionCallback != null)
        {
            executionCallback(new AzureADCommandExecutionEventArgs(watch.Elapsed, response.Warnings));
        }

        return response;
    }
}
