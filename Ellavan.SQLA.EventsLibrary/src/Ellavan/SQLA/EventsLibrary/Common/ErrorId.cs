/*
 * Error identifiers for the events library, from event processor setup and trace reading through
 * saving to storage, plus the trace errors listed after the existing comment.
 */
namespace Ellavan.SQLA.EventsLibrary.Common
{
    public enum ErrorId
    {
        FailedInitEventProcessor,
        ErrorReadSaveTraceParams,
        ErrorProcessingTrace,
        FailedProcessEvent,
        FailedSaveToStorage,
        FailedCheckOldStorage,
        ErrorSaveToAa,
        // The trace errors TraceEventErrors describes.
        CannotStartTrace,
        DailyTraceNotSupported,
        ViewTraceError,
        StoreTraceError,
        DbNameIsNull,
        DbSchemaIsNull,
        DbTableIsNull
    }
}
