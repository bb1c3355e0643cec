/*
 * Takes the lock in its constructor and releases it on disposal, for use in a using block.
 */
using System;

namespace Ellavan.Common.Sit.LockPolicy
{
  public sealed class AutoLock : IDisposable
  {
    private ILockPolicy _lockPolicy;

    public AutoLock(ILockPolicy source)
    {
      if (source == null)
      {
        throw new ArgumentNullException("source");
      }

      source.Lock();

      _lockPolicy = source;
    }

    public void Dispose()
    {
      // Clearing the field makes a repeat Dispose skip a second Unlock.
      if (_lockPolicy != null)
      {
        _lockPolicy.Unlock();
        _lockPolicy = null;
      }
    }
  }
}
