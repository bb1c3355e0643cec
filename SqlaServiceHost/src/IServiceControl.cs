/*
 * Defines start and timed stop for a hosted service, plus access to its status calculator and
 * cancellation source.
 */
using Ellavan.Common.Sit.Cancellation;
using Ellavan.Common.Sit.Status.Calculator;

internal interface IServiceControl
{
    void Start();

    void Stop(System.TimeSpan timeSpan);
}

internal interface IStatusSource : IServiceControl
{
    IStatusCalculator GetStatusCalculator();

    ICancellationTokenSource GetCancellationTokenSource();
}
