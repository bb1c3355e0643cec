/*
 * Builds a report server role holding three tasks, but only when the caller asks for the default
 * filter. GetDefaultRole passes to CreateDefaultRole. That method names the role from looked-up
 * strings and lists every task the server knows across all security scopes. It then picks three
 * tasks by name into fixed slots and attaches them through SetTasks.
 */
using Microsoft.SqlServer.ReportingServices2005;
using EllaVanLib.SRS;

internal sealed class DefaultRoleBuilder
{
    public ReportRole GetDefaultRole(RoleFilter filter)
    {
        // Any filter other than RoleFilter.Default gives back null, so callers must handle a null
        // role.
        ReportRole role = null;
        if (filter == RoleFilter.Default)
        {
            role = CreateDefaultRole();
        }
        return role;
    }

    private ReportRole CreateDefaultRole()
    {
        ReportRole role = new ReportRole();
        role.Name = StringDecoder.LookupString(-310030270);
        role.Description = StringDecoder.LookupString(-310030153);

        // Each slot starts as a new Task, so a slot whose name the server does not list stays a
        // default Task rather than null.
        Task[] tasks = new Task[3];
        tasks[0] = new Task();
        tasks[1] = new Task();
        tasks[2] = new Task();

        using (SRS_Util srsUtil = new SRS_Util())
        {
            Task[] serverTasks = srsUtil.ListTasks(SecurityScopeEnum.All);
            foreach (Task task in serverTasks)
            {
                // This comparison chain fixes the slot order: the first looked-up name fills index
                // 0, the second index 1 and the third index 2. If the server lists a name twice,
                // the later entry wins.
                if (task.Name == StringDecoder.LookupString(-310030185))
                {
                    tasks[0] = task;
                }
                else if (task.Name == StringDecoder.LookupString(-310030086))
                {
                    tasks[1] = task;
                }
                else if (task.Name == StringDecoder.LookupString(-310030099))
                {
                    tasks[2] = task;
                }
            }
        }

        role.SetTasks(tasks);
        return role;
    }
}
