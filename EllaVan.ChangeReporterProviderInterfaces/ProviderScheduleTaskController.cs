// Part of EllaVan.ChangeReporterProviderInterfaces, missing from the tree and written from the
// providers that derive from it (090): the scheduled task that runs a provider's engine for one
// managed object. The provider names the task, its engine and trigger; TCommandLine builds the
// engine's command line from the console's and the provider's configuration. Saving the task needs the
// Windows Task Scheduler (EllaVanLib.TaskScheduler.Task.Save), which fails here.
using EllaVanLib.TaskScheduler;

namespace EllaVan.ChangeReporterProviderInterfaces
{
    public interface IScheduleTaskCommandLineCreator
    {
        /// <summary>The engine's command line; strTaskParameters is the task's current one, empty for a new task.</summary>
        string CreateTaskScheduleCommandLine(IChangeReporterProviderClientProxy clientProxy, string strTaskParameters);
    }

    public abstract class ProviderScheduleTaskController<TCommandLine> where TCommandLine : IScheduleTaskCommandLineCreator, new()
    {
        protected abstract string ProviderTaskName(IChangeReporterProviderClientProxy clientProxy);

        protected abstract string GetProviderEngineModulePath();

        protected abstract string GetProviderInstallPath();

        /// <summary>Sets the task's trigger; a provider that doesn't override it (089) leaves the task without one.</summary>
        protected virtual void SetProviderTrigger(IChangeReporterProviderClientProxy clientProxy, Task providerTask)
        {
        }

        /// <summary>The provider's task for the managed object, with its engine, command line and trigger set.</summary>
        public Task ScheduleTask(IChangeReporterProviderClientProxy clientProxy)
        {
            Task task = new Task(ProviderTaskName(clientProxy));
            task.ApplicationName = GetProviderEngineModulePath();
            task.Parameters = new TCommandLine().CreateTaskScheduleCommandLine(clientProxy, task.Parameters);
            SetProviderTrigger(clientProxy, task);
            return task;
        }

        /// <summary>The saved task of that name. Reading it needs the Windows Task Scheduler, which is not here: it throws, as Task.Save does.</summary>
        protected Task ProviderTask(string taskName)
        {
            throw new System.PlatformNotSupportedException("The Windows Task Scheduler is not available.");
        }

        /// <summary>Saves the task and closes it.</summary>
        protected void SaveTask(Task task)
        {
            try
            {
                task.Save();
            }
            finally
            {
                task.Close();
            }
        }

        /// <summary>Switches the provider's saved task on or off (the managed-object type was enabled or disabled).</summary>
        protected void ChangeScheduleTaskState(IChangeReporterProviderClientProxy clientProxy, bool enable)
        {
            Task task = ProviderTask(ProviderTaskName(clientProxy));
            task.Flags = enable ? task.Flags & ~TaskFlags.Disabled : task.Flags | TaskFlags.Disabled;
            SaveTask(task);
        }

        /// <summary>Rebuilds the task from the current configuration and saves it.</summary>
        public virtual void UpdateScheduleTask(IChangeReporterProviderClientProxy clientProxy)
        {
            Task task = ScheduleTask(clientProxy);
            try
            {
                task.Save();
            }
            finally
            {
                task.Close();
            }
        }
    }
}
