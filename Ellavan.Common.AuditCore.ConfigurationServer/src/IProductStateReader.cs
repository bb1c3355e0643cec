/*
 * Reads the product license status and edition, plus the named product features with their enabled
 * flags.
 */
using System.Collections.Generic;
using Ellavan.Common.AuditCore.ConfigurationServer;
using Ellavan.Common.AuditCore.ConfigurationServer.ProductLicenseState;

internal interface IProductStateReader
{
    IProductLicenseState ReadProductLicenseState(); IEnumerable<ProductFeature> ReadProductFeatures();
}
