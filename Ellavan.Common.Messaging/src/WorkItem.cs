/*
 * Pairs a callback with its state and runs it on demand. The event is reset before the run and set
 * in a finally block, so waiters are released even when the callback throws.
 */
using System.Threading;

internal sealed class WorkItem
{
    internal WorkItem(WaitCallback callback, object state)
    {
        myCallback = callback;
        myState = state;
    }

    public void Execute()
    {
        myCompleted.Reset();
        try
        {
            myCallback(myState);
        }
        finally
        {
            myCompleted.Set();
        }
    }


    public WaitHandle GetWaitHandle()
    {
        return myCompleted;
    }
    readonly ManualResetEvent myCompleted = new ManualResetEvent(false);
    WaitCallback myCallback;
    readonly object myState;
}
