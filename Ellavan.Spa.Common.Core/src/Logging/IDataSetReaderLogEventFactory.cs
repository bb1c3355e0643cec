/*
 * Builds log events for errors when opening a reader and when loading a record.
 */
namespace Ellavan.Spa.Common.Core.Logging
{
	public interface IDataSetReaderLogEventFactory
	{
		LogEventInfo GetOpenReaderError(string error);
        LogEventInfo GetLoadRecordError(string error);
    }
}
