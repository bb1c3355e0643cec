/*
 * Attaches collected group policy content changes (GpChange items held in a container's Details,
 * Policy, Security and Links lists) to the Active Directory change records they belong to. A
 * static table picks a matching routine by attribute name. Match hands items to changes by
 * removing them from a cloned container. Items still unclaimed at the end are wrapped in new
 * changes flagged PolicySynchronized, built by the GroupPolicyChangeCreator.
 */
using Ellavan.ADA.Common;
using Ellavan.ADA.AuditDataModel;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.ADA.GroupPolicy
{
	internal class GroupPolicyTemplateMatcher
	{
		/// <summary>
		/// Keys are compared case-insensitively. gPCFileSysPath claims Details,
		/// gPCFunctionalityVersion claims one link and gPCMachineExtensionNames claims Security.
		/// </summary>
		private static readonly Dictionary<string, Action<GroupPolicyObjectChange, GroupPolicyChangeContainer>> attributeHandlers;

		private GroupPolicyChangeCreator changeCreator;

		public GroupPolicyTemplateMatcher(string domainController)
		{
			this.changeCreator = new GroupPolicyChangeCreator(domainController);
		}

		static GroupPolicyTemplateMatcher()
		{
			GroupPolicyTemplateMatcher.attributeHandlers = new Dictionary<string, Action<GroupPolicyObjectChange, GroupPolicyChangeContainer>>(StringComparer.OrdinalIgnoreCase);
			GroupPolicyTemplateMatcher.RegisterHandlers();
		}

		private static void RegisterHandlers()
		{
			GroupPolicyTemplateMatcher.attributeHandlers.Add("gPCFileSysPath", new Action<GroupPolicyObjectChange, GroupPolicyChangeContainer>(GroupPolicyTemplateMatcher.MatchDetails));
			GroupPolicyTemplateMatcher.attributeHandlers.Add("gPCFunctionalityVersion", new Action<GroupPolicyObjectChange, GroupPolicyChangeContainer>(GroupPolicyTemplateMatcher.MatchLink));
			GroupPolicyTemplateMatcher.attributeHandlers.Add("gPCMachineExtensionNames", new Action<GroupPolicyObjectChange, GroupPolicyChangeContainer>(GroupPolicyTemplateMatcher.MatchSecurity));
		}

		/// <summary>
		/// Changes already flagged PolicySynchronized are dropped from the result, and every other
		/// change is returned whether or not it received items. If changes is empty, nothing is
		/// synthesized and the container's items go nowhere.
		/// </summary>
		public IEnumerable<GroupPolicyObjectChange> Match(Guid policyGuid, IEnumerable<GroupPolicyObjectChange> changes, GroupPolicyChangeContainer container, GroupPolicyTemplate template)
		{
			List<GroupPolicyObjectChange> result = new List<GroupPolicyObjectChange>();
			GroupPolicyChangeContainer remaining = container.Clone();
			bool policyMatched = false;
			foreach (GroupPolicyObjectChange change in changes)
            {
				if (!change.PolicySynchronized)
                {
					if (change.ChangeType == ChangeType.Modified)
                    {
						Action<GroupPolicyObjectChange, GroupPolicyChangeContainer> invokeAction = null;
						if (GroupPolicyTemplateMatcher.attributeHandlers.TryGetValue(change.ActiveDirectoryChange.AttributeName, out invokeAction))
						{
							invokeAction(change, remaining);
						}
						else if (change.ActiveDirectoryChange.AttributeName.EqualsCaseInsensitive("versionNumber") && change.VersionNumber.Equals(template.VersionNumber))
						{
							GroupPolicyTemplateMatcher.AddPolicyChanges(change, container);
							// This flag clears the leftover Policy list later, so a matched
							// versionNumber change is not also reported as a synthesized
							// versionNumber change.
							policyMatched = true;
						}
					}
					else if (change.ChangeType == ChangeType.Created)
                    {
						// The first Created or Deleted change takes all remaining Details, Policy
						// and Security items, and a later one finds those lists empty. Links are
						// not moved here.
						GroupPolicyTemplateMatcher.MatchCreated(change, remaining);
                    }
					else if (change.ChangeType == ChangeType.Deleted)
					{
						GroupPolicyTemplateMatcher.MatchDeleted(change, remaining);
					}
					result.Add(change);
                }
            }
			if (changes.Count() > 0)
			{
				if (policyMatched)
				{
					remaining.Policy.Clear();
				}
				// Leftover Links items are not synthesized, so links that no change claimed are
				// absent from the result.
				result.AddRange(GroupPolicyTemplateMatcher.CreateSynchronizedChanges(policyGuid, remaining, this.changeCreator));
			}
			return result;
		}

		private static void MatchCreated(GroupPolicyObjectChange change, GroupPolicyChangeContainer container)
		{
			GroupPolicyTemplateMatcher.MoveChanges(change, container.Details);
			GroupPolicyTemplateMatcher.MoveChanges(change, container.Policy);
			GroupPolicyTemplateMatcher.MoveChanges(change, container.Security);
		}

		private static void MatchDeleted(GroupPolicyObjectChange change, GroupPolicyChangeContainer container)
		{
			GroupPolicyTemplateMatcher.MatchCreated(change, container);
		}

		private static void AddPolicyChanges(GroupPolicyObjectChange change, GroupPolicyChangeContainer container)
		{
			GpChange item = default(GpChange);
			foreach (GpChange gpChange in container.Policy)
            {
				item = gpChange;
				change.Items.Add(item);
			}
		}

		private static void MatchSecurity(GroupPolicyObjectChange change, GroupPolicyChangeContainer container)
		{
			GroupPolicyTemplateMatcher.MoveChanges(change, container.Security);
		}

		private static void MatchDetails(GroupPolicyObjectChange change, GroupPolicyChangeContainer container)
		{
			GroupPolicyTemplateMatcher.MoveChanges(change, container.Details);
		}

		private static IEnumerable<GroupPolicyObjectChange> CreateSynchronizedChanges(Guid policyId, GroupPolicyChangeContainer container, GroupPolicyChangeCreator creator)
		{
			List<GroupPolicyObjectChange> result = new List<GroupPolicyObjectChange>();
			// Synthesized changes are added in the order Policy (versionNumber), Security
			// (gPCMachineExtensionNames), Details (gPCFileSysPath), and only for lists that still
			// hold items.
			if (container.Policy.Count > 0)
			{
				result.Add(GroupPolicyTemplateMatcher.CreateSynchronizedChange(policyId, "versionNumber", container.Policy, creator));
			}
			if (container.Security.Count > 0)
			{
				result.Add(GroupPolicyTemplateMatcher.CreateSynchronizedChange(policyId, "gPCMachineExtensionNames", container.Security, creator));
			}
			if (container.Details.Count > 0)
			{
				result.Add(GroupPolicyTemplateMatcher.CreateSynchronizedChange(policyId, "gPCFileSysPath", container.Details, creator));
			}
			return result;
		}

		private static void MoveChanges(GroupPolicyObjectChange change, IList<GpChange> changes)
		{
			GpChange item = default(GpChange);
			foreach (GpChange gpChange in changes)
            {
				item = gpChange;
				change.Items.Add(item);
			}
			// Clearing after copying makes each item go to one change only, so later handlers and
			// CreateSynchronizedChanges do not see it again.
			changes.Clear();
		}

		private static void MatchLink(GroupPolicyObjectChange change, GroupPolicyChangeContainer container)
		{
			// Scans from the end so RemoveAt does not shift the indexes still to be visited. Only
			// the last link whose Name matches the object name, ignoring case, is moved.
			for (int i = container.Links.Count - 1; i >= 0; i--)
            {
				GpChange gpChange = container.Links[i];
				if (change.ActiveDirectoryChange.ObjectName.EqualsCaseInsensitive(gpChange.Name))
                {
					container.Links.RemoveAt(i);
					change.Items.Add(gpChange);
					return;
                }
            }
		}

		private static GroupPolicyObjectChange CreateSynchronizedChange(Guid policyId, string attributeName, IEnumerable<GpChange> changeItems, GroupPolicyChangeCreator creator)
		{
			GpChange item = default(GpChange);
			// The new change is built as a Modified change of attribute attributeName, with "gPC"
			// passed as it stands.
			GroupPolicyObjectChange result = creator.Create(policyId, "gPC", attributeName, ChangeType.Modified);
			// The flag makes a later Match call skip this change, so it is never matched twice.
			result.PolicySynchronized = true;
			foreach (GpChange gpChange in changeItems)
			{
				item = gpChange;
				result.Items.Add(item);
			}
			return result;
		}
	}
}
