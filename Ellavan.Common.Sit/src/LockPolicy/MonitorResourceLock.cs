using System.Threading;

namespace Ellavan.Common.Sit.LockPolicy
{
  /// <summary>
  /// Reentrant on the same thread; Unlock must be called on the thread that locked, or Monitor.Exit
  /// throws.
  /// </summary>
  public class MonitorResourceLock : ILockPolicy
  {
    private readonly object _source;

    // Lost from the decompiled tree; used by 060 and 064: a lock on an object of its own.
    public MonitorResourceLock() : this(new object())
    {
    }

    public MonitorResourceLock(object source)
    {
      _source = source;
    }

    public void Lock()
    {
      Monitor.Enter(_source);
    }

    public void Unlock()
    {
      Monitor.Exit(_source);
    }
  }
}
