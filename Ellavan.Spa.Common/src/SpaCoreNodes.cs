// Written from its caller (141 ItemSitReportingNode2): the node names of the on-premises Spa
// collector's state-in-time reporting settings, under Ellavan.Spa.Core.Configurations.Interfaces,
// which no file of the tree declares. Each name is its class name, as in 142's node classes.
namespace Ellavan.Spa.Core.Configurations.Interfaces.Nodes
{
    /// <summary>
    /// The Spa collector's entry under MetaInformation\Collectors (141 ConfigurationRootNode) and its audited
    /// system's node: named by the on-premises SharePoint audited system's id, as 031's licence counter list
    /// names the "SharePoint Auditor" (143 parses it as a GUID).
    /// </summary>
    public static partial class SpaCollectorMetaInformationNode
    {
        public static readonly string Name = "eefd6b4c-6f1e-4300-8ee1-fdf4858a1c72";
    }

    public static partial class AuditedSystems
    {
        public static partial class SpaCollectorNode
        {
            public static partial class ScopeItems
            {
                public static partial class Item
                {
                    public static partial class SPAConfiguration
                    {
                        public static partial class StateInTimeReporting
                        {
                            public static readonly string Name = "StateInTimeReporting";
                            public static partial class CollectConfiguration { public static readonly string Name = "CollectConfiguration"; }
                            public static partial class ResolveAdConfiguration { public static readonly string Name = "ResolveAdConfiguration"; }
                            public static partial class ConnectionConfiguration { public static readonly string Name = "ConnectionConfiguration"; public static readonly string AdminUrl = "AdminUrl"; }
                            public static partial class RequestConfiguration { public static readonly string Name = "RequestConfiguration"; }
                            public static partial class CertificateConfiguration
                            {
                                public static readonly string Name = "CertificateConfiguration";
                                // The attributes 120 (Ellavan.O365.Spa.Core ConfigurationHelper) reads.
                                public static readonly string CertAppId = "CertAppId";
                                public static readonly string CertAppName = "CertAppName";
                                public static readonly string CertExpired = "CertExpired";
                                public static readonly string CertExpiredGap = "CertExpiredGap";
                            }
                            public static partial class ProxyConfiguration { public static readonly string Name = "ProxyConfiguration"; }
                        }
                    }
                }
            }
        }
    }
}
