/*
 * Translates a workflow status into the mail notification's collection state and into the logger's
 * record status.
 */
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Common.Reporting.MailNotification.Common;
using System;


namespace Ellavan.Auditing.Workflow
{
    public class WorkflowStatusConverter
    {
        /// <summary>
        /// Partial completion still counts as success here. RunInProgress, Interrupted and unlisted
        /// values throw, while aliases such as Error fall into the Failed case.
        /// </summary>
        public static CollectionState GetCollectionState(WorkflowComponentStatus workflowStatus)
        {
            switch (workflowStatus)
            {
                case WorkflowComponentStatus.Completed:
                    return CollectionState.Success;
                case WorkflowComponentStatus.CompletedPartially:
                    return CollectionState.Success;
                case WorkflowComponentStatus.Failed:
                    return CollectionState.Failed;
                default:
                    throw new ArgumentOutOfRangeException(nameof(workflowStatus), workflowStatus, null);
            }
        }

        /// <summary>
        /// Unlike the collection state, partial completion keeps its distinction here as a warning;
        /// for example, Warning, an alias of CompletedPartially, gives Status.Warning.
        /// </summary>
        public static Status GetLoggerStatus(WorkflowComponentStatus workflowStatus)
        {
            switch (workflowStatus)
            {
                case WorkflowComponentStatus.Completed:
                    return Status.Success;
                case WorkflowComponentStatus.CompletedPartially:
                    return Status.Warning;
                case WorkflowComponentStatus.Failed:
                    return Status.Error;
                default:
                    throw new ArgumentOutOfRangeException(nameof(workflowStatus), workflowStatus, null);
            }
        }
    }
}
