/*
 * Uses an event wait handle as a lock: Lock waits until the event is set, and Unlock sets it. With
 * AutoReset and an initial true state, one waiter passes per Set.
 */
using System;
using System.Threading;

namespace Ellavan.Common.Sit.LockPolicy
{
  public sealed class EventLockPolicy : ILockPolicy, IDisposable
  {
    private readonly EventWaitHandle _waitHandle;

    public EventLockPolicy(bool initialState, EventResetMode mode)
    {
      _waitHandle = new EventWaitHandle(initialState, mode);
    }

    public void Lock()
    {
      _waitHandle.WaitOne();
    }

    public void Unlock()
    {
      _waitHandle.Set();
    }

    public void Dispose()
    {
      _waitHandle.Close();
    }
  }
}
