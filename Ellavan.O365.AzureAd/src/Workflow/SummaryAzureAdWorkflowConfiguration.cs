/*
 * Workflow configuration for summary runs. It replaces the logger with a composite that writes
 * both to a temporary service log file and to the event logger, and it cleans up that logging on
 * Dispose. The logging manager and the loggers are created lazily on first use from the scope id
 * and short-term archive path.
 */
using System;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.O365.AzureAd.Reporting;

namespace Ellavan.O365.AzureAd.Workflow
{
    public class SummaryAzureAdWorkflowConfiguration : AzureAdWorkflowConfiguration, IDisposable
    {
        public SummaryAzureAdWorkflowConfiguration(Guid containerId, Guid scopeItemId) : base(containerId, scopeItemId)
        {
        }

        private ILogger _serviceLogger;
        private ServiceLogger _fileLogger;
        private LoggingManager _loggingManager;

        private LoggingManager Logging
        {
            get 
            { 
            return _loggingManager ?? 
                   (_loggingManager = new LoggingManager(Configuration.ScopeSettings.Id, Configuration.CommonSettings.AuditArchive.ShortTermArchivePath));
            }
        }

        /// <summary>
        /// The composite logger is built on first read and cached, so later reads return the same
        /// instance.
        /// </summary>
        public override ILogger Logger
        {
            get
            {
                if (_serviceLogger == null)
                {
                    var filePath = Logging.GetTemporaryServiceLogPath();

                    if (_fileLogger == null)
                    {
                        _fileLogger = new ServiceLogger(filePath, false);
                    }

                    _serviceLogger = new CompositeLoger(_fileLogger, EventLogger);
                }
                return _serviceLogger;
            }
        }

        /// <summary>
        /// The file logger is disposed only if Logger was read. Retention then runs through
        /// Logging, which creates the manager here if it was never used.
        /// </summary>
        public void Dispose()
        {
            if (_fileLogger != null)
            {
                _fileLogger.Dispose();
            }

            Logging.PerformRetention();
        }
    }
}
