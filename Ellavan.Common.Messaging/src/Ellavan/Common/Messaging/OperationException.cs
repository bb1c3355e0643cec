/*
 * Exception that carries a numeric error code in HResult, which the dispatcher copies into error
 * replies.
 */
using System;

namespace Ellavan.Common.Messaging
{
    public class OperationException : Exception
    {
        public OperationException()
        {
        }

        public OperationException( string message, Exception innerException, int errorCode ) : base( message, innerException )
        {
            HResult = errorCode;
        }
    }
}
