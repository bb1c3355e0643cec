/*
 * Adds the "who" part of a change to a root audit node. InitializeSubjectAttributes does nothing
 * when the change has no Subject. Otherwise it writes OriginatingServer on the root and adds a Who
 * child holding the initiator's account name. It then adds a NetworkAction child only when the
 * subject's network info yields at least one workstation or MAC address.
 */
using System.Collections.Generic;
using System.Linq;

using Ellavan.AuditCore;
using Ellavan.AuditCore.Common;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.AuditCoreHelpers.Constants;
using Ellavan.Auditing.Workflow;
using Ellavan.O365.ExchangeAuditDataModel;

namespace Ellavan.O365.MailboxAudit.NodeConverters
{
    internal class SubjectToNodeConverter 
    {
        public void InitializeSubjectAttributes(IACNode node, IChange change, ChangeMetadata changeMetadata)
        {

            var changeSubject = change.Subject;
            if (changeSubject != null)
            {
                InitializeActionAttributes(node, changeSubject, changeMetadata);
            }
        }

        private void InitializeActionAttributes(IACNode rootNode, Subject changeSubject, ChangeMetadata changeMetadata)
        {
            //Add client server
            rootNode.SetAttribute(FieldNames.OriginatingServer, changeSubject.OriginatingServer);

            var subjectRootNode = ACNodeFactory.CreateNode();
            subjectRootNode.NodeType = NodeTypeNames.Who;
            subjectRootNode.Name = NodeTypeNames.Who;

            var initiator = changeSubject.Initiator;

            // System subjects are recorded with an empty account name instead of their initiator
            // text.
            if (changeSubject.IsSystem())
            {
                //W/o windows user from computer
                initiator = string.Empty;
            }

            subjectRootNode.SetAttribute(FieldNames.AccountName, initiator);

            rootNode.AddChild(subjectRootNode);

            var networkCharacteristicNode = CreateSubjectNetworkCharacteristicNode(changeSubject.NetworkInfo);

            if (networkCharacteristicNode != null)
            {
                rootNode.AddChild(networkCharacteristicNode);
            }
        }
        /// <summary>
        /// Gathers non-empty workstation and MAC values across all entries and stores each group as
        /// an array attribute. It returns null when both groups are empty, and the caller then adds
        /// no node. NetworkInfo must be non-null to enumerate.
        /// </summary>
        private IACNode CreateSubjectNetworkCharacteristicNode(IEnumerable<NetworkInfo> subjectNetworkInfoCollection)
        {
            IACNode result = null;

            var workstations = new List<string>();
            var macAddresses = new List<string>();
            foreach (var networkInfo in subjectNetworkInfoCollection)
            {
                if (!string.IsNullOrEmpty(networkInfo.Workstation))
                {
                    workstations.Add(networkInfo.Workstation);
                }
                if (!string.IsNullOrEmpty(networkInfo.MAC))
                {
                    macAddresses.Add(networkInfo.MAC);
                }
            }

            if (workstations.Count > 0 || macAddresses.Count > 0)
            {
                result = ACNodeFactory.CreateNode();
                result.NodeType = NodeTypeNames.NetworkAction;
                result.Name = NodeTypeNames.NetworkAction;

                if (workstations.Count > 0)
                {
                    result.SetAttribute(FieldNames.NetworkParametersWorkstation, workstations.ToArray());
                }
                if (macAddresses.Count > 0)
                {
                    result.SetAttribute(FieldNames.NetworkParametersMacAddress, macAddresses.ToArray());
                }
            }

            return result;
        }


    }
}
