/*
 * Builds MsGraphApplicationMetadata for three basic-auth application variants. Each call creates
 * fresh lists and shares no state, so the methods can be called in any order. Each public method
 * takes one label from the current product's label set and uses the label's app name and id when
 * the caller passes null or empty. It then prefixes the id and assembles the required Permission
 * entries. The metadata pairs one BasicAuthConnectionVerifier with requirement verifiers that
 * receive the permissions, the shared unavailable-permissions list and the prefixed id. The
 * certificate variant also adds a verifier built from the supplied certificates.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.Common.AzureApi.CloudAuthentification;
using Ellavan.Common.MicrosoftGraph.Permissions;
using Ellavan.Common.MsGraphConnectionHelper;

namespace Ellavan.O365.Spa.Core.Application.MsGraph
{
    public static class BasicAuthSpoMetadataFactory
    {
        /// <summary>
        /// Uses the primary label and requires four permissions: the first string pair as both
        /// Application and Delegated, then two more pairs as Delegated only.
        /// </summary>
        public static MsGraphApplicationMetadata GetSpoAppMetaData(string appName, string appId)
        {
            var labels = ProductLabelSet.GetForCurrentProduct().GetPrimaryLabel();
            var appNameTrimmed = GetAppNameOrDefault(appName, labels.GetAppName());
            // The prefix is applied after the fallback, so a caller-supplied id is prefixed as
            // well as the label default. The same prefixed value goes to
            // BasicAuthPropertiesVerifier and to the metadata, so the two always agree.
            var appIdTrimmed = StringPrefixHelper.PrefixWith(GetAppNameOrDefault(appId, labels.GetAppId()));
            var permissions = new List<Permission>
            {
                new Permission(
                    ResourceStrings.GetString(977382671),
                    ResourceStrings.GetString(977382708),
                    PermissionType.Application),

                new Permission(
                    ResourceStrings.GetString(977382671),
                    ResourceStrings.GetString(977382708),
                    PermissionType.Delegated),

                new Permission(
                    ResourceStrings.GetString(977382739),
                    ResourceStrings.GetString(977382776),
                    PermissionType.Delegated),

                new Permission(
                    ResourceStrings.GetString(977382800),
                    ResourceStrings.GetString(977382845),
                    PermissionType.Delegated),
            };
            // Every method in this class builds the connection verifier with the same arguments,
            // 120 and 10.
            return new MsGraphApplicationMetadata(
                new List<IApplicationAuthorizationVerifier>
                {
                    new BasicAuthConnectionVerifier(120, 10),
                },
                new List<IApplicationRequirementVerifier>
                {
                    new BasicAuthPermissionsVerifier(permissions, GetUnavailablePermissions()),
                    new BasicAuthPropertiesVerifier(appIdTrimmed)
                },
                appNameTrimmed,
                appIdTrimmed);
        }

        /// <summary>
        /// Uses the tertiary label and requires two Delegated permissions. The second shares its
        /// first string with the fourth permission of GetSpoAppMetaData but pairs it with a
        /// different second string.
        /// </summary>
        public static MsGraphApplicationMetadata GetSpoSitMetaData(string appName, string appId)
        {
            var labels = ProductLabelSet.GetForCurrentProduct().GetTertiaryLabel();
            var appNameTrimmed = GetAppNameOrDefault(appName, labels.GetAppName());
            var appIdTrimmed = StringPrefixHelper.PrefixWith(GetAppNameOrDefault(appId, labels.GetAppId()));
            var permissions = new List<Permission>
            {
                new Permission(
                    ResourceStrings.GetString(977382671),
                    ResourceStrings.GetString(977382708),
                    PermissionType.Delegated),

                new Permission(
                    ResourceStrings.GetString(977382800),
                    ResourceStrings.GetString(977382865),
                    PermissionType.Delegated),
            };
            return new MsGraphApplicationMetadata(
                new List<IApplicationAuthorizationVerifier>
                {
                    new BasicAuthConnectionVerifier(120, 10),
                },
                new List<IApplicationRequirementVerifier>
                {
                    new BasicAuthPermissionsVerifier(permissions, GetUnavailablePermissions()),
                    new BasicAuthPropertiesVerifier(appIdTrimmed)
                },
                appNameTrimmed,
                appIdTrimmed);
        }

        /// <summary>
        /// Uses the quaternary label and starts with one Delegated permission, then adds
        /// Application permissions by flag. certificates must not be null, because Select on a null
        /// source throws ArgumentNullException.
        /// </summary>
        public static MsGraphApplicationMetadata GetSpoSitCertMetaData(string appName, string appId, List<ICertificate> certificates, bool isTeams, bool isSit)
        {
            var labels = ProductLabelSet.GetForCurrentProduct().GetQuaternaryLabel();
            var appNameTrimmed = GetAppNameOrDefault(appName, labels.GetAppName());
            var appIdTrimmed = StringPrefixHelper.PrefixWith(GetAppNameOrDefault(appId, labels.GetAppId()));
            var permissions = new List<Permission>
            {
                new Permission(
                    ResourceStrings.GetString(977382671),
                    ResourceStrings.GetString(977382708),
                    PermissionType.Delegated)
            };
            // The isSit entry is appended before the isTeams entry, so with both flags true the
            // list holds three permissions in that order; with both false it holds one.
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
                    new BasicAuthConnectionVerifier(120, 10),
                },
                new List<IApplicationRequirementVerifier>
                {
                    new BasicAuthPermissionsVerifier(permissions, GetUnavailablePermissions()),
                    new BasicAuthPropertiesVerifier(appIdTrimmed),
                    new CertificateAuthorizationVerifier(certificates.Select(x => x.CertificateInfo).ToList())
                },
                appNameTrimmed,
                appIdTrimmed);
        }

        /// <summary>
        /// Only null and "" fall back to defaultValue. A whitespace-only argument such as " " is
        /// returned unchanged and used as the name or id.
        /// </summary>
        private static string GetAppNameOrDefault(string appName, string defaultValue)
        {
            return string.IsNullOrEmpty(appName) ? defaultValue : appName;
        }

        /// <summary>
        /// Returns a new one-item list on each call, passed as the second argument to every
        /// BasicAuthPermissionsVerifier built here.
        /// </summary>
        private static List<string> GetUnavailablePermissions()
        {
            return new List<string>
            {
                ResourceStrings.GetString(977382941),
            };
        }
    }
}
