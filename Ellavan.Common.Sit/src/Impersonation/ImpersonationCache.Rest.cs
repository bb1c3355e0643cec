namespace Ellavan.Common.Sit.Impersonation
{
  // The rest of ImpersonationCache, lost from the decompiled tree; written from Dispose, which
  // calls it under the lock.
  public partial class ImpersonationCache
  {
    /// <summary>
    /// Closes every cached token once; after it Get and Refresh throw ObjectDisposedException.
    /// </summary>
    private void DisposeContext()
    {
      if (_isDisposed)
      {
        return;
      }

      foreach (ImpersonationToken token in _tokens.Values)
      {
        token.Dispose();
      }

      _tokens.Clear();
      _isDisposed = true;
    }
  }
}
