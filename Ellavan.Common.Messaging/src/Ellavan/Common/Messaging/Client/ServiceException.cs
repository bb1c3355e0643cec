/*
 * Carries the service's error message and stores its error code in HResult.
 */
using System;

namespace Ellavan.Common.Messaging.Client
{
    public class ServiceException : Exception
    {
        public ServiceException(string message, int errorCode)
            : base(message)
        {
            HResult = errorCode;
        }
    }
}
