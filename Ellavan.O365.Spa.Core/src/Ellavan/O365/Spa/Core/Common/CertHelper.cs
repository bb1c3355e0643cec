/*
 * Finds or creates the self-signed certificates a tenant's app client authenticates with, and
 * looks up other certificates by store name and serial. Both public entry points run their work
 * through Utils.ExecuteWithLock with one policy built from a Global\-prefixed name, so lookups and
 * certificate generation share a single lock. For a tenant, BuildTenantList yields two key
 * container names. CertUpdate inspects each container through a CertKeeper and, depending on how
 * many certificates it finds and how close a lone one is to expiry, generates a new one via
 * AddNewCertificate before wrapping the results as SpoCertificate objects. ProductInfo.IsTeams
 * decides whether the Teams or SharePoint container builders and keeper factory are used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Common.Logging;
using Ellavan.Common.AzureApi.CloudAuthentification;
using Ellavan.O365.Spa.AzureApi.MicrosoftDomains;
using Ellavan.O365.Spa.Core.Interfaces;
using Ellavan.O365.Spa.Core.SpoCertUtils;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.CertUtils;
using static Ellavan.Spa.Common.Utils;

namespace Ellavan.O365.Spa.Core.Common
{
    public static class CertHelper
    {
        private static readonly string _lockName;
        private static readonly MutexLockPolicy _lockPolicy;

        private static readonly ILog _logger;

        /// <summary>
        /// The lock name embeds the product's AuditSystemId, so products with different ids get
        /// different locks; it is computed once, when the class is first used.
        /// </summary>
        static CertHelper()
        {
            _logger = LogManager.GetCurrentClassLogger();
            _lockName = $"Global\\{ProductInfo.Get().AuditSystemId}spa_o365_sharePointCertKeeper";
            _lockPolicy = new MutexLockPolicy(_lockName);
        }

        /// <summary>
        /// expired is the validity period given to any newly generated certificate; expiredGap is
        /// how far ahead of a lone certificate's expiry a replacement gets generated.
        /// </summary>
        public static List<ICertificate> GetSpoCertificate(string tenantId, TimeSpan expired, TimeSpan expiredGap)
        {
            return Utils.ExecuteWithLock(_lockPolicy, () => CertUpdate(tenantId, expired, expiredGap));
        }

        public static ICertificate GetCustomCertificate(string storeName, string serial)
        {
            return Utils.ExecuteWithLock(_lockPolicy, () =>
            {
                return GetCertificate(storeName, serial);
            });
        }

        /// <summary>
        /// Keeps at most one certificate per container, then decides whether to generate. With none
        /// found, a new one goes into the first container. With two, both are returned, latest
        /// NotAfter first. With one, a replacement is created in the other container when expiry
        /// falls within expiredGap.
        /// </summary>
        private static List<ICertificate> CertUpdate(string tenantId, TimeSpan expired, TimeSpan expiredGap)
        {
            string keyContainerName = null;

            IDictionary<X509Certificate2, IKeyStorageInfo> certificates;
            var addedCertificate = new List<ICertificate>();

            var masterKeyContainers = BuildTenantList(tenantId);

            var selectedPairCertKey = new List<KeyValuePair<X509Certificate2, IKeyStorageInfo>>();

            var certKeeper = CreateCertKeeper();

            foreach (var keyContainer in masterKeyContainers)
            {
                keyContainerName = keyContainer;

                certificates = certKeeper.FindCertificateByKeyContainer(keyContainerName);

                // More than one certificate in a container triggers RemoveOddCertificates on the
                // keeper; the container is then queried again and its first remaining pair kept,
                // if any.
                if (certificates.Count > 1)
                {
                    certKeeper.RemoveOddCertificates();
                    certificates = certKeeper.FindCertificateByKeyContainer(keyContainerName);

                    if (certificates.Count > 0)
                    {
                        selectedPairCertKey.Add(certificates.First());
                    }
                }
                else
                {
                    if (certificates.Count == 1)
                    {
                        selectedPairCertKey.Add(certificates.First());
                    }
                }
            }

            if (selectedPairCertKey.Count == 0)
            {
                // The new certificate is read back from the keeper by container name so the
                // wrapped result carries its key storage info, not only the X509Certificate2
                // returned here.
                AddNewCertificate(certKeeper, tenantId, masterKeyContainers[0], expired);

                var selectedPair = certKeeper.FindCertificateByKeyContainer(masterKeyContainers[0]).First();
                _logger.Info($"Adding new certificate: {selectedPair}");
                addedCertificate.Add(CreateSpoCertificateFromKeyStorage(selectedPair));
            }
            else
            {
                if (selectedPairCertKey.Count > 1)
                {
                    // Negating the comparison sorts by NotAfter descending, so the certificate
                    // valid longest comes first; every selected pair is still returned.
                    selectedPairCertKey.Sort((x, y) => -x.Key.NotAfter.CompareTo(y.Key.NotAfter));

                    var selectedPair = selectedPairCertKey.First();
                    _logger.Info($"The oldest certificate: {selectedPair}");
                    addedCertificate.AddRange(selectedPairCertKey.Select(CreateSpoCertificateFromKeyStorage));
                }
                else
                {
                    var certKeyPair = selectedPairCertKey[0];
                    _logger.Info($"Single certificate: {certKeyPair}");

                    // Example: with expiredGap of 30 days and NotAfter 10 days from now, the check
                    // is true and a replacement is generated; with NotAfter 40 days away, only the
                    // existing certificate is returned.
                    if (certKeyPair.Key.NotAfter < DateTime.Now + expiredGap)
                    {
                        var keyContainerNameForGenerate = string.Empty;

                        // Picks the first container that does not hold the current certificate, so
                        // the replacement sits beside the old one rather than in the same
                        // container.
                        foreach (var masterKeyContainer in masterKeyContainers)
                        {
                            if (!certKeyPair.Value.ContainerName.Equals(masterKeyContainer))
                            {
                                keyContainerNameForGenerate = masterKeyContainer;
                                break;
                            }
                        }

                        var newCert = AddNewCertificate(certKeeper, tenantId, keyContainerNameForGenerate, expired);
                        _logger.Info($"New certificate generated: {newCert}");

                        var selectedExpiredPair = certKeeper.FindCertificateByKeyContainer(keyContainerNameForGenerate)
                            .First();
                        addedCertificate.Add(CreateSpoCertificateFromKeyStorage(selectedExpiredPair));
                    }

                    // The existing certificate is appended after any replacement, so when both are
                    // returned the new one comes first.
                    addedCertificate.Add(CreateSpoCertificateFromKeyStorage(certKeyPair));
                }
            }

            return addedCertificate;
        }

        private static ICertificate CreateSpoCertificateFromKeyStorage(KeyValuePair<X509Certificate2, IKeyStorageInfo> certKeyPair)
        {
            return new SpoCertificate(certKeyPair.Key, certKeyPair.Value);
        }

        private static ICertificate GetCertificate(string storeName, string serial)
        {
            // Searches the LocalMachine store with the given name for certificates with this
            // serial.
            IDictionary<X509Certificate2, IKeyStorageInfo> certificate = CertKeeper.FindCertificateBySerial(new LogicalStoreInfo(storeName, StoreLocation.LocalMachine), serial);

            if (certificate.Count > 0)
            {
                // Several matches may exist; the one with the latest NotAfter is used.
                KeyValuePair<X509Certificate2, IKeyStorageInfo> pair =
                    FindCertificateWithLongTermExpiration(certificate);
                var spoCertificate = new SpoCertificate(pair.Key, pair.Value);
                _logger.Info($"GetCertificate: {pair}");

                return spoCertificate;
            }
            else
            {
                _logger.Error($"Certificate was not found for store {storeName} with serial = {serial}");
                throw new InvalidOperationException($"Certificate was not found for store {storeName} with serial = {serial}");
            }
        }

        private static X509Certificate2 AddNewCertificate(CertKeeper certKeeper, string tenantId, string containerName, TimeSpan expired)
        {
            DateTime nowUse = DateTime.UtcNow;
            // The subject puts the tenant id in CN and the UTC creation time, formatted as text,
            // in O; validity runs from that same instant to that instant plus expired.
            ICertGenerationInfo generationInfo = CommonCertKeeperFactory.CreateCertGenerationInfo(string.Format("CN={0}, O={1}", tenantId, nowUse), nowUse, nowUse + expired);
            return certKeeper.AddSelfSignedCertificate(generationInfo, containerName, true);
        }

        /// <summary>
        /// Returns the pair whose certificate has the latest NotAfter; on ties the earlier pair in
        /// enumeration order wins. First() throws on an empty collection, so callers must pass at
        /// least one entry.
        /// </summary>
        private static KeyValuePair<X509Certificate2, IKeyStorageInfo> FindCertificateWithLongTermExpiration(ICollection<KeyValuePair<X509Certificate2, IKeyStorageInfo>> certificates)
        {
            var result = certificates.First();

            foreach (var pair in certificates)
            {
                if (pair.Key.NotAfter > result.Key.NotAfter)
                {
                    result = pair;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns all possible certificate names at given tenant numbers for fetch/generate new certificate.
        /// </summary>
        /// <param name="tenantId">TenantId is numeric domain prefix</param>
        public static List<string> BuildTenantList(string tenantId)
        {
            var masterKeyContainers = new List<string>();
            masterKeyContainers.Add(tenantId + MicrosoftDomainNames.SpaAppClientDomain);
            masterKeyContainers.Add(tenantId + MicrosoftDomainNames.SpaTeamsAppClientDomain);

            // Order matters: CertUpdate creates a first certificate in the entry built from
            // SpaAppClientDomain. Each domain string is turned into a container name by the
            // builder chosen through ProductInfo.IsTeams.
            return masterKeyContainers.Select(domain => CreateKeyContainerNameBuilderByApplication(domain).Build()).ToList();
        }

        private static IKeyContainerNameBuilder CreateKeyContainerNameBuilderByApplication(string domain)
        {
            return ProductInfo.Get().IsTeams ? (IKeyContainerNameBuilder)new MsTeamsKeyContainerNameBuilder(domain) : new SpoKeyContainerNameBuilder(domain);
        }

        public static CertKeeper CreateCertKeeper()
        {
            return ProductInfo.Get().IsTeams ? MsTeamsCertKeeperFactory.CreateCertKeeper() : SpoCertKeeperFactory.CreateCertKeeper();
        }
    }
}
