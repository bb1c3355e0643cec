using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Ellavan.CommonAPI.Interfaces;

namespace Ellavan.DataClassification.Core
{
    /// <summary>
    /// Traces the start and the end (with its duration) of one SQL operation.
    /// </summary>
    public sealed class SqlOperationScope : IDisposable
    {
        private readonly Stopwatch _stopwatch = Stopwatch.StartNew();
        private readonly ILogWriter _logWriter;
        private readonly string _name;

        public SqlOperationScope(ILogWriter logWriter, [CallerMemberName] string name = null)
        {
            _logWriter = logWriter;
            _name = name;
            _logWriter?.TraceVerbose($"{_name} started");
        }

        public void Dispose()
        {
            _stopwatch.Stop();
            _logWriter?.TraceInformation($"{_name} finished in {_stopwatch.Elapsed}");
        }
    }
}
