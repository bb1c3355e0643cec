/*
 * Runs the mailbox enumeration workflow through the synchronized base executor. It passes the
 * scope id and the fixed name "MailboxEnumerationWorkflowExecutor.Sync" to the base.
 * CreateWorkflow passes the stored settings, start time and logger to the enumeration workflow
 * manager. EnterCore turns a timeout from the base into a TimeoutException saying another history
 * collection instance is running.
 */
using System;
using System.Diagnostics;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;

namespace Ellavan.O365.MailboxAudit
{
    public class MailboxEnumerationWorkflowExecutor : SynchronizedWorkflowExecutor
    {
        private readonly NombaOnlineSettings _configuration;
        private readonly ILogger _logger;
        private readonly DateTime _startTime;

        public MailboxEnumerationWorkflowExecutor(NombaOnlineSettings configuration, ILogger logger, 
            DateTime startTime) : base(configuration.ScopeSettings.Id, $"{nameof(MailboxEnumerationWorkflowExecutor)}.Sync")
        {
            _configuration = configuration;
            _logger = logger;
            _startTime = startTime;
        }

        protected override IWorkflow CreateWorkflow()
        {
            var workflowManager = new MailboxEnumerationWorkflowManager();
            return workflowManager.CreateWorkflow(_configuration, _startTime, _logger);
        }

        protected override void EnterCore(TimeSpan timeout)
        {
            try
            {
                base.EnterCore(timeout);
            }
            catch (TimeoutException)
            {
                string errorMessage = "The other instance of Mailbox History Collection Task is running. " +
                                      "Please wait while the collector will be available.";
                Trace.TraceError(errorMessage);
                // The message is traced before the rethrow, and the original timeout is not kept
                // as the inner exception.
                throw new TimeoutException("The other instance of Mailbox History Collection Task is running. " +
                                           "Please wait while the collector will be available.");
            }
        }
    }
}
