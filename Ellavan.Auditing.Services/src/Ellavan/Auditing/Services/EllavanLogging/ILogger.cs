namespace Ellavan.Auditing.Services.EllavanLogging
{
    /// <summary>
    /// Missing from the tree; written from its implementations (SilencedLogger, CollectorEventLogger)
    /// and callers. Takes one service record.
    /// </summary>
    public interface ILogger
    {
        void LogRecord(ServiceRecord record);
    }
}
