/*
 * Not marked Flags, yet the implicit values form bits: Read 1, Write 2, Delete 4 and Manage 8, so
 * RWD is 7 and Admin is 16.
 */
namespace Ellavan.O365.Spa.Sit.Snapshot.AIC.Model {
	internal enum RightsMask {
		Empty,
		Read,
		Write,
		RW,
		Delete,
		RD,
		WD,
		RWD,
		Manage,
		RM,
		WM,
		RWM,
		DM,
		RDM,
		WDM,
		RWDM,
		Admin
	}
}
