/*
 * Wraps a framework CancellationToken in a CancellationTokenWrapper so that code expecting
 * ICancellationToken can observe it.
 */
using System.Threading;
using Ellavan.Common.SitLib.Utils;

internal static class CancellationAdapter
{
    public static ICancellationToken ToCancellationToken(CancellationToken token)
    {
        // Each call allocates a new wrapper, and every wrapper reads the token passed in.
        return new CancellationTokenWrapper(token);
    }
}
