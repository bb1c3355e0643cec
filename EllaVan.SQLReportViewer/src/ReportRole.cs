/*
 * Extends the report server Role type with a task array that the caller attaches, storing and
 * returning the same array reference.
 */
using Microsoft.SqlServer.ReportingServices2005;

internal sealed class ReportRole : Role
{
    private Task[] _Tasks;

    public Task[] GetTasks()
    {
        return _Tasks;
    }

    public void SetTasks(Task[] tasks)
    {
        _Tasks = tasks;
    }
}
