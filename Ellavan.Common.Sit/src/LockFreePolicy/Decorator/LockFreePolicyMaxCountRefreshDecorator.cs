/*
 * Wraps a lock-free policy so that each TryLock first reads a maximum count from a provider and
 * pushes it to a consumer, which lets the limit change between attempts. Create points the
 * consumer straight at a semaphore's MaxCount.
 */
using System;
using Ellavan.Common.Sit.Consumer;
using Ellavan.Common.Sit.Provider;

namespace Ellavan.Common.Sit.LockFreePolicy.Decorator
{
  public class LockFreePolicyMaxCountRefreshDecorator : ILockFreePolicy
  {
    private readonly IProvider<int> _maxCountProvider;
    private readonly IConsumer<int> _maxCountConsumer;
    private readonly ILockFreePolicy _target;

    internal LockFreePolicyMaxCountRefreshDecorator(ILockFreePolicy target, IProvider<int> maxCountProvider, IConsumer<int> maxCountConsumer)
    {
      if (target == null)
      {
        throw new ArgumentNullException("target");
      }

      if (maxCountProvider == null)
      {
        throw new ArgumentNullException("maxCountProvider");
      }

      if (maxCountConsumer == null)
      {
        throw new ArgumentNullException("maxCountConsumer");
      }

      _target = target;
      _maxCountProvider = maxCountProvider;
      _maxCountConsumer = maxCountConsumer;
    }

    public bool TryLock()
    {
      // The new limit applies to this attempt; if the provider throws, the target is never tried.
      Refresh();
      return _target.TryLock();
    }

    public void Unlock()
    {
      // No refresh here, so a lowered limit takes effect on the next TryLock.
      _target.Unlock();
    }

    private void Refresh()
    {
      _maxCountConsumer.Put(_maxCountProvider.Get());
    }

    public static LockFreePolicyMaxCountRefreshDecorator Create(LockFreeIntrelockedSemaphore target, IProvider<int> maxCountProvider)
    {
      return new LockFreePolicyMaxCountRefreshDecorator(target, maxCountProvider, new ActionConsumer<int>(maxCount => target.MaxCount = maxCount));
    }
  }
}
