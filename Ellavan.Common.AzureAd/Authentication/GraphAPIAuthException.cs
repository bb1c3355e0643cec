// Written from its callers: a failed token request, with the error code the endpoint sent.
using System;

namespace Ellavan.Common.AzureAd.Authentication
{
    [Serializable]
    public class GraphAPIAuthException : Exception
    {
        public GraphAPIAuthException(string errorCode)
            : base(errorCode)
        {
            ErrorCode = errorCode;
        }

        public GraphAPIAuthException(string errorCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public string ErrorCode { get; private set; }
    }
}
