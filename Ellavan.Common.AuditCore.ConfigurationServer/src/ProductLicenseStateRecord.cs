/*
 * Mutable holder behind IProductLicenseState; the reader fills it through the two setters, while
 * consumers holding the interface see only the getters.
 */
using Ellavan.Common.AuditCore.ConfigurationServer;
using Ellavan.Common.AuditCore.ConfigurationServer.ProductLicenseState;

sealed class ProductLicenseStateRecord : IProductLicenseState
{
    ProductLicenseStatus? licenseStatus; ProductEdition? edition; public ProductLicenseStatus? ProductLicenseStatus => licenseStatus; public void SetLicenseStatus(ProductLicenseStatus? value) { licenseStatus = value; } public ProductEdition? ProductEdition => edition; public void SetEdition(ProductEdition? value) { edition = value; }
}
