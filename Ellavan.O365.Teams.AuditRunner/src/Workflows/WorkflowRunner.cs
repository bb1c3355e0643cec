using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ellavan.O365.Teams.Common;
using Ellavan.O365.Teams.Common.Configuration.Model;
using Ellavan.O365.Teams.Common.Logging;
using Ellavan.O365.Teams.Common.Logging.HealthLog;
using Ellavan.O365.Teams.Common.Status;

namespace Ellavan.O365.Teams.AuditRunner.Workflows
{
    /// <summary>
    /// Runs a workflow for a monitoring plan: a single-item workflow once per scope item, an
    /// all-items workflow once for the plan. Each item's failure is reported and kept as that
    /// item's code; the run goes on with the next item. Cancellation stops the run.
    /// </summary>
    public class WorkflowRunner
    {
        private readonly MonitoringPlan plan;
        private readonly string mpWorkingFolder;
        private readonly IWorkflow workflow;
        private readonly StatusUpdater statusUpdater;
        private readonly IHealthLog healthLog;
        private readonly CancellationToken cancellationToken;
        private readonly bool isForcedRun;

        public WorkflowRunner(MonitoringPlan plan, string mpWorkingFolder, IWorkflow workflow, StatusUpdater statusUpdater,
            IHealthLog healthLog, CancellationToken cancellationToken, bool isForcedRun)
        {
            this.plan = plan;
            this.mpWorkingFolder = mpWorkingFolder;
            this.workflow = workflow;
            this.statusUpdater = statusUpdater;
            this.healthLog = healthLog;
            this.cancellationToken = cancellationToken;
            this.isForcedRun = isForcedRun;
        }

        /// <summary>
        /// Runs the workflow and returns the plan's code (the items' codes OR-ed) with each item's
        /// code. <paramref name="onFinished"/> runs after the workflow, with the plan's context.
        /// </summary>
        public (CompletionCode completionCode, IDictionary<string, CompletionCode> itemStatuses) Run(bool isSitDisabled,
            Action<CollectorContext> onFinished = null)
        {
            var itemStatuses = new Dictionary<string, CompletionCode>();
            CompletionCode completionCode = default;
            DateTime creationTime = DateTime.UtcNow;

            statusUpdater?.Start(isForcedRun ? UpdateStatusMode.Always : UpdateStatusMode.IfActive);

            if (workflow is ISingleItemWorkflow singleItemWorkflow)
            {
                foreach (ScopeItem item in plan.ScopeItems)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var context = Fill(new SingleItemCollectorContext(item), creationTime, isSitDisabled);
                    CompletionCode itemCode = RunSafely(() => singleItemWorkflow.Run(context));
                    itemStatuses[item.ItemId] = itemCode;
                    completionCode |= itemCode;
                    statusUpdater?.NotifyIsAlive();
                }
            }

            var allItemsContext = Fill(new AllItemsCollectorContext(plan.ScopeItems), creationTime, isSitDisabled);
            if (workflow is IAllItemsWorkflow allItemsWorkflow)
            {
                cancellationToken.ThrowIfCancellationRequested();
                completionCode = RunSafely(() => allItemsWorkflow.Run(allItemsContext));
                plan.ScopeItems.ToList().ForEach(item => itemStatuses[item.ItemId] = completionCode);
            }

            if (workflow.StoreCompletionResult)
            {
                WorkflowHelper.ResultsKeeper.SetCompletionResult(mpWorkingFolder, completionCode);
            }

            onFinished?.Invoke(allItemsContext);
            Logger.Info($"Workflow {workflow.GetType().Name} finished with code {completionCode}");
            return (completionCode, itemStatuses);
        }

        private CompletionCode RunSafely(Func<CompletionCode> run)
        {
            try
            {
                return run();
            }
            catch (HandledTeamsCollectorException ex)
            {
                // Already written to the health log.
                return ex.ToCompletionCode();
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (TeamsCollectorException ex)
            {
                WorkflowHelper.NotifyCommonError(ex, Events.CommonErrorEvent, healthLog);
                return CompletionCode.Error;
            }
            catch (Exception ex)
            {
                WorkflowHelper.NotifyUnexpectedError(ex, Events.CommonErrorEvent, healthLog);
                return CompletionCode.Error;
            }
        }

        private T Fill<T>(T context, DateTime creationTime, bool isSitDisabled) where T : CollectorContext
        {
            context.CreationTime = creationTime;
            context.IsForcedRun = isForcedRun;
            context.IsSitEnabled = !isSitDisabled;
            context.MonitoringPlanId = plan.PlanId;
            context.MonitoringPlanName = plan.Name;
            context.MonitoringPlanWorkingFolder = mpWorkingFolder;
            context.StatusUpdater = statusUpdater;
            context.HealthLog = healthLog;
            context.CancellationToken = cancellationToken;
            context.LoggerNameAppendix = WorkflowHelper.LoggerNameAppendix(workflow.AuditTaskType);
            return context;
        }
    }
}
