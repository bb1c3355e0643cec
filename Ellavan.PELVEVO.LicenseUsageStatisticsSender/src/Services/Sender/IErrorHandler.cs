/*
 * Contract for reporting the outcome of a send attempt.
 */
using System;

namespace Ellavan.PELVEVO.LicenseUsageStatisticsSender.Services.Sender
{
    internal interface IErrorHandler
    {
        void WriteSuccess();
        void WriteError(Exception exception);
    }
}
