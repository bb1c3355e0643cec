namespace Ellavan.Common.Messaging
{
    /// <summary>
    /// State of a command session (CommandSession). Written from its callers: the session sets
    /// NotStarted/Waiting/Cancelling/Completed/Error, TransportMessageDispatcher reads Idle, Executing
    /// and Disposed. A new session (default value) is Idle, i.e. not started; a started one is
    /// Executing, i.e. waiting for its handler.
    /// </summary>
    internal enum RunState
    {
        Idle,
        NotStarted = Idle,
        Executing,
        Waiting = Executing,
        Cancelling,
        Completed,
        Error,
        Disposed
    }
}
