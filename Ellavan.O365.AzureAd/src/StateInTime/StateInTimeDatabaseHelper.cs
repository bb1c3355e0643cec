/*
 * Checks whether an item is already in a container's zero session by fetching that session's item
 * names and comparing them, ignoring case and any text up to the first '@'.
 */
using System;
using System.Linq;
using Ellavan.Common.StateInTimeUpload;

namespace Ellavan.O365.AzureAd.StateInTime
{
	public static class StateInTimeDatabaseHelper
	{
		public static bool ItemZeroSessionExists(DatabaseOperator dbOperator, string itemName, int productId, Guid containerId, string containerName)
		{
			// If GetSessionItems returns null, the test becomes null != null, so the result is
			// false.
			return dbOperator.GetSessionItems(dbOperator.GetZeroSessionId(containerName, productId, containerId))?.FirstOrDefault((string s) => RemoveServicePrefix(itemName).Equals(RemoveServicePrefix(s), StringComparison.OrdinalIgnoreCase)) != null;
		}

		private static string RemoveServicePrefix(string itemName)
		{
			// Only the first '@' counts, so "a@b@c" becomes "b@c", and a name without '@' is
			// returned whole.
			int atIndex = itemName.IndexOf('@');
			if (atIndex != -1)
			{
				return itemName.Substring(atIndex + 1);
			}
			return itemName;
		}
	}
}
