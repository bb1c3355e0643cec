namespace Ellavan.SQLA.EventsLibrary.Common
{
    /// <summary>
    /// Conditions reported as warnings rather than errors.
    /// </summary>
    public enum WarningId
    {
        FailedReadOmits,
        ErrorDeleteOldTrace
    }
}
