using System;
using System.Threading;
using Ellavan.O365.Teams.Common.Logging;

namespace Ellavan.O365.Teams.AuditRunner
{
    /// <summary>
    /// The run's cancellation token. With console cancel on, Ctrl+C (or Ctrl+Break) cancels the run
    /// instead of killing the process, so the run's error paths and locks are released.
    /// </summary>
    public sealed class CancellationChecker
    {
        private readonly CancellationTokenSource source = new CancellationTokenSource();

        public CancellationChecker(bool cancelOnConsoleCancel)
        {
            if (cancelOnConsoleCancel)
            {
                Console.CancelKeyPress += (_, args) =>
                {
                    Logger.Info("Cancellation requested from the console.");
                    args.Cancel = true;
                    source.Cancel();
                };
            }
        }

        public CancellationToken CancellationToken => source.Token;
    }
}
