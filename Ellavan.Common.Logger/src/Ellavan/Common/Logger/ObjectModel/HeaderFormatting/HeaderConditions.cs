using System;

namespace Ellavan.Common.Logger.ObjectModel.HeaderFormatting
{
	/// <summary>
	/// Each value is a distinct bit, so conditions combine with bitwise OR, for example Create |
	/// Open is 0x03; None (zero) means no condition is set.
	/// </summary>
	[Flags]
	public enum HeaderConditions : int
	{
		None = 0X00,
		Create = 0x01,
		Open = 0x02,
		CreateObject = 0x04,
		OpenObject = 0x08,
		HiddenProcess = 0x10,
		OnceAfterLog = 0x20,
		// Asked for by 168 (Ellavan.WSA.Host) for its timing-only listeners; no writer here adds a header for it.
		TimeOnly = 0x40
	}
}
