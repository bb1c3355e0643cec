/*
 * Event data holding the execution time and a private copy of the given warnings; List.AddRange
 * throws if warnings is null.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.Common.Powershell.Exchange
{
    public class ExchangeOnlineCommandExecutionEventArgs : EventArgs
    {
        public ExchangeOnlineCommandExecutionEventArgs(TimeSpan executionTime, IEnumerable<string> warnings)
        {
            _warnings.AddRange(warnings);
            ExecutionTime = executionTime;
        }

        public TimeSpan ExecutionTime { get; private set; }

        private readonly List<string> _warnings = new List<string>();
        public IList<string> Warnings => _warnings;
    }
}
