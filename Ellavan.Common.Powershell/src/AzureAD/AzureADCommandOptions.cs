/*
 * Holds per-command settings: a callback that runs after each successful command with its timing
 * and warnings, and a flag that traces each command's text before it runs.
 */
namespace Ellavan.Common.Powershell.AzureAD;

using global::System;

public class AzureADCommandOptions
{
    private Action<AzureADCommandExecutionEventArgs> _executionCallback;

    private bool _traceCommands;

    public Action<AzureADCommandExecutionEventArgs> ExecutionCallback
    {
        get
        {
            return _executionCallback;
        }

        set
        {
            _executionCallback = value;
        }
    }

    public bool TraceCommands
    {
        get
        {
            return _traceCommands;
        }

        set
        {
            _traceCommands = value;
        }
    }
}
