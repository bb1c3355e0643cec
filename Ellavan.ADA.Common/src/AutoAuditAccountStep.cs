using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Security.Principal;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Audit;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Threading;
using Ellavan.Auditing.Services.EllavanLogging;

/// <summary>
/// Written from its caller (AutoAuditJob, which adds it after the content step when Active
/// Directory or Exchange auto audit is on and the data processing account is not a service
/// account): checks that the account named in the audit settings resolves to a security
/// identifier, the account the applied audit policies grant their rights to. A failure is logged
/// as a warning and marks the step not configured.
/// </summary>
internal sealed class AutoAuditAccountStep : IThreadRunable<AuditStepResults>
{
	private readonly AutoAuditSettings settings;

	private readonly IErrorHandler<ServiceRecord> errorHandler;

	public AutoAuditAccountStep(AutoAuditSettings settings, IErrorHandler<ServiceRecord> errorHandler)
	{
		this.settings = settings;
		this.errorHandler = errorHandler ?? new NullServiceErrorHandler();
	}

	public AuditStepResults PerformAction()
	{
		var stepResult = new SingleAuditStepResult
		{
			ServerOrDomainName = settings.DomainName,
			ProviderType = ChangeProviderType.Common,
			Configured = true
		};
		try
		{
			new NTAccount(settings.UserName).Translate(typeof(SecurityIdentifier));
		}
		catch (Exception ex)
		{
			Trace.TraceWarning("AutoAuditAccountStep: account '{0}' not resolved: {1}", settings.UserName, ex);
			stepResult.Configured = false;
			errorHandler.LogError(new ServiceRecord(string.Format(ADCR_AuditResourcesUI.AutoAuditError, ex.Message),
				settings.DomainName, Status.Warning, ChangeProviderType.Common.ToString()));
		}
		return new AuditStepResults { Results = new List<SingleAuditStepResult>(1) { stepResult } };
	}
}
