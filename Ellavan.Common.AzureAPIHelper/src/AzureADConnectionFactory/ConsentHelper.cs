// Written from its caller (ConnectionFactory): what follows a "not consented" answer. Consent is
// given by an administrator; here the user's role is checked, see
// ConnectionFactoryErrorHelper.CheckForInsufficientAuthorizationAndRethrow.
using System.Security;
using Ellavan.Common.AzureAd;
using Ellavan.Common.AzureApi;

namespace Ellavan.Common.AzureApiHelper.AzureADConnectionFactory
{
    public static class ConsentHelper
    {
        public static void RequestAdminConsent(IGraphApiConnectionFactory factory, IConnectionCreator connectionCreator,
            string userName, SecureString userPassword, ApiEndpointConfig apiEndpointConfig)
        {
            ConnectionFactoryErrorHelper.CheckForInsufficientAuthorizationAndRethrow(factory, connectionCreator, userName, userPassword, apiEndpointConfig);
        }
    }

    /// <summary>Azure AD sign-in error codes the factories translate.</summary>
    public static class AzureADErrorCodes
    {
        /// <summary>The account cannot sign in with a password (integrated or federated sign-in).</summary>
        public const string UserNotSupported = "AADSTS70002";
    }
}
