/*
 * Change handler that checks each batch for logon events. When a non-empty batch has none, it logs
 * an informational LogonValidationError record tagged with the audited system name and the
 * provider type.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.LogonEventsStorage;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Workflow;
using IChangeHandler = Ellavan.ADA.Workflow.IChangeHandler;
using Ellavan.Auditing.Services.EllavanLogging;

internal sealed class LogonValidationHandler : IChangeHandler
{
	private IAuditSystemConfiguration configuration;

	private ChangeProviderType providerType;

	private ILogger logger;

	public LogonValidationHandler(IAuditSystemConfiguration configuration, ChangeProviderType providerType, ILogger logger)
	{
		this.configuration = configuration;
		this.providerType = providerType;
		this.logger = logger;
	}

	public void Process(IEnumerable<IChange> changes)
	{
		// An empty batch is never reported; Any runs before ContainLogon, so the sequence may be
		// enumerated twice.
		if (changes.Any() && !LogonSessionStorageHelper.ContainLogon(changes))
		{
			logger.LogRecord(new ServiceRecord(EllavanLoggingRecords.LogonValidationError, configuration.AuditedSystemName, Status.Information, providerType.ToString()));
		}
	}
}
