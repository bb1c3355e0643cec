/*
 * Runs the Exchange collection workflow under the synchronized base executor, registered with the
 * name "Exchange". Each workflow is built by the collector work item factory from the stored
 * settings, logger and archive path.
 */
using System;
using System.Diagnostics;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;

namespace Ellavan.ADA.Exchange
{
    internal sealed class ExchangeWorkflowExecutor : SynchronizedWorkflowExecutor
    {
        private ILogger _logger;
        private ExchangeSettings _settings;
        private string _pathToCollectorArchive;

        public ExchangeWorkflowExecutor(Guid id, ExchangeSettings settings, ILogger logger, string pathToCollectorArchive) : base(id, "Exchange")
        {
            _settings = settings;
            _logger = logger;
            _pathToCollectorArchive = pathToCollectorArchive;
        }

        protected override IWorkflow CreateWorkflow()
        {
            return new ExchangeCollectorWorkItemFactory(_settings, _logger, _pathToCollectorArchive).CreateWorkflow();
        }

        protected override void EnterCore(TimeSpan timeout)
        {
            try
            {
                // A timeout while entering is traced as an error. It is then rethrown as a new
                // TimeoutException with the same message, so callers still see a timeout.
                base.EnterCore(timeout);
            }
            catch (TimeoutException)
            {
                string error = "Wait task timeout. Maybe another task is still executing.";
                Trace.TraceError(error);
                throw new TimeoutException("Wait task timeout. Maybe another task is still executing.");
            }
        }
    }
}
