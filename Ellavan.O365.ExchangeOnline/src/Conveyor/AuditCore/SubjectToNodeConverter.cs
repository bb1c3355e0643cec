/*
 * Adds subject data to a change node: the originating server as an attribute, a "who" child with
 * the initiator, and a session child built from network info when any workstation or MAC is known.
 */
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.Auditing.Workflow;
using Ellavan.O365.ExchangeAuditDataModel;

namespace Ellavan.O365.ExchangeOnline.Conveyor.AuditCore
{
    class SubjectToNodeConverter
    {
        /// <summary>
        /// Changes without a subject get no subject attributes or children.
        /// </summary>
        public void InitializeSubjectAttributes(IACNode changeNode, IChange change, ChangeMetadata metadata)
        {
            Subject subject = change.Subject;
            if (subject != null)
            {
                this.InitializeSubjectAttributes(changeNode, subject, metadata);
            }
        }

        private void InitializeSubjectAttributes(IACNode changeNode, Subject subject, ChangeMetadata metadata)
        {
            changeNode.SetAttribute(NodeNames.AttChangeOrigin, subject.OriginatingServer);

            var node = ACNodeFactory.CreateNode();
            node.NodeType = NodeNames.ChangeWho;
            node.Name = NodeNames.ChangeWho;

            string account = subject.Initiator;
            // System subjects are written with an empty account name instead of their initiator.
            if (subject.IsSystem())
                account = string.Empty;
            
            node.SetAttribute(NodeNames.AttChangeWhoName, account);
            // The account id attribute is set only when the metadata carries a non-empty
            // membership account id.
            if (metadata.MembershipAccountId != System.Guid.Empty)
                node.SetAttribute(NodeNames.AttChangeWhoId, metadata.MembershipAccountId);
            
            changeNode.AddChild(node);

            var nodeSession = CreateSubjectSessionNode(subject.NetworkInfo);
            if (nodeSession != null)
                changeNode.AddChild(nodeSession);
        }

        /// <summary>
        /// Collects the non-empty workstation and MAC values and returns null when both lists end
        /// up empty, so no session node is added. For example, one entry with workstation "ws1" and
        /// another with only a MAC give one-element arrays for both attributes. Workstations are
        /// stored under the user IP attribute.
        /// </summary>
        private IACNode CreateSubjectSessionNode(IEnumerable<NetworkInfo> source)
        {
            IACNode node = null;
            List<string> workstations = new List<string>();
            List<string> macs = new List<string>();

            foreach (var networkInfo in source)
            {
                if (string.IsNullOrEmpty(networkInfo.Workstation)==false)
                    workstations.Add(networkInfo.Workstation);
                if (string.IsNullOrEmpty(networkInfo.MAC)==false)
                    macs.Add(networkInfo.MAC);
            }
            if (workstations.Count > 0 || macs.Count > 0)
            {
                node = ACNodeFactory.CreateNode();
                node.NodeType = NodeNames.ChangeWhoSession;
                node.Name = NodeNames.ChangeWhoSessionName;
                if (workstations.Count > 0)
                    node.SetAttribute(NodeNames.AttSubjectUserIp, workstations.ToArray());
                if (macs.Count > 0)
                    node.SetAttribute(NodeNames.AttSubjectUserMac, macs.ToArray());
            }
            return node;
        }
    }
}
