/*
 * Turns a workflow execution result into a node named SnapshotCollection with three string
 * attributes: the description, the status as its enum name and the execution time as an ISO 8601
 * cutoff date.
 */
using System;
using Ellavan.AuditCore;
using Ellavan.Auditing.Workflow;
using Ellavan.Common.Services.Time;

namespace Ellavan.O365.AzureStateInTimeDataProvider.CoreTransport
{
    public class SnapshotCollectionResultConverter
    {
        static readonly string SNAPSHOT_COLLECTION_NODE_NAME = "SnapshotCollection";
        static readonly string SNAPSHOT_COLLECTION_DESCRIPTION_NAME = "Description";
        static readonly string SNAPSHOT_COLLECTION_STATUS_NAME = "Status";

        public IACNode Convert(WorkflowComponentExecutionResult executionResult)
        {
            IACNode result = ACNodeFactory.CreateNode(SNAPSHOT_COLLECTION_NODE_NAME);
            result.SetAttribute(SNAPSHOT_COLLECTION_DESCRIPTION_NAME, executionResult.Description);
            result.SetAttribute(SNAPSHOT_COLLECTION_STATUS_NAME, executionResult.Status.ToString());
            // The cutoff date is the result's own Time, formatted as an ISO 8601 string.
            result.SetAttribute("CutoffDate", DateTimeFunctions.DateTimeToIso8601String(executionResult.Time));
            return result;
        }
    }
}
