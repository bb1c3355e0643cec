/*
 * Base report type that exposes a description and whether one is available.
 */
namespace Ellavan.Spa.Common.Sit.Task
{
    internal abstract class TaskReport
    {
        public abstract bool IsDescriptionAvailable { get; }
        
        public abstract string GetDescription();
    }
}
