/*
 * Adds the audit-change subject's details to an audit node: an originating-server attribute, an
 * initiator child node, and, when any workstation or MAC value exists, a network-info child node.
 * A null subject leaves the node untouched.
 */
using Ellavan.AuditCore;
using Ellavan.O365.AzureAd.Resources;
using Ellavan.O365.AzureAdAuditDataModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.O365.AzureAd
{
    internal class SubjectToNodeConverter
    {
        public void InitializeSubjectAttributes(IACNode node, IAzureAdChange activityRecord, Auditing.Workflow.ChangeMetadata changeMetadata)
        {
            Subject subject = activityRecord.Subject;

            if (subject != null)
                this.AddChildNode(node, subject, changeMetadata);
        }

        private void AddChildNode(IACNode node, Subject subject, Auditing.Workflow.ChangeMetadata changeMetadata)
        {
            string originatingServerValue = subject.OriginatingServer;
            // A null or empty server falls back to a default constant, so the attribute is always
            // set.
            if (string.IsNullOrEmpty(originatingServerValue)) originatingServerValue = Constants.OriginatingServer;
            node.SetAttribute(Constants.O365_AttributeOriginatingServer, originatingServerValue);

            IACNode initiatorNode = ACNodeFactory.CreateNode();
            initiatorNode.NodeType = Constants.ObjectType_Initiator;
            initiatorNode.Name = Constants.ObjectType_Initiator;

            string initiatorName = subject.Initiator;
            // System subjects get an empty initiator name rather than their Initiator text.
            if (subject.IsSystem()) initiatorName = string.Empty;

            initiatorNode.SetAttribute(Constants.O365_AttributeName, initiatorName);

            // The id attribute is added only for a non-empty membership account id.
            if (changeMetadata.MembershipAccountId != Guid.Empty)
            {
                initiatorNode.SetAttribute(Constants.O365_AttributeId, changeMetadata.MembershipAccountId);
            }

            node.AddChild(initiatorNode);

            IACNode networkInfoNode = this.CreateNetworkInfoNode(subject.NetworkInfo);

            if (networkInfoNode != null)
                node.AddChild(networkInfoNode);
        }

        /// <summary>
        /// Returns null when no entry has a workstation or MAC, and the caller then adds no child.
        /// </summary>
        private IACNode CreateNetworkInfoNode(IEnumerable<NetworkInfo> netInfos)
        {
            IACNode netInfoNode = null;
            List<string> workstations = new List<string>();
            List<string> macs = new List<string>();

            // Example: one entry with workstation "WS1" and no MAC, plus one with only a MAC, give
            // a node with a one-item workstation array and a one-item MAC array; empty strings are
            // skipped.
            foreach (var info in netInfos)
            {
                if (!string.IsNullOrEmpty(info.Workstation))
                    workstations.Add(info.Workstation);

                if (!string.IsNullOrEmpty(info.MAC))
                    macs.Add(info.MAC);
            }

            if (workstations.Count > 0 || macs.Count > 0)
            {
                netInfoNode = ACNodeFactory.CreateNode();
                netInfoNode.NodeType = Constants.ObjectType_NetworkInfo;
                netInfoNode.Name = Constants.ObjectType_NetworkInfo;

                if (workstations.Count > 0)
                    netInfoNode.SetAttribute(Constants.AttributeUtils.BuildSupportAttributeName(Constants.Workstation), workstations.ToArray());

                if (macs.Count > 0)
                    netInfoNode.SetAttribute(Constants.AttributeUtils.BuildSupportAttributeName(Constants.MAC), macs.ToArray());
            }

            return netInfoNode;
        }
    }
}
