using System;

namespace Ellavan.Common.Sit
{
    /// <summary>
    /// Bits combine; test with HasFlag or masks, not equality with a single member.
    /// </summary>
    [Flags]
    public enum ContainerState
    {
        None = 0,
        Enabled = 1,
        LicenseValid = 2,
        SitEnabled = 4,
        DatabaseEnabled = 8,
        DataSourceExists = 16,
        /// <summary>
        /// Every bit except LicenseValid, i.e. 29; only exact equality separates it from
        /// ContainerAvailable.
        /// </summary>
        ContainerAvailableNoLicense = Enabled | SitEnabled | DatabaseEnabled | DataSourceExists,
        /// <summary>
        /// All five bits set, value 31.
        /// </summary>
        ContainerAvailable = Enabled | LicenseValid | SitEnabled | DatabaseEnabled | DataSourceExists,
        // The name the status calculator (063) uses for ContainerAvailable.
        Valid = ContainerAvailable,
    }
}
