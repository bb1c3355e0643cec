using System;

namespace Ellavan.Spa.Common.Sit.Upload
{
    /// <summary>
    /// Lost type, written from its callers (ImportExceptionMaker, IImportExceptionMaker): a session
    /// import failure with the message ImportExceptionMaker built and the failure it wraps.
    /// </summary>
    public class SitSessionImportException : Exception
    {
        public SitSessionImportException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
