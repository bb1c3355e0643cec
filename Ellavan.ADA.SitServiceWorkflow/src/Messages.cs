/// <summary>
/// Texts of SynchronizedWorkflowFactory's trace lines, as their names give them (the resource is not
/// in the tree).
/// </summary>
internal static class Messages
{
    public const string SitCollectorDisabled = "State-in-time collection is disabled.";
    public const string StateInTimeCurrentThreadPriority = "State-in-time update: current thread priority ";
    public const string StateInTimeUpdateThreadPriority = "State-in-time update: thread priority set to ";
}
