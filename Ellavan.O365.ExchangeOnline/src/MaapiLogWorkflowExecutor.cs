/*
 * Runs the Maapi Exchange workflow through SynchronizedWorkflowExecutor, passing the base class
 * the scope Id and a fixed instance Id taken from resources. EnterCore traces a wait timeout and
 * rethrows it as a new TimeoutException carrying a resource message. CreateWorkflow builds the
 * workflow from the settings, the bookmark provider and the logger through
 * MaapiExchangeWorkflowManager.
 */
using System;
using System.Diagnostics;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.O365.AzureAd.ConfigurationDataModel;
using Ellavan.O365.ExchangeOnline.Properties;
using Ellavan.O365.ExchangeOnline.Workflow.Managers;
using Ellavan.O365.ExchangeOnlineResources;

namespace Ellavan.O365.ExchangeOnline
{
    public sealed class MaapiLogWorkflowExecutor : SynchronizedWorkflowExecutor
    {
        public static readonly string InstanceId = CollectorResources.MaapiAzureExchangeInstanceId;

        private readonly MaapiExchangeSettings _settings;
        private readonly ILogger _logger;
        private readonly IEventBookmarkProvider _bookmarkProvider;

        public MaapiLogWorkflowExecutor(MaapiExchangeSettings settings, IEventBookmarkProvider bookmarkProvider, ILogger logger)
            : base(settings.ScopeSettings.Id, InstanceId)
        {
            _settings = settings;
            _logger = logger;
            _bookmarkProvider = bookmarkProvider;
        }

        protected override void EnterCore(TimeSpan timeout)
        {
            try 
            { 
                base.EnterCore(timeout);
            }
            catch (TimeoutException)
            {
                // The detailed text goes only to the trace. The thrown exception carries the
                // resource message instead, and the original TimeoutException is not attached to
                // it.
                const string message = "The old collector aborted before finishing processing. Check data collection settings (timeout).";
                Trace.TraceError(message);
                throw new TimeoutException(Properties.Resources.MaapiExchangeOnlineCommonCollectionError);
            }
        }

        protected override IWorkflow CreateWorkflow()
        {
            var workflow = MaapiExchangeWorkflowManager.CreateWorkflow(_settings, _bookmarkProvider, _logger);
            return workflow;
        }
    }
}
