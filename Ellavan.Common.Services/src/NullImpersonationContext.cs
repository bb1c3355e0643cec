/*
 * Impersonation context whose Undo and Dispose both do nothing.
 */
using Ellavan.Common.Services.Impersonation;
using System;

internal sealed class NullImpersonationContext : IImpersonationContext, IDisposable
{
    public void Undo()
    {
    }

    public void Dispose()
    {
    }
}
