/*
 * Builds GroupPolicyObjectChange records for policies and their links from files under an input
 * path. Create loads a Policy for a container and stamps a change with its directory object id and
 * policy id. CreateLinkChange reads the OU links from an old and a new link file, sorts them into
 * changed, added and removed sets, and returns their changes in that order.
 */
namespace Ellavan.ADA.GroupPolicy
{
    using System;
    using System.Collections.Generic;

    using Ellavan.ADA.Common;
    using Ellavan.ADA.AuditDataModel;
    using System.Linq;

    internal class GroupPolicyChangeCreator
    {
        private string inputFilesPath;

        public GroupPolicyChangeCreator(string inputFilesPath)
        {
            this.inputFilesPath = inputFilesPath;
        }

        private string InputFilesPath
        {
            get
            {
                return this.inputFilesPath;
            }
        }

        private void SetInputFilesPath(string inputFilesPath)
        {
            this.inputFilesPath = inputFilesPath;
        }

        internal GroupPolicyObjectChange Create(Guid containerId, string objectType, string attributeName, ChangeType changeType)
        {
            GroupPolicyObjectChange change = null;

            var policy = new Policy(this.InputFilesPath, containerId);            

            // When the policy could not be loaded cleanly, no change is built and null is
            // returned, so callers must check for null.
            if (!policy.CreatedWithError)
            {
                change = Create(objectType, attributeName, policy, changeType);
            }

            return change;
        }

        private static GroupPolicyObjectChange Create(string objectType, string attributeName, Policy policy, ChangeType changeType)
        {
            var change = CreateChange(objectType, attributeName, policy.ActiveDirectoryObjectId, changeType);
            // new Guid(string) throws FormatException if Policy_ID is not in a Guid format.
            change.PolicyId = new Guid(policy.Policy_ID);

            return change;
        }

        internal IEnumerable<GroupPolicyObjectChange> CreateLinkChange(Guid policyId, string policyName, string oldLinkStringFilePath, string newLinkStringFilePath)
        {
            List<GroupPolicyObjectChange> changes = new List<GroupPolicyObjectChange>();
            
            var olLinks = GroupPolicyLinksManager.GetOULinkedPolicies(oldLinkStringFilePath);
            var newLinks = GroupPolicyLinksManager.GetOULinkedPolicies(newLinkStringFilePath);

            var policyLinkComparer = new GroupPolicyLinkComparer();

            // Except and Intersect return distinct elements under their comparer, so a link listed
            // twice in one file yields only one change. Under GroupPolicyLinkComparer equality, a
            // new link with no matching old link counts as added, and an old link with no matching
            // new link counts as removed.
            var addedLinks = newLinks.Except(olLinks, policyLinkComparer);

            var removedLinks = olLinks.Except(newLinks, policyLinkComparer);

            // Changed holds the new links that GroupPolicyLinkStatusComparer matches to some old
            // link, using that comparer's own notion of equality rather than the one above.
            var changedLinks = newLinks.Intersect(olLinks, new GroupPolicyLinkStatusComparer());

            changes.AddRange(CreateLinkChanges(changedLinks, policyId, policyName, ChangeType.Modified));

            changes.AddRange(CreateLinkChanges(addedLinks, policyId, policyName, ChangeType.Added));

            changes.AddRange(CreateLinkChanges(removedLinks, policyId, policyName, ChangeType.Removed));

            return changes;
        }

        private static GroupPolicyObjectChange CreateChange(string objectType, string attribute, Guid objectId, ChangeType changeType)
        {
            // Each change gets a fresh random ChangeId, so repeated calls with the same inputs
            // produce distinct ids.
            var change = new GroupPolicyObjectChange
            {
                ChangeId = Guid.NewGuid(),
                ActiveDirectoryChange =
                {
                    ObjectId = objectId,
                    ObjectType = objectType,
                    AttributeName = attribute
                },
                ChangeType = changeType
            };

            return change;
        }

        private static List<GroupPolicyObjectChange> CreateLinkChanges(IEnumerable<GroupPolicyLink> changedLinks, Guid policyId, string policyName, ChangeType changeType)
        {
            var res = new List<GroupPolicyObjectChange>();

            foreach (GroupPolicyLink link in changedLinks)
            {
                // The directory object id is the outer policyId, while PolicyId is taken from the
                // link itself and the object name is the given policyName.
                var change = CreateChange(LinkObjectPathPrefixes.GposPath, ConfigDataAttributeMappings.LinkAttribute, policyId, ChangeType.Modified);
                change.PolicyId = link.PolicyId;
                change.ActiveDirectoryChange.ObjectName = policyName;
                res.Add(change);
            }

            return res;
        }
    }
}
