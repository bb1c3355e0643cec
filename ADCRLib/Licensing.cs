// Part of ADCRLib, missing from the tree and written from its callers, the change-reporter providers'
// console pages (090 ESCRUserControl): whether a provider is licensed and its support is current. The
// licences are the counters in the configuration store (EllaVan.ChangeReporterConfigurator
// LicensesService, \LicenseCounters); a provider's counter is named after its
// sessioninterfaces.eSessionProvider (e.g. "EXCR"). Nothing here makes or accepts a key: with no
// counter a provider is not activated.
using System;
using System.Linq;
using System.Windows.Forms;
using EllaVan.ChangeReporterConfigurator;
using sessioninterfaces;

namespace ADCRLib.Providers
{
    public static class LicenseHelperNMC
    {
        internal static LicenseInfo FindLicense(eSessionProvider provider)
        {
            try
            {
                return new ConfigStoreServiceFacade().GetLicensesService().ReadLicenseCounterStore()
                    .FirstOrDefault(l => string.Equals(l.CounterName, provider.ToString(), StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Cannot read the licences: {0}", ex.Message);
                return null;
            }
        }

        /// <summary>The state of the provider's licence; isTrial tells whether it is a trial licence.</summary>
        public static LicenseType IsThisProviderLicensed(eSessionProvider provider, ref bool isTrial)
        {
            LicenseInfo license = FindLicense(provider);
            isTrial = false;
            if (license == null || license.Type == LicenseInfo.LicenseType.Unavailable)
                return LicenseType.NotActivated;
            if (license.Type == LicenseInfo.LicenseType.TrialExpired || license.Type == LicenseInfo.LicenseType.EnterpriseExpired
                || license.ExpirationDate < DateTime.Now)
                return LicenseType.Expired;
            isTrial = license.Type == LicenseInfo.LicenseType.Trial;
            if (isTrial)
                return LicenseType.Trial;
            // Only an Enterprise counter is a full licence; a Freeware one is not.
            return license.Type == LicenseInfo.LicenseType.Enterprise ? LicenseType.Full : LicenseType.Freeware;
        }

        /// <summary>True when the provider holds a current licence (093).</summary>
        public static bool IsThisProviderLicensed(eSessionProvider provider)
        {
            bool isTrial = false;
            LicenseType type = IsThisProviderLicensed(provider, ref isTrial);
            return type == LicenseType.Trial || type == LicenseType.Full;
        }

        /// <summary>True when the provider with this order in the console holds a current licence.</summary>
        public static bool IsThisProviderLicensed(int providerOrder)
        {
            bool isTrial = false;
            LicenseType type = IsThisProviderLicensed(Shared_Methods.GetProviderEnumByOrder(providerOrder), ref isTrial);
            return type == LicenseType.Trial || type == LicenseType.Full;
        }
    }

    public static class SupportLicenseChecker
    {
        /// <summary>True when the provider's licence includes support (maintenance) up to today; else text tells why not.</summary>
        public static bool CheckBuildForValidSupport(ProviderReference providerReference, out string text)
        {
            LicenseInfo license = LicenseHelperNMC.FindLicense(Shared_Methods.GetProviderEnumByOrder(providerReference.ProviderOrder));
            if (license == null)
            {
                text = string.Format("{0} has no license.", providerReference.ProviderDisplayName);
                return false;
            }
            if (license.MaintenanceExpirationDate < DateTime.Today)
            {
                text = string.Format("The support of {0} ended on {1:d}.", providerReference.ProviderDisplayName, license.MaintenanceExpirationDate);
                return false;
            }
            text = string.Empty;
            return true;
        }

        public static void GetLicenseNotValidLink(ref LinkLabel linkLabel, ProviderReference providerReference)
        {
            string link = "Activate a license";
            linkLabel.Text = string.Format("{0} is not activated. {1}.", providerReference.ProviderDisplayName, link);
            linkLabel.Links.Clear();
            linkLabel.Links.Add(linkLabel.Text.Length - link.Length - 1, link.Length).Name = "Sales";
        }

        public static void GetSupportNotValidLinkLabel(string text, ref LinkLabel linkLabel)
        {
            string link = "Renew support";
            linkLabel.Text = text + " " + link + ".";
            linkLabel.Links.Clear();
            linkLabel.Links.Add(linkLabel.Text.Length - link.Length - 1, link.Length).Name = "Support";
        }
    }
}
