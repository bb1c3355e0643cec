/*
 * Runs the real-time Exchange Online workflow under the synchronization that its base executor
 * provides, keyed by the scope id and a real-time mutex prefix. Each workflow it runs is built by
 * a new manager from the stored settings and logger.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.O365.ExchangeOnlineResources;

namespace Ellavan.O365.ExchangeOnline
{
    public class RealTimeWorkflowExecutor : SynchronizedWorkflowExecutor
    {
        private readonly ExchangeOnlineSettings _settings;
        private readonly ILogger _logger;

        public RealTimeWorkflowExecutor(ExchangeOnlineSettings settings, ILogger logger)
            : base(settings.ScopeSettings.Id, CollectorResources.RealtimeMutexPrefix)
        {
            _settings = settings;
            _logger = logger;
        }

        protected override IWorkflow CreateWorkflow()
        {
            var manager = new RealtimeWorkflowManager(_settings, _logger);
            return manager.CreateWorkflow();
        }

        protected override void EnterCore(TimeSpan timeout)
        {
            try
            {
                base.EnterCore(timeout);
            }
            catch (TimeoutException)
            {
                var message = string.Format(CultureInfo.CurrentCulture, CollectorResources.StateInTimeExceptionMessage, timeout.TotalSeconds);
                Trace.TraceError(message);
                // The new exception carries a localized message with the timeout in seconds, so a
                // 30-second timeout gives a message formatted with 30. The original exception is
                // not attached as the inner exception.
                throw new TimeoutException(message);
            }
        }
    }
}
