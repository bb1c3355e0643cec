using Ellavan.DataClassification.Interfaces;
using System;

namespace Ellavan.DataClassification.Core
{
    /// <summary>
    /// Turns a page-reader exception caused by a timeout into a Repeat response, so the operation
    /// is retried; every other exception gets the default response.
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
                return ExceptionResponse.Default;
            }
            DataObjectsSqlPageReaderException reverseApiException = (DataObjectsSqlPageReaderException)exception;
            if (!reverseApiException.HasTimeoutException())
            {
                return ExceptionResponse.Default;
            }
            return ExceptionResponse.Repeat;
        }
    }
}
