// Part of Ellavan.DDC.Diagnostic, missing from the tree; written from its callers (084 ServiceHost
// and DataDiscoveryWindowsService).
using System.Collections.Generic;
using System.Linq;
using Ellavan.CommonAPI.Interfaces;

namespace Ellavan.CommonAPI.Diagnostics
{
    /// <summary>
    /// One log over the data sources' trace files: a line that passes this writer's own level is
    /// written to every source's file.
    /// </summary>
    public class CompositeFileLogWriter : LogWriterBase
    {
        private readonly List<ILogWriter> _logWriters;

        public CompositeFileLogWriter(RichTraceLevel richTraceLevel, IEnumerable<ILogWriter> logWriters)
            : base(richTraceLevel)
        {
            _logWriters = logWriters.ToList();
        }

        public override void TraceWriteLine(string message)
        {
            foreach (var logWriter in _logWriters)
            {
                logWriter.TraceWriteLine(message);
            }
        }
    }
}
