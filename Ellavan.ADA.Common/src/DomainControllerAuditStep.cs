/*
 * Checks the event log audit settings of one domain controller. When they fall short and the
 * options ask for adjustment, it applies policy changes and runs a GPOClass update on that
 * controller. PerformAction runs this sequence inside a named single-instance scope.
 * LoadControllerData first builds the controller data into the dc field and reports whether the
 * settings already meet the requirements, and ConfigureAuditPolicy, which reads that field, runs
 * only after it. Errors and adjustment messages go to the error handler, and the outcome is
 * recorded in one SingleAuditStepResult that is returned inside AuditStepResults.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Configurations;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Resources;
using Ellavan.ADA.Common.Threading;
using Ellavan.ADA.Common.Audit;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services.Threading;
using Ellavan.Common.Services;

/// <summary>
/// Run domailcontroller audit settings collect logic.
/// </summary>
sealed class DomainControllerAuditStep : IThreadRunable<AuditStepResults>
{
    /// <summary>
    /// Defaults to NullServiceErrorHandler, so the LogError calls below work even when no handler
    /// is supplied.
    /// </summary>
    private IErrorHandler<ServiceRecord> eventLogger;
    private AutoAuditSettings auditOptions;
    private EventLogAuditor dcAuditSettingsCollection;
    private PolicyDCTemplateFile dcFile;
    /// <summary>
    /// Stays null until LoadControllerData runs, and ConfigureAuditPolicy depends on it.
    /// </summary>
    private DomainControllerData dc;
    /// <summary>
    /// Holds the outcome for this controller. Its Configured flag is set to false by each failure
    /// path below, and this class never sets it to true.
    /// </summary>
    private SingleAuditStepResult result;
    /// <summary>
    /// Names the scope taken in PerformAction. Every instance of this class uses the same name.
    /// </summary>
    private readonly string singleInstanceName = ResourceStrings.GetString(-1403046378);
    const ChangeProviderType changeAdaV = ChangeProviderType.ActiveDirectory;

    public DomainControllerAuditStep(
        AutoAuditSettings auditOptions,
        PolicyDCTemplateFile dcFile,
        ActiveDirectoryDomainMode domainMode)
    {
        this.dcFile = dcFile;
        this.auditOptions = auditOptions;
        eventLogger = new NullServiceErrorHandler();
        result = new SingleAuditStepResult() { ServerOrDomainName = dcFile.DC_Name };
        dcAuditSettingsCollection = new EventLogAuditor(domainMode, auditOptions.MaxLogSize);
    }

    public DomainControllerAuditStep(
        AutoAuditSettings auditOptions,
        PolicyDCTemplateFile dcFile,
        ActiveDirectoryDomainMode domainMode,
        IErrorHandler<ServiceRecord> eventLogger)
        : this(auditOptions, dcFile, domainMode)
    {
        // Passing a null handler keeps the default set by the chained constructor.
        if (eventLogger != null)
        {
            this.eventLogger = eventLogger;
        }
    }

    public bool LoadControllerData()
    {
        Trace.TraceInformation(ResourceStrings.GetString(-1403045939), dcFile.DC_Name);

        dc = dcAuditSettingsCollection.BuildControllerAudit(auditOptions.DomainName, dcFile);
        // This local bool shadows the result field, so the field is not changed here.
        bool result = DetectRequiredDcSettings(dc);
        Trace.TraceInformation(ResourceStrings.GetString(-1403045904), dcFile.DC_Name, result.ToString());

        return result;
    }

    public bool ConfigureAuditPolicy()
    {
        Trace.TraceInformation(ResourceStrings.GetString(-1403046066), dcFile.DC_Name);
        string msg = string.Empty;
        ArrayList except = null;
        bool retVal = true;

        except = new ArrayList();
        // ApplyPolicyChanges fills except with messages and returns whether it applied changes,
        // which decides whether the policy version increase and update below are run.
        bool needRebootApplyed = dcAuditSettingsCollection.ApplyPolicyChanges(dc, except);

        // With no controller name, no version increase or update is attempted and retVal stays
        // true.
        if (!string.IsNullOrEmpty(dc.DomainControllerName))
        {

            if (needRebootApplyed)
            {
                string msg2 = ResourceStrings.GetString(-1403044386);
                // Raises the version of the computer configuration of the policy identified by
                // DefaultPolicyGuid before the update is run.
                GPOClass.IncrementGPVer(auditOptions.DomainName, dc.DomainControllerName,
                                        ADCR_AuditResources.DefaultPolicyGuid, Configuration.Computer, msg2);

                string version;
                version = OSVersionHelper.GetDCOSVersion(dc.DomainControllerName);

                // An empty version, or one that lacks the compared resource string, selects
                // GP_Update. Only a version containing that string uses GP2000_Update.
                if (string.IsNullOrEmpty(version) || !version.Contains(ResourceStrings.GetString(-1403044437)))
                {
                    retVal = GPOClass.GP_Update(dc.DomainControllerName, ref msg, null);
                }
                else
                {
                    retVal = GPOClass.GP2000_Update(dc.DomainControllerName, ref msg, null);
                }
            }
        }


        // A failed update adds its message to except, so the message is also logged below unless
        // warnings are suppressed.
        if (!retVal)
        {
            except.Add(msg);
            result.Configured = false;
        }

        // Suppression skips only the logging. The Configured check that follows still sees every
        // collected message.
        if (!auditOptions.SupressAdjustmentWarnings)
            SaveResultsToDb(except);

        Trace.TraceInformation(ResourceStrings.GetString(-1403046027), dcFile.DC_Name, needRebootApplyed.ToString());

        // Any collected message, including one that comes only from ApplyPolicyChanges, marks the
        // controller as not configured.
        if (except != null)
            if (except.Count > 0)
                result.Configured = false;

        // Returns whether changes were applied, not whether the update succeeded. An update
        // failure shows up only in the result and the log.
        return needRebootApplyed;
    }

    /// <summary>
    /// Returns true only when the data file has no error, no exception was recorded, and neither
    /// the maximum size nor the retention needs setting. The two error cases log an error and mark
    /// the result as not configured. The two need-setting cases only trace a warning and return
    /// false, which lets PerformAction run the adjustment.
    /// </summary>
    private bool DetectRequiredDcSettings(DomainControllerData dcDetect)
    {
        bool retVal = true;
        if (!string.IsNullOrEmpty(dcDetect.PolicyValues.DataFile.Error))
        {
            // Logged under the ActiveDirectory provider type, while the exception case below uses
            // Common.
            eventLogger.LogError(
               new ServiceRecord(string.Format(EllavanLoggingRecords.ErrorDetectingEventLogRetentionSettings, dcDetect.DomainControllerName,
                                                    dcDetect.PolicyValues.DataFile.Error), auditOptions.DomainName, Status.Error, changeAdaV.ToString())
               );
            result.Configured = false;
            retVal = false;
        }
        else
        {
            if (!dcDetect.IfException)
            {
                if (dcDetect.ResultValues.IfNeedSetMaxSize)
                {
                    Trace.TraceWarning(ResourceStrings.GetString(-1403047731), dcDetect.DomainControllerName);
                    retVal = false;
                }
                if (dcDetect.ResultValues.IfNeedSetRetention)
                {
                    Trace.TraceWarning(ResourceStrings.GetString(-1403047796), dcDetect.DomainControllerName);
                    retVal = false;
                }
            }
            else
            {
                eventLogger.LogError(
                    new ServiceRecord(
                        string.Format(EllavanLoggingRecords.ErrorDetectingEventLogRetentionSettings, dcDetect.DomainControllerName,
                                                             dcDetect.ExcMessage), auditOptions.DomainName, Status.Error, ChangeProviderType.Common.ToString())
                    );
                result.Configured = false;
                retVal = false;
            }
        }

        return retVal;
    }

    private void SaveResultsToDb(ArrayList except)
    {
        foreach (string str in except)
        {
            eventLogger.LogError(new ServiceRecord(str, auditOptions.DomainName, Status.Warning, changeAdaV.ToString()));
        }
    }

    AuditStepResults IThreadRunable<AuditStepResults>.PerformAction()
    {
        // Disposing the scope at the end of the block releases it after the result has been built.
        using (var sinfle = new SingleInstance(singleInstanceName))
        {
            // Called with an infinite timeout.
            sinfle.TryMakeSingleInstance(TimeSpanTimeout.InfiniteTimeSpan);
            // Adjustment runs only when the check returns false and AdjustRequired is set. The
            // return value of ConfigureAuditPolicy is discarded.
            if (!LoadControllerData() && auditOptions.AdjustRequired)
            {
                ConfigureAuditPolicy();
            }

            var r = new AuditStepResults();
            // The list holds exactly this one shared result object.
            r.Results = new List<SingleAuditStepResult>(1) { result };

            return r;
        }
    }
}
