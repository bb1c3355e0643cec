using Ellavan.Common.AzureApi;

namespace Ellavan.Common.MsGraphConnectionHelper
{
    /// <summary>
    /// Checks the authorization granted to the application identified by appId.
    /// </summary>
    public interface IApplicationAuthorizationVerifier
    {
        void Verify(IGraphApiConnection connection, string appId);
    }
}
