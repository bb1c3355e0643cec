/*
 * Removes every subject whose initiator is in the omit container loaded for the monitoring plan,
 * then drops any change left with no subjects.
 */
using System.Collections.Generic;
using Ellavan.ADA.AuditDataModel;
using Ellavan.ADA.Common.ChangeProcessors;
using Ellavan.ADA.Common.EllavanLists;

namespace Ellavan.ADA.GroupPolicy.ChangeProcessors
{
	internal class GroupPolicyUserNamesProcessor : IChangesProcessor
	{
		private readonly IOmitContainer containersOmitter;

		public GroupPolicyUserNamesProcessor(string monitoringPlanId)
		{
			containersOmitter = new ListContainersLoader(monitoringPlanId, null).OmitGroupPolicyUserContainer();
		}

		public void ProcessChanges(IList<IChange> changes) { ProcessEllavanLists(changes); }

		private void ProcessEllavanLists(IList<IChange> changes)
		{
			// Both loops run backwards so RemoveAt never makes the next item be skipped.
			for (int i = changes.Count - 1; i >= 0; i--)
			{
				for(int subjectsIndex = changes[i].Subjects.Count - 1; subjectsIndex >= 0; subjectsIndex--)
				{
					if (containersOmitter.Contains(changes[i].Subjects[subjectsIndex].Initiator))
					{
						changes[i].Subjects.RemoveAt(subjectsIndex);
					}
				}
				// A change that started with no subjects is removed here too.
				if (changes[i].Subjects.Count == 0)
				{
					changes.RemoveAt(i);
				}
			}
		}
	}
}
