namespace Ellavan.SQLA.EventsLibrary.Common
{
    /// <summary>
    /// Conditions reported as warnings rather than errors.
    /// </summary>
    public enum WarningId
    {
        FailedReadOmits,
        ErrorDeleteOldTrace,
        // The trace warnings TraceEventErrors describes, and SqlTraceReader's failed session removal.
        ReadDataWarning,
        TraceUnsate,
        EventTracingArgumentError
    }
}
