/*
 * Counts holders with compare-and-swap and refuses entry when the count would exceed MaxCount,
 * which starts at 1.
 */
using System.Threading;

namespace Ellavan.Common.Sit.LockFreePolicy
{
  public class LockFreeIntrelockedSemaphore : ILockFreePolicy
  {
    private int _actual;
    private int _maxCount;

    public LockFreeIntrelockedSemaphore()
    {
      this.MaxCount = 1;
    }

    public int MaxCount
    {
      get
      {
        return _maxCount;
      }
      set
      {
        _maxCount = value;
      }
    }

    public bool TryLock()
    {
      var prev = _actual;

      if (prev + 1 > this.MaxCount)
      {
        return false;
      }

      // Returns false without retrying if another thread changed the count after it was read.
      return (Interlocked.CompareExchange(ref _actual, prev + 1, prev) == prev);
    }

    public void Unlock()
    {
      Interlocked.Decrement(ref _actual);
    }
  }
}
