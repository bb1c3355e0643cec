/*
 * Copies the primary subject of an audit change onto an audit node. The node gets the originating
 * server as an attribute, a subject-info child and, when any network data exists, a network-info
 * child. The public entry point picks the primary subject through SubjectHelper. The private
 * overload builds the children, and GetNetworkInfoNode folds all network items into one node or
 * returns null.
 */
using System;
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;
using Ellavan.AuditCore;

namespace Ellavan.ADA.Common.NodeHelpers
{
    public class SubjectToNodeConverter
    {
        public void InitializeSubjectAttributes(IACNode node, IChange change, ChangeMetadata metadata)
        {
            var naubjectInfo = SubjectHelper.GetPrimarySubject(change);
            // A change with no primary subject leaves the node unchanged.
            if (naubjectInfo != null) { InitializeSubjectAttributes(node, naubjectInfo, metadata);}
        }
        
        private void InitializeSubjectAttributes(IACNode node,
                                                Subject subjectInfo,
                                                ChangeMetadata metadata)
        {
            node.SetAttribute(ADAAttribute.OriginatingServer,
                              subjectInfo.OriginatingServer);

            IACNode subjectDetailNode = ACNodeFactory.CreateNode();
            subjectDetailNode.NodeType = ADAAttribute.SubjectInfo;
            subjectDetailNode.Name = ADAAttribute.SubjectInfo;
            var subjectInitiator = subjectInfo.Initiator;
            // System subjects are recorded with an empty initiator instead of their own initiator
            // value.
            if (subjectInfo.IsSystem()) subjectInitiator = string.Empty;
            subjectDetailNode.SetAttribute(ADAAttribute.SubjectInitiator, subjectInitiator);
            // An empty Guid means there is no membership account, so the attribute is left off the
            // subject node.
            if (metadata.MembershipAccountId != Guid.Empty)
            {
                subjectDetailNode.SetAttribute(ADAAttribute.MembershipAccountId, metadata.MembershipAccountId);
            }
            node.AddChild(subjectDetailNode);

            var networkInfoNode = GetNetworkInfoNode(subjectInfo.NetworkInfo);
            if (networkInfoNode != null)
            {
                node.AddChild(networkInfoNode);
            }
        }

        /// <summary>
        /// Gathers every non-empty workstation and MAC across all items into two arrays. For
        /// example, items (WS1, no MAC) and (no workstation, a MAC) give Workstation [WS1] and MAC
        /// [that MAC]. Returns null when both lists are empty, which tells the caller to add no
        /// child.
        /// </summary>
        private IACNode GetNetworkInfoNode(IEnumerable<NetworkInfo> networkItems)
        {
            IACNode networkDetailNode = null;

            List<string> workstations = new List<string>();
            List<string> macAddresses = new List<string>();

            foreach (var networkItem in networkItems)
            {
                if (!string.IsNullOrEmpty(networkItem.Workstation)) workstations.Add(networkItem.Workstation);
                if (!string.IsNullOrEmpty(networkItem.MAC)) macAddresses.Add(networkItem.MAC);
            }
            
            if (workstations.Count > 0 || macAddresses.Count > 0)
            {
                networkDetailNode = ACNodeFactory.CreateNode();
                networkDetailNode.NodeType = ADAAttribute.NetworkInfo;
                networkDetailNode.Name = ADAAttribute.NetworkInfo;

                if (workstations.Count > 0)
                {
                    networkDetailNode.SetAttribute(ADAAttribute.Workstation, workstations.ToArray());
                }
                
                if (macAddresses.Count > 0)
                {
                    networkDetailNode.SetAttribute(ADAAttribute.MAC, macAddresses.ToArray());
                }
            }

            return networkDetailNode;
        }
    }
}
