/*
 * Gives access to one managed object's configuration nodes by building absolute paths from the
 * tree root and fetching each node from a config server. The server comes from a LazyWrapper built
 * from the supplied factory and lock policy, and every getter reaches it through GetServer and the
 * wrapper's Get. The managed object path Root/ManagedObjects/<name> is computed once in the
 * constructor and is the base for every other path. The two account-info paths are also
 * precomputed, while the remaining child paths are rebuilt on each call.
 */
using System;

using Common.Logging;

using Ellavan.AuditCore;
using Ellavan.Spa.Common.Configurations.Intrfaces;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;
using Ellavan.Spa.Common.Wrappers;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public class ManagedObjectNode : IManagedObjectNode
    {
        private readonly string managedObjectName;
        private readonly string managedObjectPath;
        private readonly LazyWrapper<IConfigServer> server;
        private readonly string accountInfoPath;
        private readonly string appAccountInfoPath;

        public ManagedObjectNode(Func<IConfigServer> serverFactory, string managedObjectName, ILockPolicy lockPolicy)
        {
            this.server = new LazyWrapper<IConfigServer>(serverFactory, lockPolicy);
            this.managedObjectName = managedObjectName;
            // Must stay after the name assignment, because ManagedObjectName reads the field set
            // just above; reordering would build the path with a null name. For a name of mo1 the
            // result is the root name, the ManagedObjects name and mo1 joined by BuildPath.
            managedObjectPath = NodeExtensions.BuildPath(Configurations.Interfaces.Nodes.Root.Name, Configurations.Interfaces.Nodes.Root.ManagedObjects.Name, ManagedObjectName);
            // Depends on managedObjectPath being set on the previous line, since ManagedObjectPath
            // returns that field; the same holds for the next line.
            this.accountInfoPath = NodeExtensions.BuildPath(ManagedObjectPath, Configurations.Interfaces.Nodes.AccountInfo.GetDefault().Name);
            this.appAccountInfoPath = NodeExtensions.BuildPath(ManagedObjectPath, Configurations.Interfaces.Nodes.AppAccountInfo.GetDefault().Name);
        }

        public IACNode GetNode()
        {
            var configServer = GetServer();
            var result = configServer.RetrieveByPath(this.ManagedObjectPath);
            return result;
        }

        public IACNode GetRootNode()
        {
            // Fetches the tree root by its name alone, independent of this managed object's path.
            var result = GetServer().RetrieveByPath(Configurations.Interfaces.Nodes.Root.Name);
            return result;
        }

        public CredentialsType GetCredentialsType()
        {
            // The node is fetched only to read one attribute, so it is disposed before the method
            // returns.
            using (var node = GetNode())
            {
                var credentialsTypeAttribute = node.CheckAttribute(Configurations.Interfaces.Nodes.AuditedSystems.CollectorNode.ScopeItems.Item.CredentialsTypeAttribute);
                int credentialsType;
                if (credentialsTypeAttribute != null)
                {
                    credentialsType = credentialsTypeAttribute.GetInt32();
                }
                else
                {
                    // A missing credentials-type attribute means Account; a present one is cast
                    // from its stored integer to the enum.
                    credentialsType = (int)CredentialsType.Account;
                }

                return (CredentialsType)credentialsType;
            }
        }

        public IACNode GetAccountInfoNode()
        {
            var result = GetServer().RetrieveByPath(this.accountInfoPath);
            return result;
        }

        public IACNode GetAppAccountInfoNode()
        {
            var result = GetServer().RetrieveByPath(this.appAccountInfoPath);
            return result;
        }

        public IACNode GetWorkstationNode()
        {
            // The workstation path is rebuilt on every call from the default name of the
            // Workstation instance-settings template.
            var result = GetServer().RetrieveByPath(NodeExtensions.BuildPath(ManagedObjectPath, Configurations.Interfaces.Nodes.InstanceSettingsTemplate<Configurations.Interfaces.Nodes.Workstation>.GetDefault().Name));
            return result;
        }

        public IACNode GetEmailsNode()
        {
            // This is the only getter here that uses RetrieveByPathIfExists, so the emails node is
            // the one child this class looks up as optional.
            var result = GetServer().RetrieveByPathIfExists(NodeExtensions.BuildPath(ManagedObjectPath, Configurations.Interfaces.Nodes.ManagedObjects.Item.Emails.Name));
            return result;
        }

        public IACNode GetSummaryNotificationNode()
        {
            var result = GetServer().RetrieveByPath(NodeExtensions.BuildPath(ManagedObjectPath, Configurations.Interfaces.Nodes.ManagedObjects.Item.SummaryNotification.Name));
            return result;
        }

        public IACNode GetReportingSettingsNode()
        {
            var result = GetServer().RetrieveByPath(NodeExtensions.BuildPath(ManagedObjectPath, Configurations.Interfaces.Nodes.ManagedObjects.Item.ReportingSettings.Name));
            return result;
        }

        public string ManagedObjectName => managedObjectName;

        public void Dispose()
        {
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Neither the wrapper nor the config server is released here; subclasses may override this
        /// to free their own resources.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // nothing to do
        }

        protected IConfigServer GetServer()
        {
            var result = this.server.Get();
            return result;
        }

        protected string GetCollectorPath(string collectorId)
        {
            // Yields Root/ManagedObjects/<name>/AuditedSystems/<collectorId>, which subclasses can
            // then fetch through GetServer.
            var result = NodeExtensions.BuildPath(ManagedObjectPath, Configurations.Interfaces.Nodes.AuditedSystems.Name, collectorId);
            return result;
        }

        protected string ManagedObjectPath => managedObjectPath;
    }
}
