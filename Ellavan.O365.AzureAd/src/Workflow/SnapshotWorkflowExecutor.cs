/*
 * Runs the Azure AD snapshot workflow for one scope under the synchronization name
 * "SnapshotWorkflowExecutor". Each CreateWorkflow call builds a new SnapshotWorkflowManager from
 * the stored settings, collector settings, logger and optional error file name. CanExecute lets a
 * caller check whether the executor's lock is free without starting a run.
 */
using System;
using System.Diagnostics;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Threading;
using Ellavan.O365.AzureAd.Workflow.Managers;

namespace Ellavan.O365.AzureAd.Workflow
{
    public class SnapshotWorkflowExecutor : SynchronizedWorkflowExecutor
    {
        private readonly AzureAdSettings _settings;
        private readonly AzureAdCollectorSettings _collectorSettings;
        private readonly ILogger _logger;
        private readonly string _errorFileName;

        public SnapshotWorkflowExecutor(AzureAdSettings settings, AzureAdCollectorSettings collectorSettings,
            ILogger logger, string errorFileName = null) : base(settings.ScopeSettings.Id, "SnapshotWorkflowExecutor")
        {
            _settings = settings;
            _collectorSettings = collectorSettings;
            _logger = logger;
            _errorFileName = errorFileName;
        }

        protected override IWorkflow CreateWorkflow()
        {
            Trace.TraceInformation("Snapshots Running", _settings.ScopeSettings.Id);

            var mgr = new SnapshotWorkflowManager(_settings, _collectorSettings, _logger, _errorFileName);
            return mgr.CreateWorkflow();
        }
       
        /// <summary>
        /// A TimeoutException from the base entry is traced and rethrown as a new one with a fixed
        /// message; other exceptions pass through.
        /// </summary>
        protected override void EnterCore(TimeSpan timeout)
        {
            try
            {
                base.EnterCore(timeout);
                return;
            }
            catch (TimeoutException)
            {
                string err = "EnterCore timeout";
                Trace.TraceError(err);
                throw new TimeoutException(err);
            }           
        }

        /// <summary>
        /// Tries to take the lock with a 1 ms timeout and releases it at once on success. The
        /// answer can be out of date as soon as it returns, because another caller may enter in
        /// between.
        /// </summary>
        public bool CanExecute()
        {
            // try to enter
            if (TryEnterCore(TimeSpan.FromMilliseconds(1)))
            {
                // leave
                Leave();
                return true;
            }

            return false;
        }
    }
}
