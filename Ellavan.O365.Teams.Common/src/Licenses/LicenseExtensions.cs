/*
 * Decides whether a license permits work. CheckLicense fetches the current license from the
 * manager, and IsValid rejects a missing, expired or unavailable license, logging the reason.
 */
using System;
using Ellavan.O365.Teams.Common.Logging;

namespace Ellavan.O365.Teams.Common.Licenses
{
    public static class LicenseExtensions
    {
        public static bool CheckLicense(this ILicenseManager manager)
        {
            if (manager == null)
                throw new ArgumentNullException(nameof(manager));

            return manager.GetLicense().IsValid();
        }

        public static bool IsValid(this License license)
        {
            if (license == null)
            {
                Logger.Error("License can't be determined");
                return false;
            }
            // Expiry is tested first, so a license that is both expired and unavailable logs only
            // the expiry warning; every other flag leaves the result true.
            if (license.IsExpired)
            {
                Logger.Warning($"License type {license.LicenseType} expired.");
                return false;
            }
            if (license.IsUnavailable)
            {
                Logger.Warning("License isn't available!");
                return false;
            }
            return true;
        }
    }
}
