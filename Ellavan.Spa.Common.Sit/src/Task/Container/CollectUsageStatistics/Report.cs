/*
 * Defines a report that offers no text and only records, through StatisticsCollected, whether
 * statistics were gathered.
 */
namespace Ellavan.Spa.Common.Sit.Task.Container.CollectUsageStatistics
{
    internal class Report : TaskReport
    {
        public override bool IsDescriptionAvailable => false;

        public override string GetDescription() => string.Empty;

        public bool StatisticsCollected { get; set; }
    }
}
