/*
 * Disposable contract that returns a BasicGroup for an identifier of type T.
 */
using System;

namespace Ellavan.O365.AzureAd.Snapshot
{
    public interface IMembershipProvider<T> : IDisposable
    {
        BasicGroup GetMembership(T id);
    }
}
