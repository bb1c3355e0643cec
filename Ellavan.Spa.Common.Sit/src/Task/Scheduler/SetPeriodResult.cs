/*
 * Outcomes of changing a schedule period: not scheduled, scheduled with the same period, or period
 * set.
 */
namespace Ellavan.Spa.Common.Sit.Task.Scheduler
{
    internal enum SetPeriodResult
    {
        NotScheduled,

        ScheduledWithSamePeriod,

        PeriodSetted
    }
}
