/*
 * Gives access to the common-settings sections: short-term archive, email notifications, audit
 * archive and reporting settings. CommonSettingsNode resolves each section by its full path
 * through the config server on every call. CommonSettingsNode2 looks the same sections up as
 * children of a node it was given. Both hand the section node back to the caller.
 */
using Ellavan.AuditCore;
using Ellavan.Spa.Common.Core.Configurations.Interfaces;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public sealed class CommonSettingsNode : ICommonSettingsNode
    {
        private readonly IConfigServer _server;

        /// <summary>
        /// Root node name followed by the common-settings name; each getter appends one section
        /// name to it.
        /// </summary>
        private static readonly string CommonSettingsPath = NodeExtensions.BuildPath(
            Interfaces.Nodes.Root.Name,
            Interfaces.Nodes.Root.CommonSettings.Name
        );

        public CommonSettingsNode(IConfigServer server)
        {
            _server = server;
        }

        /// <summary>
        /// Each getter builds its path and retrieves the node fresh on every call; nothing is
        /// cached.
        /// </summary>
        public IACNode GetShortTermArchiveNode()
        {
            return _server.RetrieveByPath(
                NodeExtensions.BuildPath(
                    CommonSettingsPath,
                    Core.Configurations.Interfaces.Nodes.Root.CommonSettings.ShortTermArchive.Name
                )
            );
        }

        public IACNode GetEmailNotificationsNode()
        {
            return _server.RetrieveByPath(
                NodeExtensions.BuildPath(
                    CommonSettingsPath,
                    Core.Configurations.Interfaces.Nodes.Root.CommonSettings.EmailNotifications.Name
                )
            );
        }

        public IACNode GetAuditArchiveNode()
        {
            return _server.RetrieveByPath(
                NodeExtensions.BuildPath(
                    CommonSettingsPath,
                    Core.Configurations.Interfaces.Nodes.Root.CommonSettings.AuditArchive.Name
                )
            );
        }

        public IACNode GetReportingSettingsNode()
        {
            return _server.RetrieveByPath(
                NodeExtensions.BuildPath(
                    CommonSettingsPath,
                    Core.Configurations.Interfaces.Nodes.Root.CommonSettings.ReportingSettings.Name
                )
            );
        }

        /// <summary>
        /// Keeps no nodes, so there is nothing to release.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public sealed class CommonSettingsNode2 : ICommonSettingsNode
    {
        /// <summary>
        /// The common-settings node whose children the getters return; Dispose releases it only
        /// when _ownsNode is true.
        /// </summary>
        private readonly IACNode _node;
        private readonly bool _ownsNode;

        public CommonSettingsNode2(IACNode source, bool ownsNode)
        {
            _node = source;
            _ownsNode = ownsNode;
        }

        /// <summary>
        /// Short-term archive and email notifications use GetChildByName. The audit-archive and
        /// reporting-settings getters use CheckChildByName, the lookup that CollectorStatusNode2
        /// treats as returning null for a missing child.
        /// </summary>
        public IACNode GetShortTermArchiveNode()
        {
            return _node.GetChildByName(Interfaces.Nodes.Root.CommonSettings.ShortTermArchive.Name);
        }

        public IACNode GetEmailNotificationsNode()
        {
            return _node.GetChildByName(Interfaces.Nodes.Root.CommonSettings.EmailNotifications.Name);
        }

        public IACNode GetAuditArchiveNode()
        {
            return _node.CheckChildByName(Interfaces.Nodes.Root.CommonSettings.AuditArchive.Name);
        }

        /// <summary>
        /// Disposes the source node only when this instance was constructed as its owner.
        /// </summary>
        public void Dispose()
        {
            if (_ownsNode)
                _node.Dispose();
        }

        public IACNode GetReportingSettingsNode()
        {
            return _node.CheckChildByName(Interfaces.Nodes.Root.CommonSettings.ReportingSettings.Name);
        }
    }
}
