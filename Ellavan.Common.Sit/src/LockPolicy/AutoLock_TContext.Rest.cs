using System;

namespace Ellavan.Common.Sit.LockPolicy
{
  // The rest of AutoLock<TContext>, lost from the decompiled tree; written from AutoLock, its
  // non-context twin.
  public partial class AutoLock<TContext>
  {
    private bool _isDisposed;

    /// <summary>
    /// Unlocks the context once; a second Dispose does nothing.
    /// </summary>
    public void Dispose()
    {
      if (_isDisposed)
        return;

      _isDisposed = true;
      this.UnlockContext();
    }
  }
}
