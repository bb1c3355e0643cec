/*
 * Read-only contract supplying a base authentication endpoint string for Azure AD.
 */
namespace Ellavan.Common.NationalClouds
{
    public interface IAzureADAuthenticationEndpointProvider
    {
        string AuthenticationEndpointBase { get; }
    }
}
