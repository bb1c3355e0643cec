/*
 * Carries the elapsed time and the warnings of one finished command to the execution callback set
 * in the command options.
 */
namespace Ellavan.Common.Powershell.AzureAD;

using global::System;
using global::System.Collections.Generic;

public class AzureADCommandExecutionEventArgs
{
    private List<string> _warnings = new List<string>();

    private TimeSpan _executionTime;

    /// <summary>
    /// Warnings are copied into this object's own list when it is built, so the response they came
    /// from can change without affecting it.
    /// </summary>
    public AzureADCommandExecutionEventArgs(TimeSpan executionTime, IEnumerable<string> warnings)
    {
        _warnings.AddRange(warnings);
        ExecutionTime = executionTime;
    }

    public TimeSpan ExecutionTime
    {
        get
        {
            return _executionTime;
        }

        private set
        {
            _executionTime = value;
        }
    }

    /// <summary>
    /// Hands out the mutable list itself, not a copy.
    /// </summary>
    public IList<string> Warnings
    {
        get
        {
            return _warnings;
        }
    }
}
