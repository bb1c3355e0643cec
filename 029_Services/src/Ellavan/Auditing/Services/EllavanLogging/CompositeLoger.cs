namespace Ellavan.Auditing.Services.EllavanLogging
{
    /// <summary>
    /// Missing from this assembly; written in the shape of 011's Ellavan.ADA.Common.Logging
    /// CompositeLoger for 102's callers. Hands each record to every logger it was built with, in
    /// order.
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
