/*
 * Returns the current license data as a LicenseData.
 */
using Ellavan.Spa.Common.Core.Configurations.Nodes;
using Ellavan.AuditCore.Common;

namespace Ellavan.Spa.Common.Core.License
{
	public interface ILicenseManager
    {
        LicenseData GetLicense();
	}
}
