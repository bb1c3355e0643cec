/*
 * Base for per-scope-item workflow execution managers that holds the container, scope item,
 * provider type and error file name, and reports failures through a lazily built event logger.
 * Derived classes supply CommonSettings, which both the logger and LogError read.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.EventLogging;
using Ellavan.ADA.Common.Logging;
using Ellavan.Auditing.Services.EllaVanEventLog;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using System;

namespace Ellavan.ADA.Workflow.Common
{
    public abstract class CommonScopeItemExecutionManager : ScopeItemWorkflowExecutionManager
    {
        private ICollectorEventLogger _cardLogger;
        protected ChangeProviderType providerType;
        private readonly IServiceRecordsLoggerFactory _serviceRecordsLoggerFactory;
        protected Guid containerId;
        protected Guid scopeItemId;
        protected string errorFileName;
        private ILogger _audiCoreFailureLogger;
        protected abstract ActiveDirectoryCommonSettings CommonSettings
        {
            get;
        }

        /// <summary>
        /// The logger is built on first access rather than in the constructor because it reads the
        /// abstract CommonSettings. When a service-records factory was given, the container event
        /// logger is combined with an audit-archive logger in a CombinedEventLogger.
        /// </summary>
        protected ICollectorEventLogger EventLogger
        {
            get
            {
                if (_cardLogger == null)
                {
                    _cardLogger = EllavanEventLoggerFactory.GetEllavanEventLogger(CommonSettings.AuditSystemCommonSettings.ContainerName, providerType);
                    if (_serviceRecordsLoggerFactory != null)
                    {
                        var auditCardLogger = _serviceRecordsLoggerFactory.GetLoger(CommonSettings.CommonSettings.AuditArchive, CommonSettings.ScopeSettings, _cardLogger);
                        _cardLogger = new CombinedEventLogger(_cardLogger, auditCardLogger);
                    }
                }
                return _cardLogger;
            }
        }

        protected override void LogError(Exception e)
        {
            // Records only the exception message, tagged with the scope name, Error status and
            // provider type.
            EventLogger.LogRecord(new ServiceRecord(e.Message, CommonSettings.ScopeSettings.Name, Status.Error, providerType.ToString()));
        }

        protected CommonScopeItemExecutionManager(Guid containerId, Guid scopeId, ChangeProviderType providerType, string errorFileName, IServiceRecordsLoggerFactory serviceRecordsLoggerFactory = null)
        {
            this.containerId = containerId;
            scopeItemId = scopeId;
            this.providerType = providerType;
            this.errorFileName = errorFileName;
            _serviceRecordsLoggerFactory = serviceRecordsLoggerFactory;
        }

    }
}
