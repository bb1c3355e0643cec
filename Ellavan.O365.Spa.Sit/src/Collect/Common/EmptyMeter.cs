/*
 * An IMeter that simply runs the function and measures nothing; Dispose does nothing.
 */
using System;

namespace Ellavan.O365.Spa.Sit.Collect.Common
{
  internal class EmptyMeter : IMeter, IDisposable
  {
    public void Dispose()
    {
    }

    public T Execute<T>(Func<T> func)
    {
      return func();
    }
  }
}
