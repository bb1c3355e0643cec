namespace Ellavan.Spa.Common.Sit.Task
{
    // Lost types of Ellavan.Spa.Common.Sit.Task, written from their callers: the base of every task's
    // arguments (ITask, FullTask and TaskManager constrain TArgs to it) and the empty argument and
    // report of tasks that take or return nothing (BaseNoArgumentsTask, SimpleTask, NoReportTask).
    internal abstract class TaskArguments
    {
    }

    internal sealed class EmptyArguments : TaskArguments
    {
    }

    internal sealed class EmptyReport : NoDescriptionTaskReport
    {
    }
}
