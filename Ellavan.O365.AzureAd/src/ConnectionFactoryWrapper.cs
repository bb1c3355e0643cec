/*
 * Creates authenticated cloud clients for Azure AD in two ways. The first overload picks a factory
 * from the Graph API version in the connection settings. It sends the Azure AD Graph and undefined
 * versions to one factory and both Microsoft Graph versions to another, and rewraps a PowerShell
 * prerequisites failure as a connection creation exception. The second overload signs in as an
 * application: it checks the tenant, application id and secret against metadata for the
 * application type, and only then returns a Microsoft Graph connection.
 */
using System;

using Ellavan.O365.AzureAd.ConfigurationServerHelpers;

using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApi.Common;
using Ellavan.Common.AzureApiHelper;
using Ellavan.Common.AzureApiHelper.AzureADConnectionFactory;
using Ellavan.Common.MsGraphConnectionHelper;

namespace Ellavan.O365.AzureAd
{
    static class ConnectionFactoryWrapper
    {
        /// <summary>
        /// The tenant and password go unchanged to whichever factory handles the version;
        /// adalResourceUri defaults to null and is passed through as well.
        /// </summary>
        public static IAuthenticatedClient CreateCloudConnection(string tenant,
                                                                 System.Security.SecureString password,
                                                                 IGraphApiConnectionSettings connectionSettings,
                                                                 AzureApplicationType appType,
                                                                 ApiEndpointConfig apiEndpointConfig,
                                                                 string adalResourceUri = null)
        {
            try
            {
                var version = connectionSettings.GraphApiVersion;
                switch (version)
                {
                    case GraphApiVersion.AzureAdGraphV16:
                    // Undefined is handled like AzureAdGraphV16, so settings with no version set
                    // take this path.
                    case GraphApiVersion.Undefined:
                        {
                            return ConnectionFactory.CreateCloudConnection(tenant,
                                                                           password,
                                                                           new AzureDelegatedAppCreationSource(appType),
                                                                           apiEndpointConfig,
                                                                           adalResourceUri,
                                                                           true,
                                                                           false);
                        }

                    case GraphApiVersion.MsGraphV1:
                    case GraphApiVersion.MsGraphBeta:
                        {
                            return MsGraphConnectionFactory.CreateCloudConnectionMs(tenant,
                                                                                    password,
                                                                                    appType,
                                                                                    apiEndpointConfig,
                                                                                    adalResourceUri);
                        }

                    // Any other value, including an integer cast to the enum, ends here; this
                    // exception is not caught below and reaches the caller unchanged.
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (AzureAdPowershellPrerequisitesException e)
            {
                // The full exception is traced before it is rewrapped, and the original is kept as
                // the inner exception.
                System.Diagnostics.Trace.TraceError(e.ToString());
                throw new CloudConnectionCreationException(Resources.Resources.PowershellPrerequisitesAreNotMet, e);
            }
        }

        public static IAuthenticatedClient CreateCloudConnection(ApplicationSettings settings,
                                                                 AzureApplicationType appType,
                                                                 ApiEndpointConfig apiEndpointConfig)
        {
            // The authorization provider is built before verification but is used only by the
            // returned connection.
            var authz = new PasswordAuthorizationProvider(settings.Tenant, settings.ApplicationId,
                                                          settings.ApplicationSecret, apiEndpointConfig);

            var appMetadata = ModernAuthMetadataFactory.GetMetadata(appType, apiEndpointConfig);
            // If verification throws, no connection is built and the exception is not caught here.
            ModernAuthConnectionFactory.VerifyConnection(settings.Tenant, settings.ApplicationId,
                                              settings.ApplicationSecret, appMetadata, apiEndpointConfig, null);

            return new MsGraphCloudConnection(settings.Tenant, settings.ApplicationId, authz, apiEndpointConfig, null);
        }
    }
}
