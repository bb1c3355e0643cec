// Parts of ConfigurationSyncHost its callers use and the tree lacks: the constructor ServiceHost
// calls (without a timer scheduler; its task managers schedule on the product's timer scheduler,
// Ellavan.Spa.Common TimerTaskScheduler, as in 172), the event whose add / remove are the
// Subscribe / Unsubscribe methods, and the manager's token in the form its tasks take (141's base
// holds the framework's token; as in 122).
using System;
using Ellavan.O365.Spa.Core.Logging;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Core.Logging;
using Ellavan.Spa.Common.Data;

internal sealed partial class ConfigurationSyncHost
{
    public ConfigurationSyncHost(
        ICreationPolicy<IApplicationServices> applicationServicesProvider,
        Action notifyCollectionStarted,
        IDataSetWriter<LogEventInfo> defaultHealthLogDataSetWriter,
        IHostLogEventFactory logEventFactory,
        ICreationPolicy<IEventLogWriter> eventLogWriterProvider,
        CancellationToken cancellationToken)
        : this(applicationServicesProvider, notifyCollectionStarted, defaultHealthLogDataSetWriter,
            new CreationPolicyAdapter<ITimerTaskScheduler>(TimerTaskScheduler.GetImmediateStartScheduler),
            logEventFactory, eventLogWriterProvider, cancellationToken)
    {
    }

    public event EventHandler<HostContextEventArgs> BackgroundTaskCreated
    {
        add { SubscribeToDefaultDataCollectionTaskStarting(value); }
        remove { UnsubscribeFromDefaultDataCollectionTaskStarting(value); }
    }

    private new CancellationToken CancellationToken => new CancellationToken(base.CancellationToken);
}
