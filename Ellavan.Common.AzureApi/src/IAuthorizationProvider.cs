using System.Net;
namespace Ellavan.Common.AzureApi
{
    /// <summary>
    /// Base interface for classes used to  supply authorization logic for API calls
    /// </summary>
    /// <exception cref="WebException"></exception>
    /// <exception cref="System.NotSupportedException"></exception>
    /// <exception cref="System.Net.ProtocolViolationException"></exception>
    /// <exception cref="System.ApplicationException"></exception>
    public interface IAuthorizationProvider
    {
        /// <summary>
        /// Adds authorization to the request before it is sent; url selects the resource the
        /// credentials are obtained for.
        /// </summary>
        void AddAuthorizationToWebRequest(WebRequest wr, string url);
    }
}
