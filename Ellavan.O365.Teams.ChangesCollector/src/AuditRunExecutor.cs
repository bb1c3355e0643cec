/*
 * Runs one changes-collection pass for a monitoring plan, started either on schedule or by force.
 * Run first takes named per-plan locks across processes. It then may run the collect-and-send
 * workflow, followed by a summary-email workflow. The completion code and item statuses that Run
 * sets are read again by Finish. Finish also stops the plan status updater that Run created, and
 * logs the combined outcome for forced runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.Common.Status;
using Ellavan.O365.Teams.Common.Utils;
using Ellavan.O365.Teams.Common.Logging;
using HealthLog = Ellavan.O365.Teams.Common.Logging.HealthLog;
using Ellavan.O365.Teams.AuditRunner;
using Ellavan.O365.Teams.AuditRunner.Workflows;
using SPOEventHandler = Ellavan.O365.Teams.Collector.SPO.SPOEventHandler;
using System.IO;

namespace Ellavan.O365.Teams.ChangesCollector
{
    #region QteamsCollector
    internal sealed class AuditRunExecutor : AuditRunner.AuditRunner
    {
        private bool forced;
        private bool scopeChanged;
        /// <summary>
        /// Created in Run after the locks are settled; stays null if Run returns at a lock check,
        /// which Finish allows for.
        /// </summary>
        private Common.Status.StatusUpdater planStatusUpdater;

        public AuditRunExecutor(string[] args)
            : base(AuditTaskType.Changes, args)
        {
        }

        /// <summary>
        /// Both tuple values are the forced flag, so an unforced run gets (false, false) and a
        /// forced or scope-changed run gets (true, true).
        /// </summary>
        protected override (bool, bool) OnInvalidLicense()
        {
            return (this.forced, this.forced);
        }

        protected override void InitializeRun(CommandLineParser parser)
        {
            this.scopeChanged = parser.ScopeChanged;
            // A scope change always counts as a forced run, even without the forced switch.
            this.forced = parser.Forced || this.scopeChanged;
        }
        protected override void Run(CommandLineParser parser)
        {
            var collectChanges = true;
            var sendSummary = false;
            var planId = plan.PlanId;

            // Locking part
            // ReSharper disable once UnusedVariable
            using (var initMutex = new ExclusiveAccess(
                       "Global\\" +
                       "30f7bc43-d14d-4d11-9f94-4fd488171733", // FIXED! Do NOT change !!!
                       planId,
                       cancellationToken, true))
            {
                // The outer lock is released when this block ends, so it only orders lock setup
                // between starts for the same plan. The locks stored in fields are not released
                // here. Any run exits if a forced run already holds this lock. An unforced run
                // releases it right after checking.
                this.runningForcedMutext = new ExclusiveAccess(
                    @"Global\30f7bc43-d14d-4d11-9f95-4fd488171733", planId, cancellationToken, false);
                if (!this.runningForcedMutext.TryLock())
                {
                    Logger.Info(@"Changes collection started by force. Exiting (another Changes collection in progress)...");
                    return;
                }

                if (!this.forced)
                    this.runningForcedMutext.Dispose();

                this.runningScheduledMutex = new ExclusiveAccess(
                    @"Global\7e199c86-749d-46bb-8b47-9bdb1367a1c4", planId, cancellationToken, false);
                // If another run holds this lock, an unforced run exits. A forced run waits for
                // the lock and then collects again only when the scope changed; otherwise it only
                // sends the summary.
                if (!this.runningScheduledMutex.TryLock())
                {
                    if (this.forced)
                    {
                        this.runningScheduledMutex.Lock();
                        collectChanges = scopeChanged;
                    }
                    else
                    {
                        Logger.Info(@"Previous Changes collection still in progress. Exiting...");
                        return;
                    }
                }
                // Only forced runs send a summary, and they take the summaries lock before the
                // setup block ends.
                sendSummary = this.forced;
                if (sendSummary)
                {
                    this.runningSummariesMutex = new ExclusiveAccess(
                        @"Global\4f179c84-709c-4d93-ae61-4fd498b71710", planId, cancellationToken, false);
                    this.runningSummariesMutex.Lock();
                }
            }

            var planStatusManager = new StatusManager(this.configServer, planId, @"PlanStatus");
            this.planStatusUpdater = new Common.Status.StatusUpdater(planStatusManager, this.cancellationToken);

            // Changes collection part
            if (collectChanges)
            {
                // Filled by the workflow callback with one entry per item name; Add throws if the
                // same name is reported twice.
                Dictionary<string, CompletionCode> completionCodes;
                // Небольшое разгребание волосьев на входе для командлайн вызовов
                if (this.forced && !Debugger.IsAttached)
                {
                    // This pause is taken only by forced runs and is skipped under a debugger.
                    Thread.Sleep(TimeSpan.FromSeconds(5));
                }

                // this item statuses
                completionCodes = new Dictionary<string, CompletionCode>();

                var collectStatusManager = new StatusManager(this.configServer, planId, @"Collect");
                var serverStatusManager = new StatusManager(this.configServer, planId, @"Server");
                var collectAndSendToAuditCoreWorkflow = WorkflowHelper.Factory.CreateCollectAndSendToAuditCoreWorkflow(
                    collectStatusManager,
                    (itemName, itemCompletionCode) =>
                    {
                        completionCodes.Add(itemName, itemCompletionCode);
                    },
                    serverStatusManager,
                    this.configurationManager.GetAuditArchiveSettings());
                // Find data
                var runWorkflowResult = new WorkflowRunner(this.plan, this.mpWorkingFolder, collectAndSendToAuditCoreWorkflow, this.planStatusUpdater, this.healthLog, this.cancellationToken, this.forced).Run(false, this.HandleSharePointEvents);
                // Item1 is the overall code that the summary and Finish use; Item2 holds the
                // per-item statuses that Finish passes to the plan status.
                this.completionCode = runWorkflowResult.Item1;
                this.itemStatuses = runWorkflowResult.Item2;

                // Stores each reported item under CollectResults, with its code turned into a
                // complete state.
                collectStatusManager.WriteStatus(new StatusRecord(
                    "CollectResults",
                    completionCodes.ToDictionary(
                        tKeypair => tKeypair.Key,
                        tKeypair => StatusRecord.GetCompleteStateNoExclusion(tKeypair.Value)
                    )
                ));

            }

            // Send summary and save status in DB part
            if (sendSummary)
            {
                // A cancelled run stops here, before any summary is sent.
                this.cancellationToken.ThrowIfCancellationRequested();

                // When collection was skipped, completionCode has not been set by this run.
                var sendSummaryEmailWorkflow = WorkflowHelper.Factory.CreateSendSummaryEmailWorkflow(
                    this.plan.Notification, this.license, this.completionCode);

                var summaryCompletionCode = new WorkflowRunner(this.plan, this.mpWorkingFolder, sendSummaryEmailWorkflow, this.planStatusUpdater, this.healthLog, this.cancellationToken, this.forced).Run(false, null).Item1;

                // The summary result goes to its own PlanStatus/Summary entry, apart from the plan
                // status that Finish stops.
                var statusUpd = new Common.Status.StatusUpdater(new StatusManager(this.configServer, planId, @"PlanStatus/Summary"), this.cancellationToken);
                statusUpd.Stop(summaryCompletionCode);
            }
        }

        protected override void Finish()
        {
            if (this.forced && this.healthLog != null)
            {
                // Codes are flags combined with OR, and Error is tested first. So Warning | Error
                // logs the errors event, and a result with neither flag logs nothing.
                var collectResult = this.completionCode | CommonUtil.GetCollectResult(this.healthLog);
                if ((collectResult & CompletionCode.Error) == CompletionCode.Error)
                    this.healthLog.WriteEvent(HealthLog.Events.TaskCompletedWithErrorsEvent());
                else if ((collectResult & CompletionCode.Warning) == CompletionCode.Warning)
                    this.healthLog.WriteEvent(HealthLog.Events.TaskCompletedWithWarningsEvent());
            }

            // When the collection never ran, the code stays None and the plan status is left
            // unchanged.
            if (this.completionCode != CompletionCode.None)
            {
                // The updater is null when Run returned at a lock check before creating it.
                this.planStatusUpdater?.Stop(this.completionCode, this.itemStatuses);
            }
        }

        #region SharePoint specific

        private void HandleSharePointEvents(CollectorContext context)
        {
            // This method is passed to the collection workflow runner as its SharePoint event
            // callback, with events cached under the plan's working folder.
            var eventsCacheFolder = Path.Combine(context.MonitoringPlanWorkingFolder, "Cache", "LastChangesSPO", "Events");

            // Forced runs pass the context creation time, and scheduled runs pass null.
            new SPOEventHandler(context.HealthLog, eventsCacheFolder, this.forced ? (DateTime?)context.CreationTime : null).HandleEvents();
        }

        #endregion
    }
    #endregion
}
