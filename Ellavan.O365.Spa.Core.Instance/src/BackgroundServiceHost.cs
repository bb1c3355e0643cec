/*
 * Wraps a background task manager as a service host. Open starts the tasks and marks the host
 * open, Close stops them within a timeout and clears that flag, and IsRunning reports the flag.
 */
using Common.Logging;
using Ellavan.Spa.Common.Core;
using Ellavan.Spa.Common.Core.Tasks;
using System;

internal sealed class BackgroundServiceHost : IServiceHost
{
    private readonly IBackgroundTaskManager _taskManager;
    private bool _isOpen;

    private static readonly ILog _log = LogManager.GetCurrentClassLogger();

    public BackgroundServiceHost(IBackgroundTaskManager taskManager)
    {
        _taskManager = taskManager;
    }

    public void Dispose()
    {
        // Disposal closes only a host that is open, and it does so with a zero timeout.
        if (_isOpen)
        {
            Close(TimeSpan.Zero);
        }
    }

    public void Open()
    {
        _log.Info("Starting service host instance");
        _taskManager.Start();
        _isOpen = true;
    }

    public bool IsRunning()
    {
        return _isOpen;
    }

    public void Close(TimeSpan closeTimeout)
    {
        _log.Info("Stopping service host");
        _taskManager.Stop(closeTimeout);
        _isOpen = false;
    }
}
