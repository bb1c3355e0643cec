/*
 * Generic contract whose Calculate returns a metric value of type T.
 */
namespace Ellavan.Spa.Sit.MetricCalculator
{
    interface IMetricCalculator<T>
    {
        T Calculate();
    }
}
