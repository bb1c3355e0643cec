/*
 * Lets a context-free lock policy stand in for a context-aware one; the context is discarded, so
 * every context shares one lock.
 */
using System;

namespace Ellavan.Common.Sit.LockPolicy.Adapter
{
  public class IgnoreContextLockPolicyAdapter<TContext> : ILockPolicy<TContext>
  {
    private readonly ILockPolicy _target;

    public IgnoreContextLockPolicyAdapter(ILockPolicy target)
    {
      _target = target ?? throw new ArgumentNullException("target");
    }

    public void Lock(TContext context)
    {
      _target.Lock();
    }

    public void Unlock(TContext context)
    {
      _target.Unlock();
    }
  }
}
