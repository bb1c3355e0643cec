/*
 * Defines a report for the collect task that never offers a description.
 */
namespace Ellavan.Spa.Common.Sit.Task.Container.Collect
{
    internal class Report : TaskReport
    {
        public override bool IsDescriptionAvailable => false;

        public override string GetDescription() => string.Empty;
    }
}
