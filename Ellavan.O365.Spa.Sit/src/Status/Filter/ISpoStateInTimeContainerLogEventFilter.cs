/*
 * Adds checks for classification failures to the container-level log event filter.
 */
namespace Ellavan.O365.Spa.Sit.Status.Filter
{
    interface ISpoStateInTimeContainerLogEventFilter: IStateInTimeContainerLogEventFilter
    {
        bool IsClassificationContainerFailedFiltered();
        bool IsClassificationItemFailedFiltered();
    }
}
