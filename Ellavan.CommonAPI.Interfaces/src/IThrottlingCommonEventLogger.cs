/*
 * Extends the event logger contract with one extra method for logging throttling errors.
 */
namespace Ellavan.CommonAPI.Interfaces
{
    public interface IThrottlingCommonEventLogger: IEventLogger
    {
        void LogThrottlingError(string errorMessage);
    }
}
