/*
 * Lifecycle states of one item's collect; Unknown is zero, so it is the default value.
 */
namespace Ellavan.O365.Spa.Sit.Collect.Manager {
	internal enum ItemCollectStatus {
		Unknown,
		InProcess,
		Successful,
		Failed
	}
}
