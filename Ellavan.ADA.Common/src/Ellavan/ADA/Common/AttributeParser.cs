/*
 * Turns a tick count held as text into a readable span of days, hours and minutes.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.ADA.Common
{
	public static class AttributeParser
	{
		private const int TICKS_TO_MINUTES_DEVIDER = -(10000000 * 60);

		public static string ParseTimeRelatedAttribute(string attributeValue)
		{
			TimeSpan timeSpan = TimeSpan.Zero;
			long longValue;
			if (long.TryParse(attributeValue, out longValue))
			{
				// The divider is minus the ticks in one minute, and Math.Abs makes the result
				// positive; integer division drops seconds. For example, -36000000000 / -600000000
				// = 60 minutes, which gives "1 hour(s)".
				timeSpan = TimeSpan.FromMinutes(Math.Abs(longValue / TICKS_TO_MINUTES_DEVIDER));
			}

			var sb = new List<string>(3);
			if (timeSpan.Days > 0)
			{
				sb.Add(string.Format("{0} day(s)", timeSpan.Days));
			}
			if (timeSpan.Hours > 0)
			{
				sb.Add(string.Format("{0} hour(s)", timeSpan.Hours));
			}
			if (timeSpan.Minutes > 0)
			{
				sb.Add(string.Format("{0} minute(s)", timeSpan.Minutes));
			}

			// Unparsable input, or input under one minute, gives an empty string.
			return string.Join(", ", sb.ToArray());
		}
	}
}
