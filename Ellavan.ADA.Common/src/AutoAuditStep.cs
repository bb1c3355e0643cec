/*
 * Plans and runs the automatic audit configuration for the selected domain and, when requested,
 * its forest root domain, then reports any step that left auditing unconfigured. RunAudit collects
 * domain-controller data per domain and turns each usable policy into a threaded task. It appends
 * a shared runner step and an optional account step, wraps every task in the impersonation context
 * and runs them. Results from threads and from controller enumeration failures accumulate in one
 * list. That list is scanned afterwards to decide which manual-adjustment warnings to log.
 * UserSubjectFilter separately keeps Windows-sourced audit subjects started by real users.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Audit;
using Ellavan.ADA.Common.Configurations;
using Ellavan.ADA.Common.Logging;
using Ellavan.ADA.Common.Threading;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Services;
using Ellavan.Common.Services.Impersonation;
using Ellavan.Common.Services.Threading;
using Ellavan.ADA.Common.Validation;
using Trace = System.Diagnostics.Trace;

internal sealed class AutoAuditJob
{
    /// <summary>
    /// Policy identifier handed to both conflict searches, for the selected domain and for the root
    /// domain.
    /// </summary>
    private readonly string PolicyGpoGuid = ADCR_AuditResources.DefaultPolicyGuid;

    private CTaskInfo taskInfo;
    private AutoAuditSettings settings;
    private IErrorHandler<ServiceRecord> errorHandler;

    /// <summary>
    /// Holds synthetic failure entries for controllers that reported enumeration errors, plus every
    /// result returned by the threaded tasks; RunAudit scans it afterwards to pick which warnings
    /// to log.
    /// </summary>
    private List<AuditStepResults> _auditStepResults = new List<AuditStepResults>();


    private IAuditDataFormatter _dataFormatter;
    /// <summary>
    /// Records each runnable whose PerformAction was handed out by AddNewRunable; steps nested
    /// inside an AuditStepAggregator are not added individually.
    /// </summary>
    private List<Ellavan.ADA.Common.Threading.IThreadRunable<AuditStepResults>> _ThreadRunnableList;



    //******************************************************************************
    public AutoAuditJob(CTaskInfo aTask, AutoAuditSettings aSettings, IErrorHandler<ServiceRecord> errorHandler)
    {
        taskInfo = aTask;
        settings = aSettings;
        this.errorHandler = errorHandler;

        _ThreadRunnableList = new List<Ellavan.ADA.Common.Threading.IThreadRunable<AuditStepResults>>();
        // Turns controller conflicts into error records in GetPRecheckedPolicies when conflict
        // warnings are not suppressed.
        _dataFormatter = new AutoAuditConflictsFormatter();
    }

    #region IRunable Members

    //*********************************************************************
    public void RunAudit()
    {
        try
        {

            List<DomainAuditData> domainsToAudit = new List<DomainAuditData>();
            Trace.TraceInformation(ResourceStrings.GetString(-1403046826));

            #region Chose the policy based on audit settings and primary domain

            string auditingAccountLogin = GetAccountLogin();
            Trace.TraceInformation(ResourceStrings.GetString(-1403046794));
            #region append data form conflict calculation for the list of domains
            #region main domain data

            // The selected domain is always the first entry, so its tasks are built before any
            // root-domain tasks.
            domainsToAudit.Add(
                new DomainAuditData()
                {
                    AuditSettings = settings,
                    DomainControllersAuditData =
                        FindDomainControllerAuditData(auditingAccountLogin)

                });
            Trace.TraceInformation(ResourceStrings.GetString(-1403046882));
            #endregion main domain data



            //collects data about affected domains (see FindAffectedDomanData() for details) 
            IEnumerable<DomainControllerAuditData> rootDomainControllerData;
            AutoAuditSettings rootDomainSettings;
            FindAffectedDomanData(auditingAccountLogin, out rootDomainSettings, out rootDomainControllerData);
            // Both values are set only when ProcessRootDomain is on and the root domain name
            // differs from the selected one, so a single-domain forest adds nothing here.
            if (rootDomainControllerData != null && rootDomainSettings != null)
                domainsToAudit.Add(new DomainAuditData { AuditSettings = rootDomainSettings, DomainControllersAuditData = rootDomainControllerData });


            #endregion append data form conflict calculation for the list of domains

            List<Func<AuditStepResults>> auditData = new List<Func<AuditStepResults>>();
            // Only AuditConfigException is handled per domain; any other exception leaves this
            // ForEach, skips the remaining domains and is reported by the outer catch.
            domainsToAudit.ForEach(a => FeelAuditDataCollection(auditData, a, auditingAccountLogin));

            #region Add content audit data collection task if at least one policy exists

            // The list stays empty when no domain produced a task, for example because controller
            // data was null, no controller had a usable policy or the per-domain mutex already
            // existed.
            if (auditData.Count > 0)
            {
                ///build content audit data collection task
                auditData.Add(AddNewRunable(new AuditStepRunner(settings, errorHandler)));

                // The else pairs with the inner if, so the secure-upload warning is traced only
                // when AD or Exchange auto audit is enabled and the processing account is the
                // service account.
                if (settings.ADAutoAuditEnabled || settings.EXCAutoAuditEnabled)
                    if (IsDataProcessingAccountNotServiceAccount(taskInfo))
                        auditData.Add(AddNewRunable(new AutoAuditAccountStep(settings, errorHandler)));
                    else
                        Trace.TraceInformation(ADCR_AuditResources.AutoAuditSecureUploadWarning);
                // run every task in the impersonation context
                for (int i = 0; i < auditData.Count; i++)
                {
                    // Copying the element into a local is required: the lambda would otherwise
                    // read auditData[i] after it has been replaced by this wrapper and would call
                    // itself.
                    var act = auditData[i];
                    auditData[i] = delegate
                    {
                        using (ImpersonatorSingleton.Instance.ImpersonateContext())
                        {
                            return act();
                        }
                    };
                }

                Trace.TraceInformation(ADCR_AuditResources.AutoAuditStartCADataCollectingInfo);
                // Threaded results are appended after any entries added for controller enumeration
                // errors.
                _auditStepResults.AddRange(ThreadingManager.RunEachInThread(auditData, -1));
            }
            else
            {
                Trace.TraceInformation(ADCR_AuditResources.AutoAuditNoPoliciesFound);
            }

            #endregion Add content audit data collection task if at least one policy exists

            #endregion Chose the policy based on audit settings and primary domain

            bool foundManualAdjustmentWarning_GPO;
            bool foundManualAdjustmentWarning_AD;
            bool foundManualAdjustmentWarning_EX;

            // Each flag is true when some result holds an unconfigured item whose provider is
            // Common or the named provider, so a Common failure sets all three flags.
            foundManualAdjustmentWarning_GPO = FindAuditStepResult(_auditStepResults, ChangeProviderType.GroupPolicy);
            foundManualAdjustmentWarning_AD = FindAuditStepResult(_auditStepResults, ChangeProviderType.ActiveDirectory);
            foundManualAdjustmentWarning_EX = FindAuditStepResult(_auditStepResults, ChangeProviderType.ExchangeServers);

            // An unconfigured AD item triggers both blocks, so it logs the manual warning for
            // Group Policy, Active Directory and Exchange alike; a GPO-only failure logs just the
            // Group Policy record.
            if (foundManualAdjustmentWarning_GPO || foundManualAdjustmentWarning_AD)
                errorHandler.LogError(new ServiceRecord(ADCR_AuditResourcesUI.AutoAuditManualWarning,
                    settings.DomainName,
                    Status.CriticalFailure,
                    ChangeProviderType.GroupPolicy.ToString()));
            if (foundManualAdjustmentWarning_EX || foundManualAdjustmentWarning_AD)
            {
                errorHandler.LogError(new ServiceRecord(ADCR_AuditResourcesUI.AutoAuditManualWarning,
                    settings.DomainName,
                    Status.CriticalFailure,
                    ChangeProviderType.ActiveDirectory.ToString()));
                errorHandler.LogError(new ServiceRecord(ADCR_AuditResourcesUI.AutoAuditManualWarning,
                    settings.DomainName,
                    Status.CriticalFailure,
                    ChangeProviderType.ExchangeServers.ToString()));
            }
        }
        catch (Exception ex)
        {
            // Any failure outside the per-domain handling logs the error text and a generic
            // manual-adjustment warning under the Common provider.
            errorHandler.LogError(new ServiceRecord(string.Format(ADCR_AuditResourcesUI.AutoAuditError, ex.Message),
                settings.DomainName,
                Status.CriticalFailure,
                ChangeProviderType.Common.ToString()));

            errorHandler.LogError(new ServiceRecord(ADCR_AuditResourcesUI.AutoAuditManualWarning,
                settings.DomainName,
                Status.CriticalFailure,
                ChangeProviderType.Common.ToString()));
            Trace.TraceError("AutoAuditStep.Run(): Error creating Policy: \n{0}", ex.ToString());
        }
    }

    /// <summary>
    /// Determines if provided login and password are not those of a service account.
    /// </summary>
    /// <param name="taskInfo"></param>
    /// <returns></returns>
    private bool IsDataProcessingAccountNotServiceAccount(CTaskInfo taskInfo)
    {
        // True unless the data processing account's user name and password are the service account
        // credentials; RunAudit adds AutoAuditAccountStep only in that case.
        return !AccountHelper.IsServiceAccountCred(
                            taskInfo.DataProcessingAccount.UserName,
                            taskInfo.DataProcessingAccount.Password);
    }

    private string GetAccountLogin()
    {
        return taskInfo.DataProcessingAccount.UserName;
    }

    #endregion IRunable Members

    /// <summary>
    /// Start auditing for one audited domain;
    /// </summary>
    /// <param name="auditData">reference to the complete collection; new tasks will be added</param>
    /// <param name="domain">Audited domain information</param>
    /// <param name="auditingAccountLogin">auditing account login</param>
    private void FeelAuditDataCollection(List<Func<AuditStepResults>> auditData, DomainAuditData domain, string auditingAccountLogin)
    {
        try
        {
            // Runs before the policy check, so controller enumeration errors are recorded and
            // logged even when the domain then fails ThrowIfPolicyMissing.
            AddDCenumErrorMessageList(domain.DomainControllersAuditData);

            ThrowIfPolicyMissing(domain);

            // Tasks need both controller data and a login; a null or empty login leaves this
            // domain without tasks and without any error.
            if (domain.DomainControllersAuditData != null && !string.IsNullOrEmpty(auditingAccountLogin))
            {
                bool mutexCreated;
                // The mutex name is derived from the domain name, so concurrent runs against the
                // same domain share one mutex.
                Mutex mutex = SynchronizationHelper.CreateAllowEveryoneMutex(SynchronizationHelper.CreateGlobalWaitHandleName(BuildMutexName(domain.AuditSettings.DomainName)), out mutexCreated);
                try
                {
                    // Tasks are built only when this call created the mutex; if another holder
                    // already has it, this domain is skipped silently.
                    if (mutexCreated)
                    {
                        auditData.AddRange(FindPoliciesAndBuildTasks(domain.AuditSettings, domain.DomainControllersAuditData, auditingAccountLogin));
                    }

                }
                finally
                {
                    // The mutex is disposed as soon as task building ends, so it covers only the
                    // building phase and not the threaded run.
                    if (mutex != null)
                        mutex.Dispose();
                }

            }
        }
        catch (AuditConfigException ex)
        {
            // Logs the failure against the domain carried by the exception, which for the root
            // domain differs from settings.DomainName; the manual warning still uses the selected
            // domain.
            Trace.TraceError("AutoAuditStep.FeelAuditDataCollection(): Error: {0}\n{1}", ex.Message, ex.GetSourceDomain());

            errorHandler.LogError(new ServiceRecord(string.Format(ADCR_AuditResourcesUI.AutoAuditError, ex.Message),
                                                    ex.GetSourceDomain(),
                                                    Status.CriticalFailure,
                                                    ChangeProviderType.Common.ToString()));

            errorHandler.LogError(new ServiceRecord(ADCR_AuditResourcesUI.AutoAuditManualWarning,
                                                settings.DomainName,
                                                Status.CriticalFailure,
                                                ChangeProviderType.Common.ToString()));
        }
    }

    private void ThrowIfPolicyMissing(DomainAuditData domain)
    {
        // Null controller data is not an error here; FeelAuditDataCollection also skips such a
        // domain.
        if (domain.DomainControllersAuditData == null)
            return;

        if (!AllControllersHavePolicy(domain.DomainControllersAuditData))
            throw new AuditConfigException(ADCR_AuditResourcesUI.AutoAuditDefaultPolicyNotFound,
                domain.AuditSettings.DomainName);
    }

    private bool AllControllersHavePolicy(IEnumerable<DomainControllerAuditData> controllersData)
    {
        // True when no controller lacks a chosen policy file, so an empty sequence also passes.
        return controllersData.FirstOrDefault(a => a.ChosenPolicyFile == null) == null;
    }

    private bool FindAuditStepResult(List<AuditStepResults> listOfResults, ChangeProviderType providerType)
    {
        // Example: results [A: {Configured=true}, B: {Configured=false,
        // ProviderType=ExchangeServers}] give true for ExchangeServers and false for GroupPolicy.
        return listOfResults.Find(a => a.Results.Find(item => !item.Configured && (item.ProviderType == ChangeProviderType.Common || item.ProviderType == providerType)) != null) != null;
    }

    /// <summary>
    /// Process all enumerations issues in domain controllers
    /// </summary>
    /// <param name="data">list of all Domain controllers discovered during the audit process</param>
    private void AddDCenumErrorMessageList(IEnumerable<DomainControllerAuditData> data)
    {
        if (data != null)
            foreach (DomainControllerAuditData dc in data)
            {
                // Controllers with a null or empty error list add nothing.
                if (dc.Errors != null && dc.Errors.Count > 0)
                {
                    // The entry marks this controller as not configured by name, so the failure is
                    // part of the list that FindAuditStepResult scans later.
                    _auditStepResults.Add(new AuditStepResults()
                                          {
                                              Results = new List<SingleAuditStepResult>(1)
                                                        {
                                                            new SingleAuditStepResult()
                                                            {
                                                                Configured = false,
                                                                ServerOrDomainName = dc.DcName
                                                            }
                                                        }
                                          });
                    // Rewrites each message in place with the AutoAuditError format before
                    // logging, so the controller's own error objects keep the wrapped text.
                    dc.Errors.ForEach(a =>
                    a.Message = string.Format(ADCR_AuditResourcesUI.AutoAuditError,a.Message));
                    errorHandler.LogErrors(dc.Errors);
                }
            }
    }

    /// <summary>
    /// Adds one more data collection task;
    /// </summary>
    /// <param name="act">Thread runnable object</param>
    /// <returns>A delegate that returns audit step results and can be invoked to start the task</returns>
    private Func<AuditStepResults> AddNewRunable(Ellavan.ADA.Common.Threading.IThreadRunable<AuditStepResults> act)
    {
        // Returns the bound PerformAction, so the caller can run the step as a plain delegate or
        // wrap it further.
        _ThreadRunnableList.Add(act);
        return act.PerformAction;
    }

    /// <summary>
    /// Finds all policies for current domain;
    /// </summary>
    /// <param name="accountLogin">auditing account login</param>
    /// <returns></returns>
    private IEnumerable<DomainControllerAuditData> FindDomainControllerAuditData(
        string accountLogin)
    {
        // Searches the selected domain's controllers for the policy identified by PolicyGpoGuid.
        return
            FullCollectionConflictFinder.FindConflicts(
                taskInfo.LogonSessionStorageEnabled,
                    settings.DomainName,
                    settings.DomainDN,
                    accountLogin,
                    PolicyGpoGuid, -1);

    }

    /// <summary>
    /// For the root domain conflict finding, some complicated logic is needed
    /// 1. check "process root domain" checbox
    /// 2. check that root domain differs from user-selected domain
    /// 3. if so, find conflicts for root domain, selecting SID and DN from 
    /// the domain user selected
    /// 4. Check if there are any conflicts, add these conflicts and DC names in
    /// the output list
    /// 5. AmaAuditSetting for root domain will be the same as for user-selected
    /// domain
    /// All code is done here purposely to make it 1. visible 2. refactor-able.
    /// 
    /// </summary>
    /// <param name="accountLogin">auditing account login</param>
    /// <param name="rootDomainSettings">Setting for the root domain; auditing user 
    /// credentials and all audit conflict flags are transferred from selected
    /// domain settings</param>
    /// <param name="rootDomainControllerData">computers and policies data for the root
    /// domain</param>
    private void FindAffectedDomanData(string accountLogin, out AutoAuditSettings rootDomainSettings, out IEnumerable<DomainControllerAuditData> rootDomainControllerData)
    {
        rootDomainSettings = null;
        rootDomainControllerData = null;

        if (settings.ProcessRootDomain)
        {
            string rootDomainName = ADChangeSecure.GetRootDomainName(settings.DomainName);

            // Case-insensitive comparison, so names differing only in letter case count as the
            // same domain and no second pass is made.
            if (string.Compare(rootDomainName, settings.DomainName, true) != 0)
            {
                // Root settings reuse the processing account credentials and copy only the two
                // suppression flags; ProcessRootDomain is false so the root domain cannot queue
                // its own root pass.
                rootDomainSettings =
                    new AutoAuditSettings(rootDomainName,
                        taskInfo.DataProcessingAccount.UserName,
                        taskInfo.DataProcessingAccount.Password)


                    {
                        // we require some adjustment to make audit possible
                        AdjustRequired = true,
                        // cannot process root domain second time - 
                        ProcessRootDomain = false,
                        SupressAdjustmentWarnings = settings.SupressAdjustmentWarnings,
                        SupressConflictWarnings = settings.SupressConflictWarnings
                    };


                // The root search passes the selected domain's DN together with the root domain
                // name.
                rootDomainControllerData =
                    FullCollectionConflictFinder.FindConflicts(
                        taskInfo.LogonSessionStorageEnabled,
                        rootDomainName,
                        settings.DomainDN,
                        accountLogin,
                        PolicyGpoGuid, -1);

                Trace.TraceInformation("AutoAuditStep.FindconflictsForRootDomain(). Found conflicts for root domain - OK:");
            }
        }
    }

    /// <summary>
    /// Finds all possible domain controller policies
    /// </summary>
    /// <param name="settings">Settings blob</param>
    /// <param name="domainControllersAuditData">Enumerated domain controllers data</param>
    /// <param name="auditAccountLogin">auditing account login</param>
    /// <returns>A collection of domain controller policy templates</returns>
    private IList<Func<AuditStepResults>> FindPoliciesAndBuildTasks(
        AutoAuditSettings settings,
        IEnumerable<DomainControllerAuditData> domainControllersAuditData,
        string auditAccountLogin)
    {
        var auditTasks = new List<Func<AuditStepResults>>();

        // With null settings or null controller data the method returns an empty list.
        if (settings != null)
            if (domainControllersAuditData != null)
            {
                Trace.TraceInformation("AuditStep.FindAndBuildPoliciesAndTasks(): Checking conflicts in {0}:", settings.DomainName);
                // Only controllers with no conflicts and a chosen policy give a policy, so one
                // task is built per such controller.
                var policies = GetPRecheckedPolicies(domainControllersAuditData, settings.SupressConflictWarnings);

                // now create data collectiontasks for each policy
                if (policies.Count > 0)
                {
                    // The functional level is looked up once per domain and shared by every
                    // policy's step.
                    var domainLevel = Singleton<DomainLevelHelper>.Instance.GetDomainFunctionalLevelSafe(settings.DomainName);
                    foreach (var policy in policies)
                    {
                        var audit = new List<Ellavan.ADA.Common.Threading.IThreadRunable<AuditStepResults>>();
                        audit.Add(new DomainControllerAuditStep2(settings, policy, auditAccountLogin, this.errorHandler));
                        audit.Add(new DomainControllerAuditStep(settings, policy, domainLevel, this.errorHandler));
                        if (taskInfo.LogonSessionStorageEnabled)
                            audit.Add(new AuditLogonEventsStep(settings, policy, errorHandler));
                        // The steps for one policy are grouped into one aggregator task; for
                        // example, two policies with logon session storage enabled give two tasks
                        // of three steps each.
                        auditTasks.Add(AddNewRunable(new AuditStepAggregator(audit)));
                    }
                }
                else
                    if (domainControllersAuditData.Count() > 0)
                        Trace.TraceWarning("AutoAuditStep.FindPoliciesAndBuildTasks(): No suitable policy found!");
            }
        return auditTasks;
    }

    /// <summary>
    /// Gets all pre-checked policies form enumerated controllers without audit conflicts and puts
    /// conflicts in error handler, if there is any need;
    /// </summary>
    /// <param name="cc">Conflictes found</param>
    /// <param name="supressConflictWarnings">write warning ot not</param>
    /// <returns>
    /// An array list of policies
    /// </returns>
    private IList<PolicyDCTemplateFile> GetPRecheckedPolicies(IEnumerable<DomainControllerAuditData> cc, bool supressConflictWarnings)
    {
        var result = new List<PolicyDCTemplateFile>();

        // Conflicts in the auditing and event log groups are logged for every controller before
        // filtering.
        if (!supressConflictWarnings)
        {
            errorHandler.LogErrors(_dataFormatter.FormatConflicts(
                cc,
                ConflictGroups.Auditing | ConflictGroups.EventLog));
        }

        foreach (DomainControllerAuditData item in cc)
        {
            // Example: among controllers A with conflicts, B with no chosen policy and C with
            // neither problem, only C's policy is returned.
            if (item.AuditConflicts.Count != 0)
                continue;
            if (item.ChosenPolicyFile != null)
                result.Add(item.ChosenPolicyFile);
        }
        return result;
    }

    /// <summary>
    /// creates a mutex name.
    /// </summary>
    /// <param name="domainName">current domain name</param>
    /// <returns></returns>
    private string BuildMutexName(string domainName)
    {
        // Example: domain "dom1" gives "AutoAuditdom1"; the name is then passed to
        // CreateGlobalWaitHandleName.
        return "AutoAudit" + domainName;
    }
}

/// <summary>
/// Audit record filter
/// </summary>
internal sealed class UserSubjectFilter : IFilter<Subject>
{
    #region IFilter<Subject> Members

    public bool Filter(Subject subject)
    {
        // Keeps a subject only when it comes from Windows, is not a system subject and its
        // initiator is not a computer account.
        return
            (subject.Source == Ellavan.ADA.AuditDataModel.InformationSource.Windows) &&
            (!(subject.IsSystem() || AccountUtils.IsComputerAccount(subject.Initiator)));
    }

    #endregion
}
