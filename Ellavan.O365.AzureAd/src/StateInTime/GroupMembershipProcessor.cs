/*
 * Feeds Azure AD objects to a root provider, passing each group only once by ObjectId and ignoring
 * other objects; GetRootGroups then reports the roots found.
 */
using System;
using System.Collections.Generic;

using Ellavan.O365.AzureAd.Snapshot;

namespace Ellavan.O365.AzureAd.StateInTime
{
	class GroupMembershipProcessor: IAzureAdObjectProcessor
	{
		private readonly GroupTreeRootProvider rootProvider;
		private readonly HashSet<Guid> processedGroups = new HashSet<Guid>();

		public GroupMembershipProcessor()
		{
			rootProvider = new GroupTreeRootProvider();
		}

		public void Process(AzureAdObject azureAdObject)
		{
			Group group = azureAdObject as Group;
			if (group != null)
			{
				// HashSet.Add returns false for an ObjectId already seen, so repeated groups skip
				// the provider.
				if (processedGroups.Add(azureAdObject.ObjectId))
				{
					rootProvider.Process(group);
				}
			}
		}

		public IEnumerable<Guid> GetRootGroups()
		{
			return rootProvider.GetRoots();
		}
	}
}
