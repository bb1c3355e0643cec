/*
 * Byte-sized flag set of principal kinds, each a distinct bit; All sets all eight bits.
 */
using System;

namespace Ellavan.O365.Spa.Sit.Collect.ObjectModel {
	[Flags]
	public enum PrincipalType : byte {
		None = 0x0,
		User = 0x1,
		DistributionList = 0x2,
		SecurityGroup = 0x4,
		SharePointGroup = 0x8,
		All = 0xff
	}
}
