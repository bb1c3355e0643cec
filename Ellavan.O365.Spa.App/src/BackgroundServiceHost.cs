/*
 * Runs two background task managers as one service: Open starts the log-listening manager, then
 * the container manager, writes a start event to the log storage and marks the host started. Close
 * stops both managers with the same timeout, clears the flag and writes a stop event. Dispose
 * closes with a zero timeout, and only while the host is marked started.
 */
using Common.Logging;
using Ellavan.O365.Spa.Core.Logging;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Core.Tasks;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Sit.Task.Container;
using System;

internal sealed class BackgroundServiceHost : Ellavan.Spa.Common.Core.IServiceHost, IDisposable
{
    private static readonly ILog _log = LogManager.GetCurrentClassLogger();

    private readonly IBackgroundTaskManager _listenLogTaskManager;
    private readonly IContainerBackgroundTaskManager _podTaskManager;
    private readonly IDataSetWriter<LogEventInfo> _logStorage;
    private readonly IHostLogEventFactory _logEventFactory;

    private bool _started;

    public BackgroundServiceHost(
        IBackgroundTaskManager listenLogTaskManager,
        IContainerBackgroundTaskManager podTaskManager,
        IDataSetWriter<LogEventInfo> logStorage,
        IHostLogEventFactory logEventFactory)
    {
        _listenLogTaskManager = listenLogTaskManager;
        _podTaskManager = podTaskManager;
        _logStorage = logStorage;
        _logEventFactory = logEventFactory;
    }

    public void Dispose()
    {
        if (_started)
        {
            // A zero timeout asks both managers to stop without waiting for their work to finish.
            Close(new TimeSpan(0, 0, 0));
        }
    }

    public void Open()
    {
        _log.Info(StringLookup.Get(-1875310397));

        _listenLogTaskManager.Start();
        _podTaskManager.Start();

        LogUtils.LogEvent(_logStorage, _logEventFactory.GetStartServiceEvent());

        // The flag is set last, so if either Start call or the event write throws, Dispose will
        // not try to close a half-opened host.
        _started = true;
    }

    public void Close(TimeSpan timeout)
    {
        _log.Info(StringLookup.Get(-1875310357));

        _listenLogTaskManager.Stop(timeout);
        _podTaskManager.Stop(timeout);

        // The flag is cleared before the stop event is written, so a failing write still leaves
        // the host marked closed and Dispose will not close it again.
        _started = false;

        LogUtils.LogEvent(_logStorage, _logEventFactory.GetStopServiceEvent());
    }
}
