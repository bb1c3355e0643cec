/*
 * Minimal conveyor settings that carry only the task info, through one read-write property.
 */
using Ellavan.ADA.Common;

namespace Ellavan.ADA.Workflow
{
    public class BaseConveyorSettings : IConveyorSettings
    {
        private CTaskInfo taskInfo;
        public CTaskInfo TaskInfo
        {
            get => this.taskInfo;
            set => this.taskInfo = value;
        }
    }
}
