/*
 * Builds an authenticated Graph client from a user name and SecureString password. Every overload
 * ends in the one that takes an explicit MsGraphApplicationMetadata, which calls
 * BasicAuthConnectionFactory.Connect with the endpoint config and optional cache file. The
 * AccountInfo overloads unpack UserName and Password. The AzureApplicationType overloads first
 * look up metadata through BasicAuthMetadataFactory. A PowerShell-prerequisites exception is
 * traced and rethrown as a plain Exception with a localized message, keeping the original as the
 * inner exception.
 */
using System;
using System.Security;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;
using Ellavan.Common.AzureApi;
using Ellavan.Common.AzureApiHelper;
using AzureADConnectionFactory = Ellavan.Common.AzureApiHelper.AzureADConnectionFactory;
using Ellavan.Common.AzureAd;
using Ellavan.Common.MsGraphConnectionHelper;
using Ellavan.O365.AzureAd.Resources;

namespace Ellavan.O365.AzureAd
{
    public class MsGraphConnectionFactory
    {
        public static IAuthenticatedClient CreateCloudConnectionMs(AccountInfo accountInfo, AzureApplicationType type, ApiEndpointConfig apiEndpointConfig, string cacheFile = null)
        {
            // accountInfo must be non-null, or reading UserName throws NullReferenceException.
            return CreateCloudConnectionMs(accountInfo.UserName, accountInfo.Password, type, apiEndpointConfig, cacheFile);
        }
        public static IAuthenticatedClient CreateCloudConnectionMs(AccountInfo accountInfo, MsGraphApplicationMetadata metadata, ApiEndpointConfig apiEndpointConfig, string cacheFile = null)
        {
            // The metadata and endpoint arguments swap places here to match the order of the
            // target overload's parameters.
            return CreateCloudConnectionMs(accountInfo.UserName, accountInfo.Password, apiEndpointConfig, metadata, cacheFile);
        }

        public static IAuthenticatedClient CreateCloudConnectionMs(string userName, SecureString userPwd, AzureApplicationType type, ApiEndpointConfig apiEndpointConfig, string cacheFile = null)
        {
            try
            {
                // The catch below only sees prerequisite failures raised by GetMetadata, because
                // the overload called next already wraps those from Connect into a plain
                // Exception.
                var metadata = BasicAuthMetadataFactory.GetMetadata(type);
                var factory = CreateCloudConnectionMs(userName, userPwd, apiEndpointConfig, metadata, cacheFile);
                return factory;
            }
            catch (AzureADConnectionFactory.AzureAdPowershellPrerequisitesException ex)
            {
                System.Diagnostics.Trace.TraceError(ex.ToString());

                throw new Exception(Resources.Resources.PowershellPrerequisitesAreNotMet, ex);
            }
        }
        public static IAuthenticatedClient CreateCloudConnectionMs(string userName, SecureString userPwd, ApiEndpointConfig apiEndpointConfig, MsGraphApplicationMetadata metadata, string cacheFile = null)
        {
            try
            {
                var factory = BasicAuthConnectionFactory.Connect(userName, userPwd, metadata, apiEndpointConfig, cacheFile);
                return factory;
            }
            catch (AzureADConnectionFactory.AzureAdPowershellPrerequisitesException ex)
            {
                string msg = ex.ToString();
                System.Diagnostics.Trace.TraceError(msg);

                throw new Exception(Resources.Resources.PowershellPrerequisitesAreNotMet, ex);
            }
        }
    }
}
