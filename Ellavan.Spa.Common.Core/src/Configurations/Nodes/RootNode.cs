/*
 * Returns top-level configuration nodes by asking the config server for a fixed path on every
 * call. Each getter is independent and keeps no state beyond the server. Most getters call
 * RetrieveByPath; the DDC getter calls RetrieveByPathIfExists instead. Dispose does nothing, so
 * the server stays with the caller.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Core.Configurations.Interfaces.Nodes;


namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    /// <summary>
    /// Provides methods to get root configuration node using internal stuff.
    /// </summary>
    [SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed",
        MessageId = "_server", Justification = "Object is accessed by user")]
    public sealed class RootNode : IRootNode
    {
        /// <summary>
        /// Shared by all getters; it is supplied by the caller and not disposed here.
        /// </summary>
        private readonly IConfigServer _server;

        /// <summary>
        /// Create an instance.
        /// </summary>
        /// <param name="server">IConfigServer implementation for configuration data access.</param>
        public RootNode(IConfigServer server)
        {
            _server = server;
        }

        /// <summary>
        /// Holds the path of the common settings node under the configuration root, built once for
        /// the type and used by GetCommonSettingsNode.
        /// </summary>
        private static readonly string AccountsCacheNodePath = NodeExtensions.BuildPath(new[] { Interfaces.Nodes.Root.Name, Interfaces.Nodes.Root.CommonSettings.Name });

        public IACNode GetConfigurationNode()
        {
            return _server.RetrieveByPath(Interfaces.Nodes.Root.Name);
        }

        public IACNode GetLicensesNode()
        {
            return _server.RetrieveByPath(Interfaces.Nodes.LicensesRoot.Name);
        }

        public IACNode GetLicenseUsageNode()
        {
            return _server.RetrieveByPath(Interfaces.Nodes.LicenseUsageRoot.Name);
        }

        public IACNode GetProductLicenseStateNode()
        {
            return _server.RetrieveByPath(Interfaces.Nodes.ProductLicenseStateRoot.Name);
        }

        public IACNode GetManagedObjectsDataCollectionStatusNode()
        {
            // The status node is one level below the statuses root, so its path is joined from
            // both names on each call.
            return _server.RetrieveByPath(NodeExtensions.BuildPath(new[] { Interfaces.Nodes.StatusesRoot.Name, Interfaces.Nodes.StatusesRoot.ManagedObjectsDataCollectionStatus.Name }));
        }

        public IACNode GetCommonSettingsNode()
        {
            return _server.RetrieveByPath(AccountsCacheNodePath);
        }

        public IACNode GetAccountsCacheNode()
        {
            // The accounts cache is looked up at its own top-level name, not under the common
            // settings path.
            return _server.RetrieveByPath(Interfaces.Nodes.AccountsCache.Name);
        }

        public IACNode GetAuditArchiveNode()
        {
            return _server.RetrieveByPath(Interfaces.Nodes.AuditArchiveRoot.Name);
        }

        public IACNode GetDdcNode()
        {
            // This is the only getter here that uses RetrieveByPathIfExists rather than
            // RetrieveByPath.
            return _server.RetrieveByPathIfExists(Interfaces.Nodes.DdcNode.Name);
        }

        #region IDisposable Members

        /// <summary>
        /// Empty, because the server passed in is not owned by this object.
        /// </summary>
        public void Dispose()
        { }

        #endregion
    }
}
