/*
 * Runs one audit step for a single domain: it checks the audit configuration and, if that check
 * returns false and the settings ask for it, applies the rules. The outcome goes into one
 * SingleAuditStepResult. PerformAction holds a named SingleInstance for the whole run, calls
 * ExecuteAudit, and then calls ExecuteAdjustment only when the audit returned false and
 * AdjustRequired is set. ExecuteAudit fills rootDomainName and objectLevelSettings, which
 * ExecuteAdjustment reads, so an adjustment must follow an audit on the same instance. Evaluator
 * errors become Incompleted records in the error handler and mark the result as not configured.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Audit;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Threading;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services.Threading;

internal sealed class AuditStepRunner : IThreadRunable<AuditStepResults>
{
	private IErrorHandler<ServiceRecord> errorHandler;

	private AutoAuditSettings settings;

	/// <summary>
	/// The one result PerformAction returns; it starts with the domain name and has Configured
	/// cleared after evaluator errors or a failed adjustment.
	/// </summary>
	private SingleAuditStepResult stepResult;

	private string rootDomainName;

	private AuditOblectLevelSettings objectLevelSettings;

	private readonly string singleInstanceName = ResourceStrings.GetString(-1403047112);

	private AuditRuleEvaluator ruleEvaluator = new AuditRuleEvaluator();

	public AuditStepRunner(AutoAuditSettings settings)
	{
		this.settings = settings;
		// Defaults to a handler that discards errors; the second constructor swaps it only for a
		// non-null handler.
		errorHandler = new NullServiceErrorHandler();
		stepResult = new SingleAuditStepResult
		{
			ServerOrDomainName = settings.DomainName
		};
	}

	public AuditStepRunner(AutoAuditSettings settings, IErrorHandler<ServiceRecord> errorHandler)
		: this(settings)
	{
		if (errorHandler != null)
		{
			this.errorHandler = errorHandler;
		}
	}

	public bool ExecuteAudit()
	{
		Trace.TraceInformation(ResourceStrings.GetString(-1403056913));
		ResetObjectLevelSettings();
		ArrayList arrayList = new ArrayList();
		rootDomainName = ADChangeSecure.GetRootDomainName(settings.DomainName);
		// Domain-level rules apply only when the configured domain is the forest root, compared
		// without case: "Corp.Local" against "corp.local" gives true.
		bool processDomainLevel = string.Compare(rootDomainName, settings.DomainName, ignoreCase: true) == 0;
		bool settingsRight = ruleEvaluator.CheckAuditSettings(settings.ProcessRootDomain, processDomainLevel, settings.CollectSchema, rootDomainName, settings.DomainName, ref objectLevelSettings, arrayList);
		// An empty error list means the check completed, so only the per-area warnings are traced.
		if (arrayList.Count == 0)
		{
			ReportSettingsWarnings(objectLevelSettings);
		}
		else
		{
			stepResult.Configured = false;
			// Returning true after evaluator errors makes PerformAction skip the adjustment.
			settingsRight = true;
			LogErrors(arrayList);
		}
		Trace.TraceInformation(ResourceStrings.GetString(-1403056995), settingsRight);
		return settingsRight;
	}

	public bool ExecuteAdjustment()
	{
		Trace.TraceInformation(ResourceStrings.GetString(-1403057086));
		ArrayList arrayList = new ArrayList();
		// Relies on rootDomainName from ExecuteAudit; without a prior audit it is null, the
		// comparison is nonzero and domain-level processing is off.
		bool processDomainLevel = string.Compare(rootDomainName, settings.DomainName, ignoreCase: true) == 0;
		bool allRulesSet = ruleEvaluator.SetAuditSettings(processDomainLevel, settings.CollectSchema, rootDomainName, settings.DomainName, objectLevelSettings, arrayList);
		if (!settings.SupressAdjustmentWarnings)
		{
			LogErrors(arrayList);
		}
		// Errors still mark the step unconfigured when their logging is suppressed.
		if (!allRulesSet || arrayList.Count > 0)
		{
			stepResult.Configured = false;
		}
		Trace.TraceInformation(ResourceStrings.GetString(-1403057040), allRulesSet);
		return allRulesSet;
	}

	private void ReportSettingsWarnings(AuditOblectLevelSettings levelSettings)
	{
		if (!levelSettings.IsRightDomainSettings)
		{
			Trace.TraceWarning(ResourceStrings.GetString(-1403057095), settings.DomainName);
		}
		if (!levelSettings.IsRightConfigurationSettings)
		{
			Trace.TraceWarning(ResourceStrings.GetString(-1403056654), settings.DomainName);
		}
		if (!levelSettings.IsRightSchemaSettings)
		{
			Trace.TraceWarning(ResourceStrings.GetString(-1403056826), settings.DomainName);
		}
	}

	private void LogErrors(ArrayList errors)
	{
		foreach (string item in errors)
		{
			errorHandler.LogError(new ServiceRecord(item, settings.DomainName, Status.Incompleted, ChangeProviderType.Common.ToString()));
		}
	}

	private void ResetObjectLevelSettings()
	{
		// A fresh object per audit keeps flags from an earlier run out of this one.
		objectLevelSettings = new AuditOblectLevelSettings();
	}

	AuditStepResults IThreadRunable<AuditStepResults>.PerformAction()
	{
		TimeSpan infiniteTimeSpan = TimeSpanTimeout.InfiniteTimeSpan;
		SingleInstance singleInstance = new SingleInstance(singleInstanceName);
		try
		{
			singleInstance.TryMakeSingleInstance(infiniteTimeSpan);
			if (!ExecuteAudit() && settings.AdjustRequired)
			{
				ExecuteAdjustment();
			}
			return new AuditStepResults
			{
				Results = new List<SingleAuditStepResult>(1) { stepResult }
			};
		}
		finally
		{
			((IDisposable)singleInstance).Dispose();
		}
	}
}
