using System.Threading;

namespace Ellavan.Common.Sit.Cancellation
{
    // Lost from the decompiled tree; written from its callers (CancellationTokenSource, 060, 153).
    /// <summary>
    /// ICancellationToken over the framework's token; None is never cancelled.
    /// </summary>
    public class CancellationToken : ICancellationToken
    {
        public static readonly CancellationToken None = new CancellationToken(System.Threading.CancellationToken.None);

        private readonly System.Threading.CancellationToken token;

        public CancellationToken(System.Threading.CancellationToken token)
        {
            this.token = token;
        }

        public bool IsCancellationRequested => token.IsCancellationRequested;

        public WaitHandle WaitHandle => token.WaitHandle;

        public void ThrowIfCancellationRequested()
        {
            token.ThrowIfCancellationRequested();
        }

        // For 172: the Spa libraries (141) take this token in some places and the framework's in
        // others (the base BackgroundTaskManager); the original had one type, so both convert.
        public static implicit operator CancellationToken(System.Threading.CancellationToken token) => new CancellationToken(token);

        public static implicit operator System.Threading.CancellationToken(CancellationToken token) => token == null ? System.Threading.CancellationToken.None : token.token;
    }
}
