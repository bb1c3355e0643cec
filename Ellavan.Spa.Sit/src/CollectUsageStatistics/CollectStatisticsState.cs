/*
 * States of a usage statistics collection, from not started through cancellation.
 */
namespace Ellavan.Spa.Sit.CollectUsageStatistics
{
    public enum CollectStatisticsState
    {
        NotStarted,
        InProcess,
        Failed,
        Finished,
        Cancelled
    }
}
