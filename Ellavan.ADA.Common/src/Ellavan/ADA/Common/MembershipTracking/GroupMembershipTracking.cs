/*
 * Narrows a batch of directory changes to group objects with a change detail on the members
 * property. It passes that subset to an ObjectMembershipTracking instance created for the given
 * domain, database and account. Nothing is forwarded when the input is null or empty, or when no
 * change passes the filter.
 */
using System.Collections.Generic;
using Ellavan.Auditing.Services.EllavanLogging;
using Ellavan.AuditCoreHelpers.ConfigurationDataModel;

namespace Ellavan.ADA.Common.MembershipTracking
{
    public class GroupMembershipTracking
    {
        private readonly ObjectMembershipTracking _manager;
        /// <summary>
        /// Both comparisons against these values ignore case.
        /// </summary>
        private string _onlyAllowed = ObjectType.Group;
        private string _allowedAttribute = PropertyNames.Members;

        public GroupMembershipTracking(string domainName, IDatabase database, AccountInfo accountInfo)
        {
            _manager = new ObjectMembershipTracking(domainName, database, accountInfo);
        }

        /// <summary>
        /// This method filters Active Directory changes and refreshes stored group membership.
        /// </summary>
        /// <param name="adchanges">Active Directory changes.</param>
        /// <param name="errors">List of errors.</param>
        public void RefreshMembership(ADChanges adchanges, IList<ServiceRecord> errors)
        {
            if (adchanges != null && adchanges.changes != null && adchanges.changes.Count > 0)
            {
                var groupsAdchanges = new ADChanges();

                foreach (ADChangeElem c in adchanges.changes)
                {
                    //filter GROUPS
                    if (!string.Equals(c.strObjectType, _onlyAllowed, System.StringComparison.OrdinalIgnoreCase))
                        continue;

                    //filter operation with allowed attributes
                    foreach (ADChangeDetails details in c.arrDetails)
                    {
                        // Only each detail's full property name is compared; a group change with
                        // no members detail is dropped.
                        if (!string.Equals(details.strPropName_Full, _allowedAttribute,
                            System.StringComparison.OrdinalIgnoreCase))
                            continue;

                        // The break keeps a change with several matching details from being added
                        // more than once.
                        groupsAdchanges.changes.Add(c); break;
                    }
                }

                if (groupsAdchanges != null && groupsAdchanges.changes != null &&
                    groupsAdchanges.changes.Count > 0)
                {
                    _manager.RefreshMembership(groupsAdchanges, errors);
                }
            }
        }
    }
}
