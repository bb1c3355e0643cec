/*
 * Immutable pair of a forced flag and the time of the last daily task, fixed at construction and
 * returned unchanged by GetEnabled and GetTimestamp.
 */
using System;

public sealed class RunRecord
{
    private readonly bool _isForceMonitorServicesStatus;
    private readonly DateTime _lastDailyTaskTime;

    public RunRecord(bool isForced, DateTime lastDailyTaskTime)
    {
        _isForceMonitorServicesStatus = isForced;
        _lastDailyTaskTime = lastDailyTaskTime;
    }

    public bool GetEnabled()
    {
        return _isForceMonitorServicesStatus;
    }

    public DateTime GetTimestamp()
    {
        return _lastDailyTaskTime;
    }
}
