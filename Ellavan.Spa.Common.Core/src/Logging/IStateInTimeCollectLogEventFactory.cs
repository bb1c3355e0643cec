/*
 * Builds collect error, failure and warning log events, with a flag for each kind that tells
 * whether it is omitted.
 */
namespace Ellavan.Spa.Common.Core.Logging
{
	public interface IStateInTimeCollectLogEventFactory
    {
        bool IsCollectErrorOmitted { get; }
        bool IsCollectFatalErrorOmitted { get; }
        bool IsCollectWarningOmmited { get; }

        LogEventInfo GetCollectError(string error);        
        LogEventInfo GetCollectFailed(string error);        
        LogEventInfo GetCollectWarning(string warning);        
    }
}
