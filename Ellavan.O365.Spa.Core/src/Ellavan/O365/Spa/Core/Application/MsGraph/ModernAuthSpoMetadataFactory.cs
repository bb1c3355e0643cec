/*
 * Builds MsGraphApplicationMetadata for modern-auth variants from a permission list and verifiers
 * only. Unlike the basic-auth factory, it takes no app name or id, reads no product label, and
 * requires only Application permissions. Each call builds new lists and keeps no state.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.AzureApi.CloudAuthentification;
using Ellavan.Common.MicrosoftGraph.Permissions;
using Ellavan.Common.MsGraphConnectionHelper;

namespace Ellavan.O365.Spa.Core.Application.MsGraph
{
    public static class ModernAuthSpoMetadataFactory
    {
        /// <summary>
        /// Requires two Application permissions and checks them with a ModernAuthPermissionVerifier
        /// alongside an argument-less ConnectionVerifier.
        /// </summary>
        public static MsGraphApplicationMetadata GetSpoAppMetaData()
        {
            var permissions = new List<Permission>
            {
                new Permission(
                    ResourceStrings.GetString(977382671),
                    ResourceStrings.GetString(977382708),
                    PermissionType.Application),

                new Permission(
                    ResourceStrings.GetString(977382739),
                    ResourceStrings.GetString(977382776),
                    PermissionType.Application),
            };
            return new MsGraphApplicationMetadata(
                new List<IApplicationAuthorizationVerifier>
                {
                    new ConnectionVerifier(),
                },
                new List<IApplicationRequirementVerifier>
                {
                    new ModernAuthPermissionVerifier(permissions)
                });
        }

        /// <summary>
        /// Starts with two Application permissions under the same first string, then appends the
        /// isSit entry before the isTeams entry, giving two to four permissions. certificates must
        /// not be null, since Select throws on a null source. Each certificate contributes its
        /// CertificateInfo to the CertificateAuthorizationVerifier.
        /// </summary>
        public static MsGraphApplicationMetadata GetSpoSitCertMetaData(List<ICertificate> certificates, bool isTeams, bool isSit)
        {
            var permissions = new List<Permission>()
            {
                new Permission(
                    ResourceStrings.GetString(977382671),
                    ResourceStrings.GetString(977382708),
                    PermissionType.Application),
                new Permission(
                    ResourceStrings.GetString(977382671),
                    ResourceStrings.GetString(977382965),
                    PermissionType.Application),
            };
            if (isSit)
            {
                permissions.Add(new Permission(
                    ResourceStrings.GetString(977382800),
                    ResourceStrings.GetString(977382894),
                    PermissionType.Application));
            }
            if (isTeams)
            {
                permissions.Add(new Permission(
                    ResourceStrings.GetString(977382671),
                    ResourceStrings.GetString(977382922),
                    PermissionType.Application));
            }
            return new MsGraphApplicationMetadata(
                new List<IApplicationAuthorizationVerifier>
                {
                    new ConnectionVerifier(),
                },
                new List<IApplicationRequirementVerifier>
                {
                    new ModernAuthPermissionVerifier(permissions),
                    new CertificateAuthorizationVerifier(certificates.Select(x => x.CertificateInfo).ToList())
                });
        }
    }
}
