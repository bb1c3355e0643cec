/*
 * Keeps an application's key credentials in line with a list of certificates, matching them by
 * base64 certificate hash. It is called with the connection and the application, and it changes
 * the application only in memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.AzureApi.CloudAuthentification;
using Ellavan.Common.AzureApi.GraphAPI.Models;

namespace Ellavan.Common.AzureApi.GraphApi
{
    public class CertificateAuthorizationManager : IApplicationAuthorizationManager
    {
        private readonly List<CertificateInfo> _certificates;
        public CertificateAuthorizationManager(List<CertificateInfo> certificates)
        {
            _certificates = certificates;
        }

        /// <summary>
        /// Compares the credentials' customKeyIdentifier values with the certificate hashes in
        /// order, so the same set in another order, e.g. [h1, h2] against [h2, h1], counts as a
        /// change. When both lists are null, nothing changes. On a change, all credentials are
        /// replaced, with an empty list when there are no certificates.
        /// </summary>
        public bool Verify(IGraphApiConnection connection, Application app)
        {
            var keyCredentialsKeyID = app.keyCredentials?.Select(kc => kc.customKeyIdentifier).ToList();
            var certificatesKeyID = _certificates?.Select(cert => Convert.ToBase64String(cert.CertHash)).ToList();

            var isChanged = keyCredentialsKeyID == null
                ? certificatesKeyID != null
                : certificatesKeyID == null || !keyCredentialsKeyID.SequenceEqual(certificatesKeyID, StringComparer.InvariantCulture);

            if (isChanged)
            {
                if (certificatesKeyID is null)
                {
                    app.keyCredentials = new List<KeyCredential>();
                }
                else
                {
                    app.keyCredentials = _certificates?.Select(certificate => GenerateCustomKeyCredentials(certificate)).ToList();
                }
            }
            return isChanged;
        }

        private static KeyCredential GenerateCustomKeyCredentials(CertificateInfo info)
        {
            var keyCredential = new KeyCredential
            {
                customKeyIdentifier = Convert.ToBase64String(info.CertHash)
            };

            // Each call gets a fresh random keyId, so regenerated credentials never keep the old
            // ids. customKeyIdentifier holds the hash that Verify compares, and value holds the
            // base64 certificate bytes.
            var guid = Guid.NewGuid();
            keyCredential.keyId = guid.ToString();
            keyCredential.type = "AsymmetricX509Cert";
            keyCredential.usage = "Verify";
            keyCredential.value = Convert.ToBase64String(info.CertValue);
            return keyCredential;
        }
    }
}
