/*
 * Walks the scheduled tasks in the local Task Scheduler's root folder. It disables each one that
 * TaskNameChecker accepts by name or that TaskExclusionList accepts through Check. Both checkers
 * are created once per upgrader and reused for every task. Each task is checked inside its own try
 * block, so an error on one task is logged and the loop moves on to the next.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32.TaskScheduler;
using Ellavan.ADA.SetupOperations.Renvatia;

using Task = Microsoft.Win32.TaskScheduler.Task;

namespace Ellavan.ADA.SetupOperations
{
    public class RenvatiaTasksUpgrader
    {
        private readonly TaskNameChecker _taskNameChecker;
        private readonly TaskExclusionList _taskAuthorIdentifierChecker;

        public RenvatiaTasksUpgrader()
        {
            _taskNameChecker = new TaskNameChecker();
            _taskAuthorIdentifierChecker = new TaskExclusionList();
        }

        public void UpgradeTasks()
        {
            // The service and the enumerator are disposed when the walk ends, even if an exception
            // escapes the loop.
            using (var taskService = new TaskService())
            {
                using (var taskEnumerator = taskService.RootFolder.Tasks.GetEnumerator())
                {
                    while (taskEnumerator.MoveNext())
                    {
                        var task = taskEnumerator.Current;
                        try
                        {
                            if (task == null)
                            {
                                continue;
                            }
                            CheckTask(task);
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceError($"Error on checking a task {task.Name ?? string.Empty} by name and author criteria: {ex}");
                        }
                    }
                }
            }
        }

        private void CheckTask(Task task)
        {
            // The || short-circuits, so Check is not called for a task already matched by name.
            if (_taskNameChecker.CheckName(task.Name) || _taskAuthorIdentifierChecker.Check(task))
            {
                // A task that is already disabled is only logged and left unchanged.
                if (!task.Enabled)
                {
                    Trace.TraceInformation($"Task: {task.Name}. The task is already disabled.");
                }
                else
                {
                    Trace.TraceInformation($"Task: {task.Name}. Task is disabled.");
                    task.Enabled = false;
                }
            }
            else
            {
                Trace.TraceInformation($"Task: {task.Name}. Not matched by task name and task author identifier criteria.");
            }
        }
    }
}
