/*
 * Drops placeholder users that have no principal name, no display name and no creation time.
 */
using System.Collections.Generic;
using System.Linq;
using Ellavan.Auditing.Services;
using Ellavan.Common;
using Ellavan.Common.Services.Time;

namespace Ellavan.O365.AzureAd.Snapshot
{
	/// <summary>
	/// Filter removes users with empty UPN and display name
	/// </summary>
	internal class EmptyUserFilter : IFilter<User>
	{
		public bool Filter(User user)
		{
			bool result = false;
			// True means remove. Both names must be empty, and then the creation time must equal
			// the minimum UTC value, so a user with either name set is kept.
			result = string.IsNullOrEmpty(user.UserPrincipalName) && string.IsNullOrEmpty(user.DisplayName);
			if (result)
			{
				result = (user.CreatedDateTime == DateTimeFunctions.MinValueUtc);
			}
			return result;
		}

		public IEnumerable<User> Filter(IEnumerable<User> input)
		{
			return input.Where(x => !Filter(x));
		}
		public void Dispose()
		{
		}

	}
}
