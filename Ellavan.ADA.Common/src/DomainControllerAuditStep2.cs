using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Audit;
using Ellavan.ADA.Common.Configurations;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common.Threading;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Threading;

/// <summary>
/// The audit-policy step of one domain controller policy (AutoAuditStep runs it before
/// DomainControllerAuditStep): checks that the policy audits directory service access and account
/// management and lets the auditing account manage the security log (AuditPolicyTuner); when asked to adjust,
/// writes the missing settings to the policy template and refreshes policy on the controller as
/// DomainControllerAuditStep does. Written from its caller, after DomainControllerAuditStep.
/// </summary>
sealed class DomainControllerAuditStep2 : IThreadRunable<AuditStepResults>
{
    private readonly IErrorHandler<ServiceRecord> eventLogger;
    private readonly AutoAuditSettings auditOptions;
    private readonly PolicyDCTemplateFile dcFile;
    private readonly string auditAccountLogin;
    private readonly AuditPolicyTuner tuner = new AuditPolicyTuner();
    private readonly SingleAuditStepResult result;
    /// <summary>The same lock as DomainControllerAuditStep: both write the controller policy's template.</summary>
    private readonly string singleInstanceName = ResourceStrings.GetString(-1403046378);
    private AuditPolicyResult policyResult;

    public DomainControllerAuditStep2(AutoAuditSettings auditOptions, PolicyDCTemplateFile dcFile, string auditAccountLogin, IErrorHandler<ServiceRecord> eventLogger)
    {
        this.auditOptions = auditOptions;
        this.dcFile = dcFile;
        this.auditAccountLogin = auditAccountLogin;
        this.eventLogger = eventLogger ?? new NullServiceErrorHandler();
        result = new SingleAuditStepResult() { ServerOrDomainName = dcFile.DC_Name };
    }

    /// <summary>False when a setting needs adjusting or the check failed.</summary>
    public bool LoadPolicyData()
    {
        string domainDn = Singleton<DomainConfiguration>.Instance.GetDomainParameters(auditOptions.DomainName).DNDomainName;
        policyResult = tuner.CheckAuditPolicySettings(domainDn, dcFile, auditAccountLogin);
        if (policyResult.FlagException || !string.IsNullOrEmpty(policyResult.Error))
        {
            eventLogger.LogError(new ServiceRecord(string.Format(EllavanLoggingRecords.ErrorDetectingDomainAuditPolicySettings, dcFile.DC_Name, policyResult.Error),
                auditOptions.DomainName, Status.Error, ChangeProviderType.ActiveDirectory.ToString()));
            result.Configured = false;
            return false;
        }
        return ConflictCategoryClassifier.ClassifyConflicts(policyResult) == ConflictCategories.None;
    }

    /// <summary>Writes the missing settings and refreshes policy on the controller; true when the template changed.</summary>
    public bool ConfigureAuditPolicy()
    {
        ArrayList errors = new ArrayList();
        bool changed = tuner.AutoSetAuditPolicySettings(policyResult, auditAccountLogin, errors);
        if (changed && !string.IsNullOrEmpty(dcFile.DC_Name))
        {
            GPOClass.IncrementGPVer(auditOptions.DomainName, dcFile.DC_Name, ADCR_AuditResources.DefaultPolicyGuid, Configuration.Computer, ResourceStrings.GetString(-1403044386));
            string message = string.Empty;
            string version = OSVersionHelper.GetDCOSVersion(dcFile.DC_Name);
            bool updated = string.IsNullOrEmpty(version) || !version.Contains(ResourceStrings.GetString(-1403044437))
                ? GPOClass.GP_Update(dcFile.DC_Name, ref message, null)
                : GPOClass.GP2000_Update(dcFile.DC_Name, ref message, null);
            if (!updated)
                errors.Add(message);
        }
        if (!auditOptions.SupressAdjustmentWarnings)
        {
            foreach (string error in errors)
                eventLogger.LogError(new ServiceRecord(error, auditOptions.DomainName, Status.Warning, ChangeProviderType.ActiveDirectory.ToString()));
        }
        if (errors.Count > 0)
            result.Configured = false;
        return changed;
    }

    AuditStepResults IThreadRunable<AuditStepResults>.PerformAction()
    {
        using (var singleInstance = new SingleInstance(singleInstanceName))
        {
            singleInstance.TryMakeSingleInstance(TimeSpanTimeout.InfiniteTimeSpan);
            if (!LoadPolicyData() && auditOptions.AdjustRequired && !policyResult.FlagException)
            {
                ConfigureAuditPolicy();
            }
            return new AuditStepResults { Results = new List<SingleAuditStepResult>(1) { result } };
        }
    }
}
