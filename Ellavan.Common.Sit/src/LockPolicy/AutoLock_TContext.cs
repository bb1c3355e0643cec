/*
 * Locks a context through a context-aware policy as soon as it is constructed; only the policy is
 * null-checked, so the context may be null.
 */
using System;

namespace Ellavan.Common.Sit.LockPolicy
{
  public partial class AutoLock<TContext> : IDisposable
  {
    private readonly TContext _context;
    private readonly ILockPolicy<TContext> _contextLockPolicy;
    private bool _throwIfContextNull;

    public AutoLock(ILockPolicy<TContext> contextLockPolicy, TContext context)
    {
      _context = context;
      _contextLockPolicy = Throw.IfNullElseReturn(contextLockPolicy, "contextLockPolicy");

      this.LockContext();
    }

    private void LockContext()
    {
      _contextLockPolicy.Lock(_context);
    }

    private void UnlockContext()
    {
      _contextLockPolicy.Unlock(_context);
    }
  }
}
