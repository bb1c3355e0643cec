// Written from its callers (147 ConfigurationExtractorParameters, DatabaseFacadeFactory,
// SPAStatistics) and its O365 twin (120 Ellavan.O365.Spa.Core.ProductInfo): the identity of the
// on-premises SharePoint auditor. The product's own values (its audit system id and sub-product
// code, hidden in its resources) are not in the tree: the id is empty and the code 0 here, so the
// configuration paths and lock names built from them are this build's own.
using System;

namespace Ellavan.Spa.Core
{
    public partial class ProductInfo
    {
        public Guid AuditSystemId { get; private set; }

        public int SubProductCode { get; private set; }

        public static ProductInfo Get()
        {
            return new ProductInfo { AuditSystemId = Guid.Empty, SubProductCode = 0 };
        }
    }
}
