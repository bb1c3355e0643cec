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

        // The names 057's converter and 060 give the same bits. 057 sets LicenseIsValid,
        // SQLASitExists (the container's node for its audited system), SQLASitIsEnabled,
        // SITReportingIsEnabled and ReportingIsEnabled.
        LicenseIsValid = LicenseValid,
        SQLASitExists = DataSourceExists,
        SQLASitIsEnabled = SitEnabled,
        SITReportingIsEnabled = DatabaseEnabled,
        ReportingIsEnabled = Enabled,
        // 057 compares whole states: TimedOut is the licensed, fully available container, Running
        // the one with every bit but the licence.
        TimedOut = ContainerAvailable,
        Running = ContainerAvailableNoLicense,
        // 060 tests Exist, Enabled, Available and Initialized for a ready container, and Started
        // (the licence) on top of them for one that collects.
        Exist = DataSourceExists,
        Available = DatabaseEnabled,
        Initialized = SitEnabled,
        Started = LicenseValid,
        // 060 compares whole states as well: Failed | Final is the licensed container (all of its
        // operations run), Successful | Final the one without a licence (only its UI state is kept
        // in step).
        Final = ContainerAvailableNoLicense,
        Successful = ContainerAvailableNoLicense,
        Failed = LicenseValid,
    }
}
