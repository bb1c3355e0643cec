/*
 * Byte-sized processing states; InProgress is zero, so it is the default value.
 */
namespace Ellavan.O365.Spa.Sit.Collect.PrincipalProcessor {
	internal enum ProcessState : byte {
		InProgress,
		Saved,
		Error
	}
}
