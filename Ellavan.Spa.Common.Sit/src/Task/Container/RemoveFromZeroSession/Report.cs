/*
 * Report for the zero-session removal task; it never offers a description.
 */
namespace Ellavan.Spa.Common.Sit.Task.Container.RemoveFromZeroSession
{
    internal class Report : TaskReport
    {
        public override bool IsDescriptionAvailable => false;

        public override string GetDescription()
        {
            return string.Empty;
        }
    }
}
