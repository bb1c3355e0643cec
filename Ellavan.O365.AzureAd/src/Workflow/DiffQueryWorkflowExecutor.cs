/*
 * Synchronized executor for one scope item. It is keyed by the scope's id and labelled "Azure AD
 * Diff Query". Each time a workflow is created, it picks which one to run. When the Meissa upgrade
 * check returns true, the upgrade workflow runs in place of the diff query workflow. Timeouts
 * while entering are traced with their details and rethrown with a resource message.
 */
using System;
using System.Diagnostics;
using Ellavan.Auditing.Workflow;
using Ellavan.Auditing.Services.EllavanLogging;

namespace Ellavan.O365.AzureAd.Workflow
{
    public class DiffQueryWorkflowExecutor : SynchronizedWorkflowExecutor
    {
        private readonly AzureAdSettings _settings;
        private readonly AzureAdCollectorSettings _collectorSettings;
        private readonly ILogger _logger;

        public DiffQueryWorkflowExecutor(AzureAdSettings settings, AzureAdCollectorSettings collectorSettings, ILogger logger) : base(settings.ScopeSettings.Id, "Azure AD Diff Query")
        {
            _settings = settings;
            _collectorSettings = collectorSettings;
            _logger = logger;
        }

        protected override IWorkflow CreateWorkflow()
        {
            var auditDataUpgradeFromMeissaManager = new MeissaUpgradeWorkflowManager(_settings, _collectorSettings, _logger);
            // The upgrade check runs first, so while it returns true the diff query workflow is
            // not built at all.
            if (auditDataUpgradeFromMeissaManager.CheckMeissaUpgrade())
            {
                return auditDataUpgradeFromMeissaManager.CreateWorkflow();
            }
            // Otherwise the default version of the diff query workflow is built with the same
            // settings, collector settings and logger.
            var workflowManager = new DiffQueryWorkflowManager(_settings, _collectorSettings, _logger, DiffQueryWorkflowVersion.Default);
            var workflow = workflowManager.CreateWorkflow();
            return workflow;
        }

        protected override void EnterCore(TimeSpan timeout)
        {
            try
            {
                base.EnterCore(timeout);
            }
            catch (TimeoutException ex)
            {
                // The new TimeoutException carries only the resource text. The original exception
                // survives only in this trace, not as an inner exception.
                Trace.TraceError("Timed out while waiting for execution inner workflow:" + ex.ToString());
                throw new TimeoutException(Resources.Resources.AzureAuditDataProcessingError);
            }
        }
    }
}
