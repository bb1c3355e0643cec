using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.Auditing.Services.EllavanLogging
{
    /// <summary>
    /// Missing from the tree; written from its callers (011's ModuleLoggerFactory, 006, 015, 017,
    /// 026, 102). Hands each record to every logger it was built with, in order. Read back, it gives
    /// the records of each of those loggers that keeps them (102's status work item reads it so;
    /// a SilencedLogger adds none).
    /// </summary>
    public class CompositeLoger : ILogger, ILoggerReader
    {
        private readonly ILogger[] loggers;

        public CompositeLoger(params ILogger[] loggers)
        {
            this.loggers = loggers;
        }

        public void LogRecord(ServiceRecord record)
        {
            foreach (ILogger logger in loggers)
                logger.LogRecord(record);
        }

        public IEnumerable<ServiceRecord> GetRecords() => GetRecords(record => true);

        public IEnumerable<ServiceRecord> GetRecords(Func<ServiceRecord, bool> filter) =>
            loggers.OfType<ILoggerReader>().SelectMany(reader => reader.GetRecords(filter)).ToList();
    }
}
