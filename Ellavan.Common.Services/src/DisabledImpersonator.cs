/*
 * Provides an impersonator whose every member does nothing, so callers use the same calls when
 * impersonation is off.
 */
using System;
using Ellavan.Common.Services.Impersonation;

internal sealed class DisabledImpersonator : IImpersonator, IDisposable
{
    public void Impersonate()
    {
    }

    public void Undo()
    {
    }

    /// <summary>
    /// A fresh null context is returned on each call.
    /// </summary>
    public IImpersonationContext ImpersonateContext()
    {
        return new NullImpersonationContext();
    }

    public void Dispose()
    {
    }

}
