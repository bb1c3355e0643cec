/*
 * Tests whether every bit of one header condition is set in a combined value.
 */
using Ellavan.Common.Logger.ObjectModel.HeaderFormatting;

internal static class FlagHelper
{
	public static bool HasFlag(HeaderConditions data, HeaderConditions flag)
	{
		return (data & flag) == flag;
	}
}
