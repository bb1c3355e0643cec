/*
 * Settings read by ExchangeOnlineCommand: tracing switches, a timing callback, the retry count
 * handed to the retry policy (3 by default), and the command texts whose empty results trigger one
 * more run.
 */
using System;
using System.Collections.ObjectModel;

namespace Ellavan.Common.Powershell.Exchange
{
    public class ExchangeOnlineCommandOptions
    {
        private readonly Collection<string> _commandsToRetry = new Collection<string>();

        public Action<ExchangeOnlineCommandExecutionEventArgs> ExecutionCallback { get; set; }

        public bool TraceCommands { get; set; }

        public bool TraceResponse { get; set; }

        public Collection<string> CommandsToRetry => _commandsToRetry;

        public int ExecutionRetryCount { get; set; } = 3;
    }
}
