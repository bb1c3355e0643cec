// Written from its callers (049 BatcherPolicy; 101, 102 catch it): the service refused the
// application's access (HTTP 403).
using System;

namespace Ellavan.Common.AzureApi.GraphApi
{
    public class AzureAdAuthenticationException : Exception
    {
        public AzureAdAuthenticationException(string message) : base(message)
        {
        }

        public AzureAdAuthenticationException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
