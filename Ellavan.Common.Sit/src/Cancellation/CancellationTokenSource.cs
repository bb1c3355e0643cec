using System;

namespace Ellavan.Common.Sit.Cancellation
{
    // Lost from the decompiled tree; written from its callers (ThreadPeriodicalExecutor, 060, 061).
    /// <summary>
    /// ICancellationTokenSource over the framework's source.
    /// </summary>
    public class CancellationTokenSource : ICancellationTokenSource
    {
        private readonly System.Threading.CancellationTokenSource source = new System.Threading.CancellationTokenSource();

        public bool IsCancellationRequested => source.IsCancellationRequested;

        // The concrete token, as 064 CommandExecutor takes it.
        public CancellationToken Token => new CancellationToken(source.Token);

        ICancellationToken ICancellationTokenSource.Token => Token;

        public void Cancel()
        {
            source.Cancel();
        }

        public void Dispose()
        {
            source.Dispose();
        }
    }
}
