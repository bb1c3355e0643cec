// Part of sessioninterfaces, missing from the tree and written from its callers, the change-reporter
// providers (090): the state of a provider's licence.
namespace sessioninterfaces
{
    public enum LicenseType
    {
        NotActivated,
        Trial,
        Expired,
        Full,
        /// <summary>A licence for a period (093: its notice comes from the support checker).</summary>
        Period,
        /// <summary>A freeware licence: not a full one (ADCRLib LicenseHelperNMC).</summary>
        Freeware,
        /// <summary>027's name of an installed trial that ended: Expired.</summary>
        INSTALLED_TRIAL_FINISHED = Expired
    }
}
