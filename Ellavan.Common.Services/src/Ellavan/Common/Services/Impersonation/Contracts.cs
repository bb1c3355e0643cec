/*
 * Impersonation contracts: an impersonator switches identity with Impersonate and reverts with
 * Undo, or returns a disposable context that has its own Undo.
 */
using System;
using System.Security.Principal;

using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace Ellavan.Common.Services.Impersonation
{
    public interface IImpersonationContext : IDisposable
    {
        void Undo();
    }

    public interface IImpersonator : IDisposable
    {
        void Impersonate();
        void Undo();
        IImpersonationContext ImpersonateContext();
    }
}
