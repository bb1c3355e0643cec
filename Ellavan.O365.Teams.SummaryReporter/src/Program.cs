/*
 * Runs the summary reporter for one monitoring plan as a Changes audit task. Run first takes
 * per-plan cross-process locks while a headline lock is held. If the scheduled-run lock was
 * already taken, the process waits for it and runs as forced. A run that is not forced executes
 * the collect workflow, handles SPO events, writes per-component totals and tells the collector to
 * stop. Then the summary email workflow runs with the resulting code. Its result is merged into
 * the runner's completion code, which Finish reports when it is not Success.
 */
using Ellavan.O365.Teams.AuditRunner;
using Ellavan.O365.Teams.AuditRunner.Workflows;
using Ellavan.O365.Teams.Collector.SPO;
using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.Common.Logging;
using Ellavan.O365.Teams.Common.Logging.HealthLog;
using Ellavan.O365.Teams.Common.Status;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

sealed class TeamsAuditRunner: Ellavan.O365.Teams.AuditRunner.AuditRunner
{
    /// <summary>
    /// Created only after all three locks are taken, so it stays null when Run exits early; Finish
    /// relies on that through its null check.
    /// </summary>
    private StatusUpdater collectionStatus;

    // The status nodes: the reporter's own run, then the nodes each collector of the changes
    // workflow reads (Azure AD item codes, SharePoint Online collector), then the changes
    // collector's.
    private const string statusManagerComponentKey = StatusManager.SummariesStatusNodeName;
    private const string statusManagerGenerationKey = StatusWaiter.AzureADCollectStatusNodeName;
    private const string statusManagerEmailKey = StatusWaiter.SPOCollectStatusNodeName;
    private const string statusManagerCollectorKey = StatusManager.DataCollectStatusNodeName;

    // The state under which the per-item totals are written (the changes collector writes its
    // own under the same name).
    private const string TotalReportStatusKey = "CollectResults";

    /// <summary>
    /// Fixes the task type to Changes; the arguments are passed to the base class unchanged.
    /// </summary>
    public TeamsAuditRunner(string[] args)
        : base(AuditTaskType.Changes, args)
    {
    }

    protected override (bool keepRunning, bool reportLicenseExpired) OnInvalidLicense()
    {
        // A license failure ends the run and flags the license as expired rather than continuing.
        return (keepRunning: false, reportLicenseExpired: true);
    }

    protected override void InitializeRun(CommandLineParser commandLineParameters)
    {
        // no options args
    }

    protected override void Run(CommandLineParser commandLineParameters)
    {
        // Set only when the scheduled lock was already held, which means this run waited for the
        // scheduled process and skips Stage A.
        bool forced = false;

        var planId = plan.PlanId;
        // The headline lock is disposed at the end of this block, so it guards only the
        // acquisition of the three locks below and not the workflows.
        using (var headlineMutex = new ExclusiveAccess("AUDITHEADLINECREATIONMUTEX", planId, cancellationToken, true))
        {
            // Fails if another forced instance holds it, in which case this process exits before
            // touching any status.
            runningForcedMutext = new ExclusiveAccess("1C1D8BDC670A4780A540B9DD923170A3", planId, cancellationToken, false);
            if (!runningForcedMutext.TryLock())
            {
                Logger.Info("Another Instance of SummaryReporter (forced) is Running. Exiting.");
                return;
            }
            // Take the summaries mutex
            runningSummariesMutex = new ExclusiveAccess("33BFCDD37939414C8D3007C00020C0A5", planId, cancellationToken, false);
            if (!runningSummariesMutex.TryLock())
            {
                Logger.Info("Another Instance of SummaryReporter is Running. Exiting.");
                return;
            }
            // Lock here so that the timer for the next run won't fire within
            // the (hopefully) few seconds it takes to run this code.
            runningScheduledMutex = new ExclusiveAccess("99621A2F454244329D29F10B13E07693", planId, cancellationToken, false);
            if (!runningScheduledMutex.TryLock())
            {
                // we want to terminate the schedule launched process
                runningScheduledMutex.Lock();
                forced = true;
            }
        }

        collectionStatus = new StatusUpdater(new StatusManager(configServer, planId, statusManagerComponentKey), cancellationToken);

        // Stage A
        CompletionCode completionCode = CompletionCode.Success;
        // Only a non-forced run collects; a forced run goes straight to Stage B with
        // completionCode still Success.
        if (!forced)
        {
            Dictionary<string, CompletionCode> components = new Dictionary<string, CompletionCode>();

            var generationStatus = new StatusManager(configServer, planId, statusManagerGenerationKey);
            var emailStatus = new StatusManager(configServer, planId, statusManagerEmailKey);
            var collectorStatus = new StatusManager(configServer, planId, statusManagerCollectorKey);

            // The callback adds one entry per reported component; Dictionary.Add throws if the
            // same key is reported twice.
            var workflow = WorkflowHelper.Factory.CreateCollectAndSendToAuditCoreWorkflow(generationStatus, (key, code) =>
            {
                components.Add(key, code);
            }, emailStatus, configurationManager.GetAuditArchiveSettings());


            var results = new WorkflowRunner(plan,
                                             mpWorkingFolder,
                                             workflow,
                                             collectionStatus,
                                             healthLog,
                                             cancellationToken,
                                             forced).Run(false, (context) =>
                                             {
                                                 // Uses the workflow context's health log and
                                                 // creation time rather than the runner's own.
                                                 var healthLog = context.HealthLog;
                                                 // Method to process SPO events (to be executed within the workflow after collection)
                                                 var eventsPath = System.IO.Path.Combine(context.MonitoringPlanWorkingFolder, CommonConfig.BaseSnapshotsDirName, Constants.SPOEventsFolder);
                                                 var spoEventHandler = new SPOEventHandler(healthLog, eventsPath, context.CreationTime);
                                                 spoEventHandler.HandleEvents();
                                             });

            var summaryCompletionCode = results.Item1;
            var summaryComponentStatus = results.Item2;
            // Each component's code is mapped to a completion state and the whole map is written
            // under CollectResults on the generation node.
            generationStatus.WriteStatus(new StatusRecord(TotalReportStatusKey, components.ToDictionary(p => p.Key, p => StatusRecord.GetCompleteStateNoExclusion(p.Value))));

            // Ask the Collector to stop.
            new StatusUpdater(collectorStatus, cancellationToken).Stop(summaryCompletionCode, summaryComponentStatus);
            // Carries the collect result into Stage B, so the summary email reflects how
            // collection ended.
            completionCode = summaryCompletionCode;
        }

        // Stage B (generate, post, email)
        var workflowPost = WorkflowHelper.Factory.CreateSendSummaryEmailWorkflow(plan.Notification, license, completionCode);
        var componentStatusPost = new WorkflowRunner(plan,
                                                     mpWorkingFolder,
                                                     workflowPost,
                                                     collectionStatus,
                                                     healthLog,
                                                     cancellationToken,
                                                     forced).Run(false)
                                                                       .Item1;
        // Bitwise OR merges the email workflow result into the runner-wide completion code,
        // keeping any code already set.
        this.completionCode |= componentStatusPost;
    }

    protected override void Finish()
    {
        // A successful run leaves the status node as the workflows wrote it.
        if (completionCode != CompletionCode.Success)
        {
            // Null when Run returned early because another instance held a lock.
            collectionStatus?.Stop(completionCode);
        }
    }
}
