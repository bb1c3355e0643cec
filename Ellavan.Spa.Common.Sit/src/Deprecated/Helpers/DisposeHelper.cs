/*
 * Disposes each item in turn. Any exception is caught and written with Trace.TraceError, so one
 * failing item does not stop the rest from being disposed.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.Spa.Common.Sit.Deprecated.Helpers
{
    public static class DisposeHelper
    {
        public static void DisposeNoThrow(IEnumerable<IDisposable> disposables)
        {
            // A null item throws inside the try block, so it is caught and traced like any other
            // failure.
            foreach (var disposable in disposables)
            {
                try
                {
                    disposable.Dispose();
                }
                catch (Exception e)
                {
                    System.Diagnostics.Trace.TraceError($"Error while disposing {disposable}. {e}");
                }
            }
        }
    }
}
