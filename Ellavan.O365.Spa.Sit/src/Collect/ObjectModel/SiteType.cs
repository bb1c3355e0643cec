/*
 * Three site kinds; unlike ScType, this is a single value and not a flag set.
 */
namespace Ellavan.O365.Spa.Sit.Collect.ObjectModel {
	public enum SiteType {
		Default,
		Admin,
		Personal
	}
}
