/*
 * Holds a copy of a scheduled task's state in a form XmlSerializer can write and read, without
 * triggers and without any work to run.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ellavan.Common.Services.Scheduler
{
    [Serializable]
    public class XmlScheduledTask : IScheduledTask
    {
        /// <summary>
        /// For XmlSerializer, which creates the snapshot before it reads the stored values.
        /// </summary>
        public XmlScheduledTask()
        {
            Triggers = new List<ITaskTrigger>();
        }

        public XmlScheduledTask(IScheduledTask task)
        {
            TaskStatus = task.TaskStatus;
            LastRunTime = task.LastRunTime;
            LastCompletedTime = task.LastCompletedTime;
            // Triggers are not copied from the source task, and XmlSerializer skips them, so a
            // restored snapshot has an empty list.
            Triggers = new List<ITaskTrigger>();

            Id = task.Id;
            TaskName = task.TaskName;
            Description = task.Description;
        }

        public TaskStatus TaskStatus { get; set; }

        public DateTime LastRunTime { get; set; }

        public DateTime LastCompletedTime { get; set; }

        [XmlIgnore]
        public IEnumerable<ITaskTrigger> Triggers { get; set; }

        public Guid Id { get; set; }

        public string TaskName { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Run and Stop do nothing; the snapshot carries state only and changes none of it.
        /// </summary>
        public void Run()
        {
        }

        public void Stop()
        {
        }
    }
}
