/*
 * Checks whether an application's key credentials match a configured certificate list and, if they
 * do not, replaces them on the passed application object in place. Certificates on each side are
 * compared by the Base64 text of their hash. Verify returns true only when it has rewritten
 * keyCredentials.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.CloudAuthentification;
using Ellavan.Common.AzureApi.GraphApi;
using Ellavan.Common.AzureApi.GraphAPI.Models;

internal sealed class ApplicationAuthorizationManager : IApplicationAuthorizationManager
{
    private readonly List<CertificateInfo> _certificates;

    public ApplicationAuthorizationManager(List<CertificateInfo> certificates)
    {
        _certificates = certificates;
    }

    public bool Verify(IGraphApiConnection session, Application application)
    {
        var describedCertificates = 
            application.keyCredentials
                ?.Select(k => k.customKeyIdentifier)
                .ToList();

        var requiredCertificates = 
            _certificates
                ?.Select(c => Convert.ToBase64String(c.CertHash))
                .ToList();

        // Rewrites when exactly one side is null, or when both exist but differ in content or
        // order; for example, described [A,B] against required [B,A] fails SequenceEqual and is
        // rewritten. Two nulls count as a match.
        if ((describedCertificates != null || requiredCertificates != null) 
            && (describedCertificates == null
                || requiredCertificates == null
                || !describedCertificates.SequenceEqual(requiredCertificates, StringComparer.InvariantCulture)))
        {
            // add required certificates
            if (requiredCertificates != null)
            {
                // Every configured certificate becomes a new credential with a fresh keyId, so the
                // existing entries are replaced, not merged.
                application.keyCredentials = 
                    _certificates
                        .Select(NewKeyCredential)
                        .ToList();
            }
            else
            {
                // With no configured list, the application is left with an empty credential list.
                application.keyCredentials 
                    = new List<KeyCredential>();
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// customKeyIdentifier is built the same way as the hashes compared above, so a second Verify
    /// on the rewritten application finds a match.
    /// </summary>
    private static KeyCredential NewKeyCredential(Ellavan.Common.AzureApi.CloudAuthentification.CertificateInfo subject)
        => new KeyCredential
               {
                   customKeyIdentifier = Convert.ToBase64String(subject.CertHash),
                   keyId = Guid.NewGuid().ToString(),
                   type = "AsymmetricX509Cert",
                   usage = "Verify",
                   value = Convert.ToBase64String(subject.CertValue)
               };
}
