namespace Ellavan.Auditing.Services.EllavanLogging
{
    /// <summary>
    /// Missing from the tree; written from its callers (011's ModuleLoggerFactory, 006, 015, 017,
    /// 026, 102). Hands each record to every logger it was built with, in order.
    /// </summary>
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
