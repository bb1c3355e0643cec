/*
 * Runs the Exchange collector workflow under the base executor's synchronization, named with a
 * looked-up resource string. Each CreateWorkflow call builds a fresh workflow from the work item
 * factory. A timeout while entering is traced and rethrown as a new TimeoutException carrying the
 * looked-up message.
 */
using System;
using System.Diagnostics;

using Ellavan.ADA.Exchange;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;

internal sealed class ExchangeWorkflowExecutor2 : SynchronizedWorkflowExecutor
{
    private readonly ILogger _logger;
    private readonly ExchangeSettings _settings;
    private readonly string _instanceName;

    /// <summary>
    /// The instance name is only stored and passed through to the work item factory.
    /// </summary>
    public ExchangeWorkflowExecutor2(Guid id, ExchangeSettings settings, ILogger logger, string instanceName)
        : base(id, ResourceDecoder.LookupString(1831900540))
    {
        _settings = settings;
        _logger = logger;
        _instanceName = instanceName;
    }

    protected override IWorkflow CreateWorkflow()
    {
        return new ExchangeCollectorWorkItemFactory(_settings, _logger, _instanceName).CreateWorkflow();
    }

    protected override void EnterCore(TimeSpan timeout)
    {
        try
        {
            base.EnterCore(timeout);
        }
        catch (TimeoutException)
        {
            string message = ResourceDecoder.LookupString(1831900425);
            Trace.TraceError(message);
            throw new TimeoutException(ResourceDecoder.LookupString(1831900425));
        }
    }
}
