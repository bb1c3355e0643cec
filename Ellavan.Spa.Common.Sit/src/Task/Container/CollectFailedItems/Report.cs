/*
 * Defines a report for the failed-items collection task that never offers a description.
 */
namespace Ellavan.Spa.Common.Sit.Task.Container.CollectFailedItems
{
    internal class Report : TaskReport
    {
        public override bool IsDescriptionAvailable => false;

        public override string GetDescription() => string.Empty;
    }
}
