/*
 * Defines numeric event IDs and a logger contract for service start, stop, failure and error
 * messages.
 */
namespace Ellavan.CommonAPI.Interfaces
{
    /// <summary>
    /// Service lifecycle events use IDs 4001 to 4003, and general info, warning and error events
    /// use 2004 to 2006.
    /// </summary>
    public enum SystemHealthLogEvents
    {
        ServiceStarted = 4001,
        ServiceStopped = 4002,
        ServiceFailedToStart = 4003,
        CommonInfo = 2004,
        CommonWarning = 2005,
        CommonError = 2006
    }
    
    public interface IEventLogger
    {
        void LogServiceStart();

        void LogServiceStopped();

        void LogServiceFailedToStart(string errorMessage);

        void LogError(string errorMessage);

        void LogFailedCreateDataSource(string errorMessage);
    }
}
