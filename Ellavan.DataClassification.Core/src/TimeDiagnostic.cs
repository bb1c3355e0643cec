using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Ellavan.CommonAPI.Interfaces;

namespace Ellavan.DataClassification.Core
{
    /// <summary>
    /// Traces how long a block took, from its construction to its disposal.
    /// </summary>
    public sealed class TimeDiagnostic : IDisposable
    {
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
        private readonly ILogWriter _logWriter;
        private readonly string _name;

        public TimeDiagnostic(ILogWriter logWriter, [CallerMemberName] string name = null)
        {
            _logWriter = logWriter;
            _name = name;
        }

        public void Dispose()
        {
            _stopwatch.Stop();
            _logWriter?.TraceInformation($"{_name} took {_stopwatch.Elapsed}");
        }
    }
}
