/*
 * Declares a contract for computing the current overall status state.
 */
namespace Ellavan.Common.Sit.Status.Calculator
{
    public interface IStatusCalculator
    {
        StatusState CalculateCurrentStatus();
    }
}
