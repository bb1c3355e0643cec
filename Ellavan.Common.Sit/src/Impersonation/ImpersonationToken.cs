/*
 * Wraps a raw token handle and closes it on disposal.
 */
using System;

namespace Ellavan.Common.Sit.Impersonation
{
  public class ImpersonationToken : IDisposable
  {
    private IntPtr _tokenHandle;

    public ImpersonationToken(IntPtr token)
    {
      _tokenHandle = token;
    }

    public IntPtr TokenHandle
    {
      get
      {
        return _tokenHandle;
      }
    }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      // Zero and -1 both count as no handle; close errors are swallowed, and zeroing the field
      // makes a repeat Dispose do nothing.
      if (_tokenHandle != IntPtr.Zero && _tokenHandle != new IntPtr(-1))
      {
        try
        {
          NativeMethods.CloseHandle(_tokenHandle);
        }
        catch
        { }
        _tokenHandle = IntPtr.Zero;
      }
    }
  }
}
