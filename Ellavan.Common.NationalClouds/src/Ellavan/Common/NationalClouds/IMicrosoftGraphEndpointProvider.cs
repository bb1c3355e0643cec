/*
 * Read-only contract supplying a base authentication endpoint string, named for Microsoft Graph.
 */
namespace Ellavan.Common.NationalClouds
{
    public interface IMicrosoftGraphEndpointProvider
    {
        string AuthenticationEndpointBase { get; }
    }
}
