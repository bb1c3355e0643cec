/*
 * Synchronized executor for collecting Graph API logons for one scope, registered under the long
 * or regular logons subsystem name. CreateWorkflow hands long collections to the manager's verify
 * workflow and all others to its regular workflow. EnterCore waits for the execution lock through
 * the base class. A timeout is traced as an error and rethrown as a new TimeoutException carrying
 * the lock failure message.
 */
using System;
using System.Diagnostics;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.O365.AzureAd.Resources;
using Ellavan.O365.AzureAdResources;

namespace Ellavan.O365.AzureAd.Workflow
{
    public class GraphApiLogonsWorkflowExecutor : SynchronizedWorkflowExecutor
    {
        private readonly AzureAdSettings _settings;
        private readonly AzureAdCollectorSettings _collectorSettings;
        private readonly ILogger _logger;
        private readonly bool _longCollect;

        /// <summary>
        /// longCollect defaults to false, so callers that omit it get the regular subsystem name
        /// and workflow.
        /// </summary>
        public GraphApiLogonsWorkflowExecutor(AzureAdSettings settings, AzureAdCollectorSettings collectorSettings, ILogger logger, bool longCollect = false)
            : base(settings.ScopeSettings.Id, longCollect ? TechnicalResources.GraphApiLogonsLongWorkflowSubsystem : TechnicalResources.GraphApiLogonsWorkflowSubsystem)
        {
            _settings = settings;
            _collectorSettings = collectorSettings;
            _logger = logger;
            _longCollect = longCollect;
        }

        protected override IWorkflow CreateWorkflow()
        {
            if (_longCollect)
            {
                return GraphApiLogonsWorkflowManager.CreateVerifyWorkflow(_settings, _collectorSettings, _logger);
            }

            return GraphApiLogonsWorkflowManager.CreateWorkflow(_settings, _collectorSettings, _logger);
        }

        protected override void EnterCore(TimeSpan timeout)
        {
            try
            {
                base.EnterCore(timeout);
                return;
            }
            catch (TimeoutException)
            {
                string message = CollectorResources.FailedToAcquireExecutionLock;
                Trace.TraceError(message);
                throw new TimeoutException(CollectorResources.FailedToAcquireExecutionLock);
            }
        }
    }
}
