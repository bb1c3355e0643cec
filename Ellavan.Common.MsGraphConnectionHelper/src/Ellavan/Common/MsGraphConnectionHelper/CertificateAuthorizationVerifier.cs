/*
 * Brings the key credentials of an app registration in line with a given list of certificates.
 * Verify reads the application by appId and compares its stored CustomKeyIdentifier values with
 * the Base64 hashes of the certificates. On any difference it replaces the whole keyCredentials
 * list with fresh entries from CreateKeyCredential, then writes the application back and waits 30
 * seconds.
 */
using Ellavan.Common.AzureApi;
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.AzureApi.CloudAuthentification;
using Ellavan.Common.MicrosoftGraph;

using MsGraphDataModel = Ellavan.Common.MicrosoftGraph.MsGraphDataModel;

namespace Ellavan.Common.MsGraphConnectionHelper
{
    public class CertificateAuthorizationVerifier: IApplicationRequirementVerifier
    {
        private readonly List<CertificateInfo> certificates;
        private readonly MsGraphObjectsApi<MsGraphDataModel.MsGraphApplication> appsApi = new MsGraphObjectsApi<MsGraphDataModel.MsGraphApplication>();

        public CertificateAuthorizationVerifier(List<CertificateInfo> certificates)
        {
            this.certificates = certificates;
        }

        public void Verify(IGraphApiConnection connection, string appId)
        {
            var application = appsApi.GetByEqualFilter(connection, "appId", appId);
            var existing = application.keyCredentials?.Select(c => c.CustomKeyIdentifier).ToList();
            var required = certificates?.Select(c => Convert.ToBase64String(c.CertHash)).ToList(); ;
            // The comparison checks order as well as content: stored [a, b] against required [b,
            // a] is a mismatch. When both lists are null, no update is made. Existing null with
            // certificates given, or certificates null with stored entries, both trigger an
            // update.
            var mustUpdate = existing == null ? required != null : required == null || !existing.SequenceEqual(required, StringComparer.InvariantCulture);
            if (mustUpdate)
            {
                if (required != null)
                {
                    application.keyCredentials = certificates.Select(c => CreateKeyCredential(c)).ToList();
                }
                else
                {
                    // A null certificate list clears every key credential on the registration.
                    application.keyCredentials = new List<MsGraphDataModel.MsGraphKeyCredential>();
                }
            }
            if (mustUpdate)
            {
                appsApi.Update(connection, application);
                System.Threading.Thread.Sleep(30000);
            }

        }

        private static MsGraphDataModel.MsGraphKeyCredential CreateKeyCredential(CertificateInfo certificate)
        {
            // Each rebuilt credential gets a new random KeyId, so a rewrite also changes the
            // identifiers of certificates that were already present.
            var l_keyid = Guid.NewGuid();
            var credential = new MsGraphDataModel.MsGraphKeyCredential()
            {
                KeyId = l_keyid.ToString(),
                CustomKeyIdentifier = Convert.ToBase64String(certificate.CertHash),
                Type = "AsymmetricX509Cert",
                Usage = "Verify",
                Key = Convert.ToBase64String(certificate.CertValue)
            };
            return credential;
        }
    }
}
