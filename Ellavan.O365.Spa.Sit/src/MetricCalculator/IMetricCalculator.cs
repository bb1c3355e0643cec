/*
 * Generic contract: Calculate returns one metric value of type T.
 */
namespace Ellavan.O365.Spa.Sit.MetricCalculator {
	internal interface IMetricCalculator<T> {
		T Calculate();
	}
}
