/*
 * Adapts one cancellation token interface to another so a token from the Sit cancellation library
 * can be passed where the SitLib utilities expect theirs. Every member forwards straight to the
 * wrapped token, and the adapter holds no state of its own.
 */
using System;
using System.Threading;

internal sealed class CancellationTokenAdapter : global::Ellavan.Common.SitLib.Utils.ICancellationToken
{
    private readonly global::Ellavan.Common.Sit.Cancellation.ICancellationToken cancellationToken;

    public CancellationTokenAdapter(global::Ellavan.Common.Sit.Cancellation.ICancellationToken cancellationToken)
    {
        // A null token is rejected here, so the forwarding members never need their own null
        // checks.
        this.cancellationToken = cancellationToken ?? throw new ArgumentNullException("cancellationToken");
    }

    public bool IsCancellationRequested
    {
        get
        {
            return this.cancellationToken.IsCancellationRequested;
        }
    }

    public WaitHandle WaitHandle
    {
        get
        {
            return this.cancellationToken.WaitHandle;
        }
    }

    public void ThrowIfCancellationRequested()
    {
        this.cancellationToken.ThrowIfCancellationRequested();
    }
}
