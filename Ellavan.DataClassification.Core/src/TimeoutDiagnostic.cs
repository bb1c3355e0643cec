using System;
using System.Diagnostics;

namespace Ellavan.DataClassification.Core
{
    /// <summary>
    /// Tells when a command's timeout (in seconds, 0 = none, as SqlCommand.CommandTimeout) has passed.
    /// </summary>
    internal sealed class TimeoutDiagnostic : IDisposable
    {
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
        private readonly int _timeoutSeconds;

        public TimeoutDiagnostic(int timeoutSeconds)
        {
            _timeoutSeconds = timeoutSeconds;
        }

        public bool IsTimeoutElapsed => _timeoutSeconds > 0 && _stopwatch.Elapsed.TotalSeconds >= _timeoutSeconds;

        public void Dispose() => _stopwatch.Stop();
    }
}
