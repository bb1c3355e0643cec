/*
 * Lists every scheduled task on the local machine by walking the Task Scheduler folder tree from
 * the root, depth-first, yielding each folder's own tasks before those of its subfolders.
 */
using System.Collections.Generic;
using Microsoft.Win32.TaskScheduler;

namespace Ellavan.ADA.SetupOperations
{
    public class ScheduledTasksManager
    {
        public IEnumerable<Task> GetAllTasks()
        {
            // Because the method is an iterator, the service stays open until the caller finishes
            // or disposes the enumeration.
            using (var service = new TaskService())
            {
                foreach (var task in GetTasksFromFolder(service.RootFolder))
                {
                    yield return task;
                }
            }
        }

        static IEnumerable<Task> GetTasksFromFolder(TaskFolder folder)
        {
            foreach (var task in folder.Tasks)
            {
                yield return task;
            }

            foreach (var subFolder in folder.SubFolders)
            {
                foreach (var task in GetTasksFromFolder(subFolder))
                {
                    yield return task;
                }
            }
        }
    }
}
