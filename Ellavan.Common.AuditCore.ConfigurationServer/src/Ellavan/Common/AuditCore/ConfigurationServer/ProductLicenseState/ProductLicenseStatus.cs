/*
 * License statuses numbered 0 to 3; LicenseUtils.IsFreeware tests only Freeware.
 */
namespace Ellavan.Common.AuditCore.ConfigurationServer.ProductLicenseState
{
    public enum ProductLicenseStatus { FiniteLicense = 0, Freezed = 1, Freeware = 2, InfiniteLicense = 3 }
}
