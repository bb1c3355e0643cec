using System;

namespace Ellavan.ADA.Common.Logging
{
	/// <summary>
	/// Power-of-two values, so providers can be combined with bitwise OR.
	/// </summary>
	[Flags]
	public enum ChangeProviderType
	{
		Common = 1,
		ActiveDirectory = 2,
		GroupPolicy = 4,
		ExchangeServers = 8
	}
}
