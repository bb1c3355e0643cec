/*
 * Lists proxy states with explicit values, from Idle at 0 to Stopped at 7.
 */
namespace Ellavan.Spa.Common.Sit.RiskAssessmentService
{
    internal enum RaServiceProxyState
    {
        Idle = 0,

        Uploading = 1,

        Retrying = 2,

        Busy = 3,

        Error = 4,

        Unreachable = 5,

        Cancelling = 6,

        Stopped = 7
    }
}
