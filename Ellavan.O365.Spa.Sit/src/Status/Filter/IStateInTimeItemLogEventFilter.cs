/*
 * Answers, for one item, whether each kind of log event is filtered: errors, warnings, collect
 * outcomes, and failures and warnings of historical and zero session imports.
 */
namespace Ellavan.O365.Spa.Sit.Status.Filter
{
    interface IStateInTimeItemLogEventFilter
    {
        bool IsErrorFiltered();
        bool IsWarningFiltered();
        bool IsCollectErrorFiltered();
        bool IsCollectFailedFiltered();
        bool IsCollectWarningFiltered();
        bool IsHistoricalSessionImportFailedFiltered();
        bool IsHistoricalSessionImportWarningFiltered();
        bool IsZeroSessionImportFailedFiltered();
        bool IsZeroSessionImportWarningFiltered();
    }
}
