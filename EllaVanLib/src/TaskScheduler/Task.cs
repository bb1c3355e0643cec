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
        /// <summary>The same flag as 139 names it.</summary>
        DISABLED = Disabled,
        /// <summary>The product's own mark of a task that an agent runs (093 turns it off to run the task itself).</summary>
        Managed = 0x10000
    }

    public enum TriggerType
    {
        OnSystemStart,
        Daily
    }

    public class Trigger
    {
        public Trigger(TriggerType type)
        {
            Type = type;
        }

        public TriggerType Type { get; }
    }

    /// <summary>Runs each day from the given time; every IntervalMinutes within DurationMinutes when both are set (139).</summary>
    public class DailyTrigger : Trigger
    {
        public DailyTrigger(short hour, short minutes) : base(TriggerType.Daily)
        {
            Hour = hour;
            Minutes = minutes;
        }

        public short Hour { get; }
        public short Minutes { get; }
        public int DurationMinutes { get; set; }
        public int IntervalMinutes { get; set; }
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

        /// <summary>The folder the engine starts in (139).</summary>
        public string WorkingDirectory { get; set; }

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

    /// <summary>The machine's scheduled tasks (139 deletes its second task by name). They need the Windows Task Scheduler: both throw.</summary>
    public class ScheduledTasks
    {
        public string[] GetTaskNames()
        {
            throw new PlatformNotSupportedException("The Windows Task Scheduler is not available.");
        }

        public void DeleteTask(string name)
        {
            throw new PlatformNotSupportedException("The Windows Task Scheduler is not available.");
        }
    }
}
