/*
 * Runs the Teams authentication validation as a synchronized workflow executor. The constructor
 * stores the settings, logger and an optional error file name, and CreateWorkflow passes them to
 * TeamsValidationWorkflowManager, which builds the actual workflow.
 */
using System;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.O365.AzureAd.Workflow.Managers;

namespace Ellavan.O365.AzureAd.Workflow
{
    public class TeamsValidationWorkflowExecutor : SynchronizedWorkflowExecutor
    {
        private readonly AzureAdSettings _settings;
        private readonly AzureAdCollectorSettings _collectorSettings;
        private readonly ILogger _logger;
        private readonly string _errorFileName;

        /// <summary>
        /// Each instance gets a fresh random Guid; errorFileName defaults to null and is passed
        /// through unchanged.
        /// </summary>
        public TeamsValidationWorkflowExecutor(
            AzureAdSettings settings,
            AzureAdCollectorSettings collectorSettings, 
            ILogger logger,
            string errorFileName = null)
            : base(Guid.NewGuid(), "Validate authentication service")
        {
            _settings = settings;
            _collectorSettings = collectorSettings;
            _logger = logger;
            _errorFileName = errorFileName;
        }

        /// <summary>
        /// Sealed, so no derived executor can change it from critical.
        /// </summary>
        public sealed override bool IsCriticalExecutor => true;

        protected override IWorkflow CreateWorkflow()
        {
            return TeamsValidationWorkflowManager.CreateWorkflow(_settings, _collectorSettings, _logger, _errorFileName);
        }
    }
}
