using System.Threading;

/// <summary>
/// Wraps a callback and signals when its execution has finished.
/// </summary>
internal sealed class ThreadPoolTask
{
    #region Fields

    private readonly ManualResetEvent endEvent = new ManualResetEvent(false);
    private WaitCallback action;
    private object state;

    #endregion

    #region Construction

    /// <summary>
    /// Initializes a new instance of the <see cref="ThreadPoolTask"/> class.
    /// </summary>
    /// <param name="action">The action.</param>
    /// <param name="state">The state.</param>
    internal ThreadPoolTask(WaitCallback action, object state)
    {
        this.action = action;
        this.state = state;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Invokes this instance.
    /// </summary>
    public void Execute()
    {
        // The event is reset before each run, so waiters see the current run. The Set in finally
        // signals completion even if the callback throws.
        this.endEvent.Reset();
        try
        {
            this.action(this.state);
        }
        finally
        {
            this.endEvent.Set();
        }
    }

    /// <summary>
    /// Gets the invoke wait handle.
    /// </summary>
    /// <returns>WaitHandle.</returns>
    public WaitHandle GetCompletionHandle()
    {
        // The handle is a manual-reset event. It stays signaled after completion until Execute
        // runs again.
        return this.endEvent;
    }

    #endregion
}
