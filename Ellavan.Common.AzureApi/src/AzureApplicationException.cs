// Added: written from its callers (AzureThrottlingRetryHandler, AzureADApplicationInstaller).
using System;

namespace Ellavan.Common.AzureApi
{
    public class AzureApplicationException : Exception
    {
        public AzureApplicationException(string message) : base(message)
        {
        }
    }
}
