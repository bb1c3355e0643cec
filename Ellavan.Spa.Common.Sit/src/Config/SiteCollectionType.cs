/*
 * Flags for site collection kinds; All sets every bit, so it contains each named flag.
 */
using System;

namespace Ellavan.Spa.Common.Sit.Config
{
	[Flags]
	public enum SiteCollectionType : byte
	{
		None = 0,
		Default = 1,
		Personal = 2,
		Admin = 4,
		All = 0xFF
	}
}
