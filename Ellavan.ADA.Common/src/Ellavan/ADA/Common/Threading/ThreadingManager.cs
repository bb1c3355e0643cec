using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Ellavan.ADA.Common.Threading
{
  public class ThreadingManager
  {
    ///<summary>
    /// Starts all given functions in the assigned threads and waits for the results
    ///</summary>
    ///<param name="timeout">Timeout for each thread in milliseconds. System.Threading.Timeout.Infinite means no timeout.</param>
    public static IList<T> RunEachInThread<T>(IEnumerable<Func<T>> funcs, int timeout)
    {
      List<T> res = new List<T>(funcs.Count());
      List<IAsyncResult> asyncResults = new List<IAsyncResult>(funcs.Count());
      List<WaitHandle> handles = new List<WaitHandle>(funcs.Count());

      foreach(var func in funcs)
      {
        // Delegate BeginInvoke is only supported on .NET Framework; each function runs on a
        // thread-pool thread.
        asyncResults.Add(func.BeginInvoke(null, null));
        handles.Add(asyncResults[asyncResults.Count - 1].AsyncWaitHandle);
      }

      // If not all calls finish within the timeout, a TimeoutException is thrown instead of
      // waiting for them. WaitAll also accepts at most 64 handles.
      if (!WaitHandle.WaitAll(handles.ToArray(), timeout))
        throw new TimeoutException("Not all functions completed within the given timeout.");

      for(int i=0; i < funcs.Count(); i++)
      {         
        // Results are returned in the same order as funcs. An exception thrown by a function is
        // rethrown here, and the remaining results are not collected.
        res.Add(funcs.ElementAt(i).EndInvoke(asyncResults[i]));
      }

      return res;
    }
  }
}
