/*
 * Starts impersonating a token's user on the current thread when constructed, and reverts that on
 * disposal.
 */
using System;
using System.Security.Principal;

namespace Ellavan.Common.Sit.Impersonation
{
  public class ImpersonationContext : IDisposable
  {
    private WindowsImpersonationContext _impersonationContext;

    public ImpersonationContext(ImpersonationToken token)
    {
      _impersonationContext = WindowsIdentity.Impersonate(token.TokenHandle);
    }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      // Undo runs before release; resetting the field makes a second Dispose a no-op.
      if (disposing && _impersonationContext != null)
      {
        _impersonationContext.Undo();
        _impersonationContext.Dispose();
        _impersonationContext = null;
      }
    }
  }
}
