// Part of the product's EllaVanLib assembly, missing from the tree: its wrapper of a Windows scheduled
// task (Task Scheduler 1.0, ITask), only the members the change-reporter providers call. The task's
// settings are kept in the object; Save and SetAccountInformation need the Windows Task Scheduler,
// which is not here: they throw PlatformNotSupportedException and the callers' error paths run.
using System;
using System.Collections.Generic;

namespace EllaVanLib.TaskScheduler
{
    [Flags]
    public enum TaskFlags
    {
        None = 0,
        Disabled = 4,
        /// <summary>The Task Scheduler's own name of Disabled (089).</summary>
        TASK_FLAG_DISABLED = Disabled,
        /// <summary>The product's own mark of a task that an agent runs (093 turns it off to run the task itself).</summary>
        Managed = 0x10000
    }

    public enum TriggerType
    {
        OnSystemStart
    }

    public class Trigger
    {
        public Trigger(TriggerType type)
        {
            Type = type;
        }

        public TriggerType Type { get; }
    }

    public class TriggerList : List<Trigger>
    {
    }

    public class Task
    {
        public Task(string name)
        {
            Name = name;
            Parameters = string.Empty;
        }

        public string Name { get; }

        public string ApplicationName { get; set; }

        public string Parameters { get; set; }

        public TaskFlags Flags { get; set; }

        public TriggerList Triggers { get; } = new TriggerList();

        public void SetAccountInformation(string accountName, string password)
        {
            throw new PlatformNotSupportedException("The Windows Task Scheduler is not available.");
        }

        public void Save()
        {
            throw new PlatformNotSupportedException("The Windows Task Scheduler is not available.");
        }

        public void Close()
        {
        }
    }
}
