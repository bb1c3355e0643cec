using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.LogonEventsStorage;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Workflow;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using IChangeHandler = Ellavan.ADA.Workflow.IChangeHandler;

/// <summary>
/// The logon step of the AD change handlers (ChangeHandlerFactory, MembershipChangeHandlerFactory), written
/// from its callers: when the audited system collects logon activity, a batch of changes that holds no logon
/// event is reported as an information record (as 026's LogonValidationHandler does); otherwise the step
/// does nothing.
/// </summary>
internal sealed class LogonHandlerFactory
{
    private readonly AuditSystemCommonSettings auditSystemSettings;
    private readonly ILogger logger;

    public LogonHandlerFactory(AuditSystemCommonSettings auditSystemSettings, ILogger logger)
    {
        this.auditSystemSettings = auditSystemSettings;
        this.logger = logger;
    }

    public IChangeHandler CreateLogonHandler(IAuditSystemConfiguration configuration)
    {
        if (!auditSystemSettings.Logon)
            return new DisabledChangeHandler();

        return new LogonCheckHandler(configuration, logger);
    }

    private sealed class LogonCheckHandler : IChangeHandler
    {
        private readonly IAuditSystemConfiguration configuration;
        private readonly ILogger logger;

        public LogonCheckHandler(IAuditSystemConfiguration configuration, ILogger logger)
        {
            this.configuration = configuration;
            this.logger = logger;
        }

        public void Process(IEnumerable<Ellavan.ADA.AuditDataModel.IChange> changes)
        {
            if (changes.Any() && !LogonSessionStorageHelper.ContainLogon(changes))
            {
                logger.LogRecord(new ServiceRecord(EllavanLoggingRecords.LogonValidationError, configuration.AuditedSystemName, Status.Information, ChangeProviderType.ActiveDirectory.ToString()));
            }
        }
    }
}
