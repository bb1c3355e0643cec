/*
 * Builds the log event for temporary data that could not be deleted.
 */
namespace Ellavan.Spa.Common.Core.Logging
{
	public interface IDeleteRepoTempLogEventFactory
	{
        LogEventInfo CannotDeleteTemporaryDataEvent(string error);
    }
}
