/*
 * Runs a function and returns its result, reporting elapsed UTC time rounded to whole
 * milliseconds. An exception from func propagates.
 */
using System;

namespace Ellavan.O365.Spa.Sit.Collect.Common
{
  static class DebugHelper
  {
    public static T PerformWithTimeMeasurement<T>(Func<T> func, out int millisenconds)
    {
      DateTime start = DateTime.UtcNow;
      var result = func.Invoke();
      DateTime end = DateTime.UtcNow;

      var time = end - start;
      millisenconds = Convert.ToInt32(time.TotalMilliseconds);

      return result;
    }
  }
}
