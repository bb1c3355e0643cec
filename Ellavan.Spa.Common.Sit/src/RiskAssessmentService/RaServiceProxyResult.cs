/*
 * Lists proxy call outcomes with fixed values: 0 for success, 1 to 3 for failure causes, and 4 for
 * cancellation.
 */
namespace Ellavan.Spa.Common.Sit.RiskAssessmentService
{
    internal enum RaServiceProxyResult
    {
        Successful = 0,

        FailedDueToError = 1,

        FailedDueToUnreachable = 2,

        FailedDueToBusy = 3,

        Cancelled = 4
    }
}
