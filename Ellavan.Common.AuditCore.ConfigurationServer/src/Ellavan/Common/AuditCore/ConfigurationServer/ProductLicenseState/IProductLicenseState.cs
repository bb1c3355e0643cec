/*
 * Read-only license status and edition; either may be null, so callers must check.
 */
namespace Ellavan.Common.AuditCore.ConfigurationServer.ProductLicenseState
{
    public interface IProductLicenseState
    {
        ProductLicenseStatus? ProductLicenseStatus { get; } ProductEdition? ProductEdition { get; }
    }
}
