/*
 * Runs the admin audit log workflow for one scope under the base executor's synchronization, keyed
 * by the scope id and the fixed InstanceId. EnterCore traces a timeout that occurs while waiting
 * to start and rethrows it as a TimeoutException carrying the resource message. CreateWorkflow
 * passes the settings, logger and status file path from the constructor to
 * AdminAuditLogWorkflowManager.
 */
using System;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using System.Diagnostics;

namespace Ellavan.O365.ExchangeOnline
{
    public sealed class AdminAuditLogWorkflowExecutor : SynchronizedWorkflowExecutor
    {
        #region Class data

        // Class instance main identifier
        public const string InstanceId = "AD34FF39-BCF3-41F2-A637-7894D815B6DC";
        private readonly ExchangeOnlineSettings _settings;
        private readonly ILogger _logger;
        private readonly string _statusFilePath;

        #endregion

        /// <summary>
        /// settings must not be null, because the base call reads its ScopeSettings.Id before the
        /// body runs.
        /// </summary>
        public AdminAuditLogWorkflowExecutor(ExchangeOnlineSettings settings, ILogger logger, string statusFilePath)
            : base(settings.ScopeSettings.Id, InstanceId)
        {
            _settings = settings;
            _logger = logger;
            _statusFilePath = statusFilePath;
        }

        protected override void EnterCore(TimeSpan timeout)
        {
            try
            {
                base.EnterCore(timeout);
            }
            catch (TimeoutException)
            {
                var message = Resources.ErrorMessages.TimeoutWhileWaitingToStart;
                Trace.TraceError(message);
                throw new TimeoutException(Resources.ErrorMessages.TimeoutWhileWaitingToStart);
            }
        }

        protected override IWorkflow CreateWorkflow()
        {
            return AdminAuditLogWorkflowManager.CreateWorkflow(_settings, _logger, _statusFilePath);
        }
    }
}
