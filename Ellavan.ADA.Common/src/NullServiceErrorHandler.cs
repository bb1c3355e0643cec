/*
 * Implements the service record error handler by ignoring every error, whether single or batched,
 * so nothing is logged.
 */
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.ADA.Common.Logging;

internal sealed class NullServiceErrorHandler : IErrorHandler<ServiceRecord>
{
    public void LogError(ServiceRecord error)
    {

    }

    public void LogErrors(System.Collections.Generic.IEnumerable<ServiceRecord> errors)
    {

    }
}
