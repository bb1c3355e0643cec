/*
 * Runs the Teams workflow for one scope as a synchronized executor with the id "Azure_Teams". It
 * builds that workflow through MicrosoftTeamsWorkflowManager from the settings and logger given at
 * construction.
 */
using System;
using System.Diagnostics;
using Ellavan.Auditing.Services;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.O365.AzureAd;
using Ellavan.O365.AzureAd.Workflow.Managers;
using Ellavan.Common.NationalClouds;

namespace Ellavan.O365.AzureAd.Workflow
{
    public class MicrosoftTeamsWorkflowExecutor : SynchronizedWorkflowExecutor
    {
        private AzureAdSettings _settings;
        private AzureAdCollectorSettings _collectorSettings;
        private ILogger _logger;

        public MicrosoftTeamsWorkflowExecutor(
            AzureAdSettings settings,
            AzureAdCollectorSettings collectorSettings,
            ILogger logger) :
            base(settings.ScopeSettings.Id, InstanceId)
        {
            _settings = settings;
            _collectorSettings = collectorSettings;
            _logger = logger;
        }

        /// <summary>
        /// Static, so it is already initialized when the constructor passes it to the base class.
        /// </summary>
        public static readonly string InstanceId = "Azure_Teams";

        protected override Auditing.Workflow.IWorkflow CreateWorkflow()
        {
            var workflow = MicrosoftTeamsWorkflowManager.CreateWorkflow(_settings, _collectorSettings, _logger);
            return workflow;
        }

        /// <summary>
        /// A TimeoutException from the base entry is replaced by a new one with a fixed run-time
        /// message. The message does not include the timeout argument, and the original exception
        /// is not attached as an inner exception.
        /// </summary>
        protected override void EnterCore(TimeSpan timeout)
        {
            try
            {
                base.EnterCore(timeout);
            }
            catch (TimeoutException)
            {
                var errorMsg = "Scope Processing Failed: Exceeded 8hr total run-time.";
                Trace.TraceError(errorMsg);
                throw new TimeoutException("Scope Processing Failed: Exceeded 8hr total run-time.");
            }
        }
    }
}
