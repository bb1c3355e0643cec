using System.Diagnostics;

namespace Ellavan.Common.Services
{
    internal static class TraceFlusher
    {
        /// <summary>
        /// Writes out what the trace listeners still hold.
        /// </summary>
        public static void Flush()
        {
            Trace.Flush();
        }
    }
}
