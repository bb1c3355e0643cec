/*
 * Adapts a framework CancellationToken to ICancellationToken by forwarding each member to the
 * token it holds.
 */
using System.Threading;
using Ellavan.Common.SitLib.Utils;

internal sealed class CancellationTokenWrapper : ICancellationToken
{
    /// <summary>
    /// The field holds a copy of the struct, but a copy still sees cancellation of the same source.
    /// </summary>
    private CancellationToken token;

    public CancellationTokenWrapper(CancellationToken token)
    {
        this.token = token;
    }

    public bool IsCancellationRequested
    {
        get { return token.IsCancellationRequested; }
    }

    public WaitHandle WaitHandle
    {
        get { return token.WaitHandle; }
    }

    public void ThrowIfCancellationRequested()
    {
        token.ThrowIfCancellationRequested();
    }
}
