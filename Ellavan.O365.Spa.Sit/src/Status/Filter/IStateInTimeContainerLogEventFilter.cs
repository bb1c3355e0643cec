/*
 * Answers, for one container, whether each kind of log event is filtered: errors, warnings, and
 * failed imports of historical and zero sessions.
 */
namespace Ellavan.O365.Spa.Sit.Status.Filter
{
    interface IStateInTimeContainerLogEventFilter
    {
        bool IsErrorFiltered();
        bool IsWarningFiltered();
        bool IsImportHistoricalSessionFailedFiltered();
        bool IsZeroSessionImportFailedFiltered();
        /// <summary>
        /// The item-level variants take a HostItemKey to narrow the check to one item, covering
        /// both failures and warnings.
        /// </summary>
        bool IsItemZeroSessionImportFailedFiltered(Ellavan.Spa.Common.Core.Configurations.HostItemKey hostItemKey);
        bool IsItemZeroSessionImportWarningFiltered(Ellavan.Spa.Common.Core.Configurations.HostItemKey hostItemKey);
        bool IsItemHistoricalSessionImportFailedFiltered(Ellavan.Spa.Common.Core.Configurations.HostItemKey hostItemKey);
        bool IsItemHistoricalSessionImportWarningFiltered(Ellavan.Spa.Common.Core.Configurations.HostItemKey hostItemKey);
    }
}
