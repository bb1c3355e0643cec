/*
 * Loads the license and service-plan catalogs from two files into lookup providers, then answers
 * queries by string id or Guid. The parameterless Create looks for files named by the two static
 * fields beside the entry assembly. The other overload takes explicit paths. Both catalogs are
 * read in full when the manager is created, so later lookups only touch memory. A missing licenses
 * file yields an empty license catalog with a traced warning rather than an exception.
 */
using System;
using System.IO;
using System.Reflection;

namespace Ellavan.O365.AzureAd.Licensing
{
    internal class AzureLicenseManager
    {
        private AzureLicensesProvider licensesProvider;

        private AzureServicePlansProvider servicePlansProvider;

        public static readonly string LicensesFileName = l.mg(1794123118);

        public static readonly string ServicePlansFileName = l.mg(1794123129);

        /// <summary>
        /// The constructor is private, so instances come only from the Create factories, which load
        /// both providers first.
        /// </summary>
        private AzureLicenseManager(AzureLicensesProvider licenses, AzureServicePlansProvider servicePlans)
        {
            licensesProvider = licenses;
            servicePlansProvider = servicePlans;
        }

        public static AzureLicenseManager Create()
        {
            // The directory comes from the entry executable's location, not the current working
            // directory. Moving or hosting the executable elsewhere therefore changes where the
            // catalogs are looked for.
            string directory = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            return new AzureLicenseManager(AzureLicensesProvider.CreateFrom(Path.Combine(directory, LicensesFileName)), AzureServicePlansProvider.CreateFrom(Path.Combine(directory, ServicePlansFileName)));
        }

        public static AzureLicenseManager Create(string licensesFilePath, string servicePlansFilePath)
        {
            string licensesPath = licensesFilePath;
            AzureLicensesProvider licenses = AzureLicensesProvider.CreateFrom(licensesPath);
            string servicePlansPath = servicePlansFilePath;
            AzureLicenseManager manager = new AzureLicenseManager(licenses, AzureServicePlansProvider.CreateFrom(servicePlansPath));
            return manager;
        }

        /// <summary>
        /// Returns null for an unknown license id, since the license collection's indexer uses
        /// TryGetValue. String ids match ignoring case.
        /// </summary>
        public AzureLicense FindLicense(string stringId)
        {
            AzureLicense license = licensesProvider.Find(stringId);
            return license;
        }

        public AzureLicense FindLicense(Guid id)
        {
            AzureLicense license = licensesProvider.Find(id);
            return license;
        }

        public AzureServicePlan FindServicePlan(string stringId)
        {
            AzureServicePlan servicePlan = servicePlansProvider.Find(stringId);
            return servicePlan;
        }

        public AzureServicePlan FindServicePlan(Guid id)
        {
            AzureServicePlan servicePlan = servicePlansProvider.Find(id);
            return servicePlan;
        }
    }
}
