/*
 * Gives an item's SIT reporting settings as separate IACNodes for collection, AD resolution,
 * connection, request, proxy and certificate configuration.
 */
using System;
using Ellavan.AuditCore;

namespace Ellavan.Spa.Common.Core.Configurations.Nodes
{
    public interface IItemSitReportingNode : IDisposable
    {
        IACNode GetCollectConfigurationNode();
        IACNode GetResolveAdConfigurationNode();
        IACNode GetConnectionConfigurationNode();
        IACNode GetRequestConfigurationNode();
        IACNode GetProxyConfigurationNode();
        IACNode GetCertificateConfigurationNode();
    }
}
