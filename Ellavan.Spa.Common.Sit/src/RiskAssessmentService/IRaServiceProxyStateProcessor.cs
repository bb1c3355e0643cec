/*
 * Declares a state processor that exposes its state, an action yielding a signal, and a method to
 * process a signal.
 */
namespace Ellavan.Spa.Common.Sit.RiskAssessmentService
{
    using System;

    internal interface IRaServiceProxyStateProcessor<TState, TSignal>
    {
        TState State { get; }

        Func<TSignal> GetAct();

        void ProcessSignal(TSignal signal);
    }
}
