/*
 * Drops placeholder groups that have neither a display name nor a creation time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Auditing.Services;
using Ellavan.Common;
using Ellavan.Common.Services.Time;

namespace Ellavan.O365.AzureAd.Snapshot
{
	/// <summary>
	/// Filter removes groups with empty display name
	/// </summary>
	internal class EmptyGroupFilter : IFilter<Group>
	{
		/// <summary>
		/// Returns true to remove the group. That happens only when the display name is null or
		/// empty and CreatedDateTime equals the minimum UTC value, so a named group is always kept.
		/// </summary>
		public bool Filter(Group toFilter)
		{
			if (!String.IsNullOrEmpty(toFilter.DisplayName))
			{
				return false;
			}

			return toFilter.CreatedDateTime == DateTimeFunctions.MinValueUtc;
		}

		public IEnumerable<Group> Filter(IEnumerable<Group> input)
		{
			return input.Where(x => !Filter(x));
		}
		public void Dispose()
		{
		}
	}
}
