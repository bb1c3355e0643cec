using Ellavan.DataClassification.Interfaces;
using System;

namespace Ellavan.DataClassification.Core
{
    /// <summary>
    /// Turns a page-reader exception caused by a timeout into SqlPageReaderTimeout, so the
    /// operation is retried with a smaller page; every other exception is Unhandled.
    /// </summary>
    internal class SqlTimeoutExceptionHandler : IDataClassificationExceptionHandler
    {
        public ExceptionResponse Handle(Exception exception)
        {
            return Handler(exception);
        }

        private static ExceptionResponse Handler(Exception exception)
        {
            if (!(exception is DataObjectsSqlPageReaderException))
            {
                return ExceptionResponse.Unhandled;
            }
            DataObjectsSqlPageReaderException reverseApiException = (DataObjectsSqlPageReaderException)exception;
            if (!reverseApiException.HasTimeoutException())
            {
                return ExceptionResponse.Unhandled;
            }
            return ExceptionResponse.SqlPageReaderTimeout;
        }
    }
}
