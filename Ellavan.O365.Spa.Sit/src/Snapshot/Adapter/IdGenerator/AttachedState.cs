/*
 * Three-way attachment state; Unknown is zero, so it is the default value.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.Adapter.IdGenerator {
	internal enum AttachedState {
		Unknown,
		Attached,
		NotAttached
	}
}
