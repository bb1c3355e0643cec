/*
 * Runs one SIT collection pass for a monitoring plan and then uploads the result. Command-line
 * switches narrow collection to the AzureAD or SPO collector set and pick the status node that
 * reports progress. After taking a plan lock, it stops early when the scope changed but no scope
 * item did. Otherwise it runs a collect workflow through WorkflowRunner, with a callback that
 * processes SharePoint Online event logs. Unless a disabled-SIT rule ends the run, it then takes
 * an upload lock and runs the uploader workflow, reporting that outcome on its own status node.
 */
using System.Linq;
using System.IO;

using Ellavan.O365.Teams.AuditRunner;
using Ellavan.O365.Teams.AuditRunner.Workflows;
using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.Common.Logging;
using Ellavan.O365.Teams.Common.Logging.HealthLog;
using Ellavan.O365.Teams.Common.Status;
using Ellavan.O365.Teams.Collector.SPO;
using Ellavan.O365.Teams.Common.Configuration;
using Ellavan.O365.Teams.Common.Configuration.Model;

internal sealed class SitCollectionRunner : SitAuditRunner
{
    /// <summary>
    /// Names the two extra switches this runner declares for partial runs.
    /// </summary>
    protected override string[] AdditionalParametes()
    {
        return new[]
        {
            ParamNames.JustUploadDataPart1,
            ParamNames.JustUploadDataPart2
        };
    }

    protected override void Run(CommandLineParser parser)
    {
        var scopeChanged = parser.ScopeChanged;
        var justUploadDataPart1 = parser.HasParameter(ParamNames.JustUploadDataPart1);
        var justUploadDataPart2 = parser.HasParameter(ParamNames.JustUploadDataPart2);

        // Part 1 wins when both switches are given, so passing both collects AzureAD only; passing
        // neither collects every set.
        var collectors = justUploadDataPart1 ? WorkflowHelper.COLLECTORS_SET.AzureAD :
                         justUploadDataPart2 ? WorkflowHelper.COLLECTORS_SET.SPO :
                         WorkflowHelper.COLLECTORS_SET.All;

        var planId = plan.PlanId;
        // When the lock is not obtained, the run ends quietly with no status or log output.
        if (!TryLockSitMutex(planId, scopeChanged, collectors))
            return;

        var itemChangedDetector = ItemChangedDetector.Setup(mpWorkingFolder, plan.ScopeItems);
        // Applies only when the scope changed: if the detector reports no change for any scope
        // item, there is nothing to collect. With an unchanged scope the run always continues.
        if (scopeChanged && !plan.ScopeItems.Any(s => itemChangedDetector.HasChanged(s.ItemId)))
        {
            Logger.Info(ExitCode.THERE_NO_DATA_TO_PROCESS_IN_SELECTED_PERIOD);
            return;
        }

        // Each partial run reports to its own node, so part 1, part 2 and a full run do not
        // overwrite one another's status.
        taskStatusUpdater =
            new StatusUpdater(
                new StatusManager(
                    configServer,
                    planId,
                    justUploadDataPart1 ? StatusManager.SitAzureADStatusNodeName :
                    justUploadDataPart2 ? StatusManager.SitSPOStatusNodeName :
                    StatusManager.SitStatusNodeName),
                cancellationToken);

        // The license-counter workflow is used only when SIT is disabled and AzureAD is in the
        // set; a disabled-SIT run limited to SPO still gets the normal collect workflow.
        var collectWorkflow =
            IsSitDisabled() && collectors.HasFlag(WorkflowHelper.COLLECTORS_SET.AzureAD)
                ? WorkflowHelper.Factory.CreateCollectSitForLicenseCountersWorkflow(itemChangedDetector, collectors)
                : WorkflowHelper.Factory.CreateCollectSitWorkflow(itemChangedDetector, collectors);
        
        (completionCode, itemStatuses) = new WorkflowRunner(plan,
                                              mpWorkingFolder,
                                              collectWorkflow,
                                              taskStatusUpdater,
                                              healthLog,
                                              cancellationToken,
                                              scopeChanged)
                                              .Run(
                                                   IsSitDisabled(),
                                                   context =>
                                                   {
                                                       // SPO events are handled only for an enabled SIT run
                                                       // that includes SPO. When the scope changed, the
                                                       // handler also receives the context's creation time.
                                                       if (!IsSitDisabled() && collectors.HasFlag(WorkflowHelper.COLLECTORS_SET.SPO))
                                                       {
                                                           var spoLogFolder = Path.Combine(context.MonitoringPlanWorkingFolder, "SIT", "Storage", "SharePoint Online");

                                                           (scopeChanged
                                                               ? new SPOEventHandler(context.HealthLog, spoLogFolder, context.CreationTime)
                                                               : new SPOEventHandler(context.HealthLog, spoLogFolder))
                                                                .HandleEvents();
                                                       }
                                                   }
                                                   );
        // With SIT disabled, the upload still runs unless the plan has SIT off or reporting off.
        if (IsSitDisabled())
        {
            if (!plan.SITEnabled)
            {
                Logger.Info(ExitCode.LICENSE_COUNTERS_COLLECTED);
                return;
            }
            if (!plan.ReportSettings.Enabled)
            {
                Logger.Info(ExitCode.UPLOAD_ONLY_REPORT_DATA_NOT_NEEDED);
                return;
            }
        }

        // The upload step runs under a separate lock from collection.
        LockSitUploadMutex(plan.PlanId);

        // Replaces the shared health log so upload events go to a SIT writer for this plan.
        healthLog = new EventLogWriter(AuditTaskType.Sit, plan.Name);

        var uploaderWorkflow = WorkflowHelper.Factory.CreateSitUploaderWorkflow(configServer, plan);
        // The upload pass always receives false for the flag that the collection pass took from
        // IsSitDisabled().
        var (uploadCompletionCode, uploadItemStatuses) = new WorkflowRunner(plan,
                                             mpWorkingFolder,
                                             uploaderWorkflow,
                                             taskStatusUpdater,
                                             healthLog,
                                             cancellationToken,
                                             scopeChanged)
                                             .Run(false);
        // A separate updater reports the upload outcome on the upload node, apart from the
        // collection node.
        var taskStatusUpdater2 =
            new StatusUpdater(
                new StatusManager(
                    configServer,
                    planId,
                    StatusManager.SitUploadStatusNodeName),
                cancellationToken);
        taskStatusUpdater2.Stop(uploadCompletionCode, uploadItemStatuses);
    }
}
