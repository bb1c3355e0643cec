using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.ADA.Common.Logging
{
    /// <summary>Hands each record to every logger it was built with, in order (ModuleLoggerFactory).</summary>
    public class CompositeLoger : ILogger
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
    }
}
