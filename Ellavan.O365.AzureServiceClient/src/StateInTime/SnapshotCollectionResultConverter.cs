/*
 * Converts a service response node into a WorkflowComponentExecutionResult, returning false with a
 * null result when conversion fails. TryConvert looks for the SnapshotCollectionResult child and
 * has TryConvertSnapshotCollectionResult read its status, description and time. It then attaches
 * service records taken from the sibling ServiceRecords node. Status and SessionTime are required;
 * Description is optional.
 */
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.Auditing.Workflow;
using Ellavan.AuditCore;
using Ellavan.Common.Services.Time;
using Ellavan.CoreTransport.Services;
using System;
using System.Collections.Generic;

namespace Ellavan.O365.AzureServiceClient.StateInTime
{
    public class SnapshotCollectionResultConverter
    {
        private static readonly string NodeName = "SnapshotCollectionResult";

        private static readonly string DescriptionAttributeName = "Description";
        private static readonly string StatusAttributeName = "Status";

        public static bool TryConvert(IACNode resultNode, out WorkflowComponentExecutionResult result)
        {
            IACNode child;
            // Without a SnapshotCollectionResult child, the ServiceRecords node is not examined at
            // all.
            if (!resultNode.ChildrenDict.TryGetValue(NodeName, out child))
            {
                result = null;
                return false;
            }

            if (!TryConvertSnapshotCollectionResult(child, out result))
            {
                result = null;
                return false;
            }
            // A new list is assigned even when no ServiceRecords node exists, so callers get an
            // empty list rather than null.
            result.ServiceRecords = new List<ServiceRecord>();
            IACNode serviceRecordsNode;
            if (resultNode.ChildrenDict.TryGetValue("ServiceRecords", out serviceRecordsNode))
            {
                // Every child of the ServiceRecords node is converted and added, with no filtering
                // by name or content.
                foreach (IACNode srNode in serviceRecordsNode.ChildrenDict.Values)
                {
                    ServiceRecord sr = ServiceRecordNodeConverter.ConvertFromNode(srNode);
                    result.ServiceRecords.Add(sr);
                }
            }
            return true;
        }

        public static bool TryConvertSnapshotCollectionResult(IACNode resultNode, out WorkflowComponentExecutionResult result)
        {
            // A missing Description becomes an empty string and does not cause failure.
            string description = resultNode.GetAttributeString(DescriptionAttributeName, string.Empty);
            IACNodeAttribute statusAttribute = resultNode.CheckAttribute(StatusAttributeName);
            if (statusAttribute == null)
            {
                result = null;
                return false;
            }
            WorkflowComponentStatus status;
            // Parsing ignores case, and Enum.TryParse also accepts a numeric string, even one that
            // matches no defined member.
            if (!Enum.TryParse(statusAttribute.GetString(), true, out status))
            {
                result = null;
                return false;
            }
            // The time is read from the same SessionTime attribute name used in requests, through
            // the shared constant.
            IACNodeAttribute timeAttribute = resultNode.CheckAttribute(CoreTransportMetadataConst.SessionTimeUtcAttributeName);
            if (timeAttribute == null)
            {
                result = null;
                return false;
            }
            DateTime time;
            // A time that is present but not valid ISO 8601 fails the whole conversion, just as a
            // missing one does.
            if (!DateTimeFunctions.TryParceIso8601String(timeAttribute.GetString(), out time))
            {
                result = null;
                return false;
            }
            result = new WorkflowComponentExecutionResult()
            {
                Description = description,
                Status = status,
                Time = time
            };
            return true;
        }
    }

}
