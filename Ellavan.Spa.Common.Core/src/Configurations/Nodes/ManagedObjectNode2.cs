/*
 * Offers the same managed-object accessors as the path-based ManagedObjectNode, but works on an
 * already retrieved node and navigates relative to it. Children are looked up by name on the held
 * node, and the root is reached by climbing two parents, matching the Root/ManagedObjects/<name>
 * layout. The ownsNode flag decides whether disposing this object also disposes the held node, so
 * a caller can lend a node without giving it up.
 */
using System;

using Ellavan.AuditCore;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;

using static Ellavan.Spa.Common.Core.NodeExtensions;


namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    // This is managed object node that represents single node in a tree.
    public class ManagedObjectNode2 : IManagedObjectNode
    {
        private readonly string managedObjectName;
        private readonly IACNode source;
        private readonly bool ownsNode;

        public ManagedObjectNode2(IACNode source, string managedObjectName, bool ownsNode)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            this.source = source;
            this.managedObjectName = managedObjectName;
            this.ownsNode = ownsNode;
        }

        public ManagedObjectNode2(IACNode source, bool ownsNode)
        {
            if (source == null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            this.source = source;
            // Takes the managed object name from the node itself, so the name always matches the
            // held node's name.
            this.managedObjectName = source.Name;
            this.ownsNode = ownsNode;
        }

        public IACNode GetNode()
        {
            // Returns a shallow copy rather than the held node, so callers do not receive the
            // object this class may dispose.
            var result = this.Source.ShallowCopy();
            return result;
        }


        public IACNode GetCollectorNode(string auditSystemId)
        {
            // Looks up AuditedSystems with the audit system id as the next name, the same layout
            // GetCollectorPath builds in ManagedObjectNode. The false flag is the one
            // ManagedObjectsDataCollectionStatus sets to true when it wants the child created.
            var result = this.Source.GetChildByName(Configurations.Interfaces.Nodes.AuditedSystems.Name, new[] { auditSystemId }, false);
            return result;
        }

        public IACNode GetRootNode()
        {
            // Climbs two levels: from the managed object node up to ManagedObjects, then up to
            // Root.
            var result = this.Source.GetParent(2u);
            return result;
        }

        public CredentialsType GetCredentialsType()
        {
            // Unlike the path-based variant, no node is fetched or disposed here. The attribute is
            // read straight from the held node, and Account is returned when it is absent.
            var credentialsTypeAttribute = Source.CheckAttribute(Configurations.Interfaces.Nodes.AuditedSystems.CollectorNode.ScopeItems.Item.CredentialsTypeAttribute);
            if (credentialsTypeAttribute == null)
            {
                return CredentialsType.Account;
            }

            var credentialsType = (CredentialsType)credentialsTypeAttribute.GetInt32();

            return credentialsType;
        }

        public IACNode GetAccountInfoNode()
        {
            var result = this.Source.GetChildByName(Configurations.Interfaces.Nodes.AccountInfo.GetDefault().Name);
            return result;
        }

        public IACNode GetAppAccountInfoNode()
        {
            var result = this.Source.GetChildByName(Configurations.Interfaces.Nodes.AppAccountInfo.GetDefault().Name);
            return result;
        }

        public IACNode GetCommonSettingsNode()
        {
            // The root is used only for this lookup and is disposed afterwards; only the
            // CommonSettings child is returned.
            using (var rootNode = this.GetRootNode())
            {
                var result = rootNode.GetChildByName(Configurations.Interfaces.Nodes.Root.CommonSettings.Name);
                return result;
            }
        }

        public IACNode GetEmailsNode()
        {
            // Uses CheckChildByName where the other getters use GetChildByName, so emails is
            // handled as an optional child, as in ManagedObjectNode.
            var result = this.Source.CheckChildByName(Configurations.Interfaces.Nodes.ManagedObjects.Item.Emails.Name);
            return result;
        }

        public IACNode GetSummaryNotificationNode()
        {
            var result = this.Source.GetChildByName(Configurations.Interfaces.Nodes.ManagedObjects.Item.SummaryNotification.Name);
            return result;
        }

        public IACNode GetReportingSettingsNode()
        {
            var result = this.Source.GetChildByName(Configurations.Interfaces.Nodes.ManagedObjects.Item.ReportingSettings.Name);
            return result;
        }

        public string ManagedObjectName => this.managedObjectName;

        public void Dispose()
        {
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The held node is disposed only when ownership was passed in; a lent node stays
                // usable by its owner.
                if (this.ownsNode)
                {
                    this.Source.Dispose();
                }
            }
        }

        protected IACNode Source => source;
    }
}
