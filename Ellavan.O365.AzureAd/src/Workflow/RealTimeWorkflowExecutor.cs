/*
 * Runs the real-time Azure AD workflow for one scope, synchronized under the scope id and the name
 * "RealTimeExecutor". Each CreateWorkflow call builds a new RealtimeWorkflowManager from the
 * stored settings, collection settings and logger, and returns the workflow that manager creates.
 */
using System;
using System.Diagnostics;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Threading;

namespace Ellavan.O365.AzureAd.Workflow
{
    public class RealTimeWorkflowExecutor : SynchronizedWorkflowExecutor
    {
        private readonly AzureAdSettings _settings;
        private readonly RealTimeCollectionSettings _collectionSettings;
        private readonly ILogger _logger;

        public RealTimeWorkflowExecutor(AzureAdSettings settings, RealTimeCollectionSettings collectionSettings, ILogger logger)
            : base(settings.ScopeSettings.Id, "RealTimeExecutor")
        {
            _settings = settings;
            _collectionSettings = collectionSettings;
            _logger = logger;
        }

        protected override IWorkflow CreateWorkflow()
        {
            var mgr = new RealtimeWorkflowManager(_settings, _collectionSettings, _logger);
            return mgr.CreateWorkflow();
        }

        /// <summary>
        /// A TimeoutException from the base entry is traced and rethrown as a new TimeoutException
        /// that carries only the text "EnterCore timeout". Other exceptions pass through unchanged.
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
    }
}
