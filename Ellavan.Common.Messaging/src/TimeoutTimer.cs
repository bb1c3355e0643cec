/*
 * Counts down a positive millisecond budget with a Stopwatch that callers start and stop
 * explicitly.
 */
using System;
using System.Diagnostics;

internal sealed class TimeoutTimer
{
    public TimeoutTimer(int timeout)
    {
        if (timeout <= 0)
            throw new ArgumentOutOfRangeException("timeout");
        myOperationTimeout = timeout;
        myTimeRemaining = timeout;
    }

    public int GetRemainingMilliseconds()
    {
        var time = myClock.Elapsed;
        int timeRemaining = myTimeRemaining - (int)time.TotalMilliseconds;
        // Remaining time is the budget minus elapsed time, clamped to zero: a 500 ms budget after
        // 620 ms gives -120, which becomes 0. Any result above the original budget also becomes 0.
        if (timeRemaining <= 0 || timeRemaining > myOperationTimeout)
            timeRemaining = 0;
        return timeRemaining;
    }

    public bool IsExpired()
    {
        return GetRemainingMilliseconds() == 0;
    }

    public void StartTimer()
    {
        myClock.Start();
    }

    public void StopTimer()
    {
        myClock.Stop();
    }
    readonly Stopwatch myClock = new Stopwatch();
    readonly int myTimeRemaining;
    readonly int myOperationTimeout;
}
