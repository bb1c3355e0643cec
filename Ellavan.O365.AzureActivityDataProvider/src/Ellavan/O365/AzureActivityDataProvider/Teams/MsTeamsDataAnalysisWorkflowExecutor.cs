/*
 * Runs the Teams data-analysis workflow under a synchronized executor keyed by the scope id and
 * the Teams system GUID. It builds its workflow from the change-matching manager and turns a
 * timeout on entry into a traced error.
 */
using System;
using System.Diagnostics;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.O365.AzureAd;
using static Ellavan.O365.AzureAdResources.CollectorResources;

namespace Ellavan.O365.AzureActivityDataProvider.Teams
{
    public class MsTeamsDataAnalysisWorkflowExecutor : SynchronizedWorkflowExecutor
    {
        private readonly AzureAdSettings _settings;
        private readonly ILogger _logger;
        /// <summary>
        /// The same GUID string the license check uses; it is passed with the scope id to the base.
        /// </summary>
        public static readonly string InstanceId = MsTeamsAuditedSystemGuid;

        public MsTeamsDataAnalysisWorkflowExecutor(AzureAdSettings settings, ILogger logger) : base(settings.ScopeSettings.Id, InstanceId)
        {
            _settings = settings;
            _logger = logger;
        }

        /// <summary>
        /// Builds a new manager on each call, so the collector settings and the retention window
        /// are read again every time a workflow is created.
        /// </summary>
        protected override IWorkflow CreateWorkflow()
        {
            return new TeamsAzureAdChangeMatchingWorkflowManager(_settings.ScopeSettings, _settings.CommonSettings.AuditArchive.ShortTermArchivePath).CreateWorkflow();
        }

        /// <summary>
        /// A timeout while entering is written to the trace and rethrown as a new TimeoutException
        /// with the same message, without the original as inner exception.
        /// </summary>
        protected override void EnterCore(TimeSpan timeout)
        {
            try
            {
                base.EnterCore(timeout);
            }
            catch (TimeoutException)
            {
                var message = "Maximum workflow execution timeout is expired. Periodic data collection may skip the next data collection attempt.";
                Trace.TraceError(message);
                throw new TimeoutException("Maximum workflow execution timeout is expired. Periodic data collection may skip the next data collection attempt.");
            }
        }
    }
}
