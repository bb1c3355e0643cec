/*
 * Declares a check that runs over an authenticated client for one given application id.
 */
using Ellavan.Common.AzureApi;

namespace Ellavan.Common.MicrosoftGraph
{
    public interface IApplicationRequirementVerifier
    {
        void Verify(IAuthenticatedClient connection, string appId);
    }
}
