/*
 * Picks the set of checks an app registration must pass for a given kind of workload. Each method
 * returns metadata holding two lists: authorization verifiers, which ModernAuthConnectionFactory
 * runs first, and requirement verifiers, which it runs after them. Most kinds pair
 * ConnectionVerifier with a ModernAuthPermissionVerifier whose permission list differs by kind.
 * The certificate variant is built separately and cannot be reached through GetMetadata.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApi.CloudAuthentification;
using Ellavan.Common.AzureApiHelper;

namespace Ellavan.Common.MsGraphConnectionHelper
{
    public static class ModernAuthMetadataFactory
    {
        public static MsGraphApplicationMetadata GetMetadata(AzureApplicationType applicationType, ApiEndpointConfig apiEndpointConfig)
        {
            // Any value without a case here throws rather than falling back to a default set of
            // checks.
            switch (applicationType)
            {
                case AzureApplicationType.AzureAd:
                    return GetAzureAdMetadata();
                case AzureApplicationType.ExchangeOnline:
                    return GetExchangeOnlineMetadata();
                case AzureApplicationType.ExchangeOnlineStateInTime:
                    // Only this type uses apiEndpointConfig, so callers may pass null for the
                    // other types but not for this one.
                    return GetExchangeOnlineSitMetadata(apiEndpointConfig);
                case AzureApplicationType.ExchangeOnlinePowershell:
                    return GetExchangeOnlinePowershellMetadata();
                case AzureApplicationType.Teams:
                    return GetTeamsMetadata();
                default:
                    throw new Exception("Application type is not specified");
            }
        }

        /// <summary>
        /// Azure AD is checked against the directory permission list.
        /// </summary>
        public static MsGraphApplicationMetadata GetAzureAdMetadata()
        {
            return new MsGraphApplicationMetadata(
                new List<IApplicationAuthorizationVerifier>
                {
                    new ConnectionVerifier()
                },
                new List<IApplicationRequirementVerifier>
                {
                    new ModernAuthPermissionVerifier(PermissionLists.GetDirectoryPermissions())
                }
            );
        }

        /// <summary>
        /// Exchange Online without a state-in-time endpoint uses the default Graph permission list.
        /// </summary>
        public static MsGraphApplicationMetadata GetExchangeOnlineMetadata()
        {
            return new MsGraphApplicationMetadata(
                new List<IApplicationAuthorizationVerifier>
                {
                    new ConnectionVerifier()
                },
                new List<IApplicationRequirementVerifier>
                {
                    new ModernAuthPermissionVerifier(PermissionLists.GetDefaultGraphPermissions())
                }
            );
        }

        /// <summary>
        /// The permissions come from the endpoint configuration, not from a fixed list as in the
        /// other methods.
        /// </summary>
        public static MsGraphApplicationMetadata GetExchangeOnlineSitMetadata(ApiEndpointConfig apiEndpointConfig)
        {
            return new MsGraphApplicationMetadata(
                new List<IApplicationAuthorizationVerifier>
                {
                    new ConnectionVerifier()
                },
                new List<IApplicationRequirementVerifier>
                {
                    new ModernAuthPermissionVerifier(PermissionLists.GetPermissionsFor(apiEndpointConfig.Permissions))
                }
            );
        }

        /// <summary>
        /// PowerShell access needs the mail permission list plus a scope requirement, checked in
        /// that order.
        /// </summary>
        public static MsGraphApplicationMetadata GetExchangeOnlinePowershellMetadata()
        {
            return new MsGraphApplicationMetadata(
                new List<IApplicationAuthorizationVerifier>
                {
                    new ConnectionVerifier()
                },
                new List<IApplicationRequirementVerifier>
                {
                    new ModernAuthPermissionVerifier(PermissionLists.GetMailPermissions()),
                    new ScopeRequirementVerifier(ScopeCatalog.GetExchangeOnlinePowerShellScope())
                }
            );
        }

        /// <summary>
        /// The authorization list is empty, so no connection check runs. The only step syncs the
        /// registration's key credentials to this one certificate, which removes any other
        /// certificate stored there.
        /// </summary>
        public static MsGraphApplicationMetadata GetExchangeOnlineCertificateMetadata(X509Certificate2 certificate)
        {
            return new MsGraphApplicationMetadata(
                new List<IApplicationAuthorizationVerifier>() ,
                new List<IApplicationRequirementVerifier>
                {
                    new CertificateAuthorizationVerifier(new List<CertificateInfo>()
                    {
                        new DefaultCertificate(certificate).CertificateInfo
                    }
                    ),
                }
            );
        }

        /// <summary>
        /// Teams checks the permission list from GetFullPermissions together with the same
        /// connection check as the others.
        /// </summary>
        public static MsGraphApplicationMetadata GetTeamsMetadata()
        {
            return new MsGraphApplicationMetadata(
                new List<IApplicationAuthorizationVerifier>
                {
                    new ConnectionVerifier()
                },
                new List<IApplicationRequirementVerifier>
                {
                    new ModernAuthPermissionVerifier(PermissionLists.GetFullPermissions())
                }
            );
        }
    }
}
