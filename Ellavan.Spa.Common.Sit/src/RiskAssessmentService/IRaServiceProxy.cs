/*
 * Declares a proxy that uploads, waits a given number of milliseconds, or cancels, each call
 * returning a RaServiceProxyResult.
 */
namespace Ellavan.Spa.Common.Sit.RiskAssessmentService
{
    internal interface IRaServiceProxy
    {
        RaServiceProxyResult Upload();

        RaServiceProxyResult Wait(int msec);

        RaServiceProxyResult Cancel();
    }
}
