/*
 * Holds the parts of one group policy: three named items for details, links and security, and a
 * list for all other policy items. The three slots start as null until they are set. The list is
 * created in the constructor and its property has no setter, so it is filled but never replaced.
 */
using System.Collections.Generic;

namespace Ellavan.ADA.GroupPolicy
{
    public class GroupPolicyItemContainer
    {     
        #region Constructors

        public GroupPolicyItemContainer()
        {
            this.otherPolicy = new List<GroupPolicyItem>();
        }
        #endregion
        
        #region Properties

        public GroupPolicyItem GeneralDetails
        {
            get { return this.generalDetails; }
            set { this.generalDetails = value; }
        }

        public GroupPolicyItem GeneralLinks
        {
            get { return this.generalLinks; }
            set { this.generalLinks = value; }
        }

        public GroupPolicyItem GeneralSecurity
        {
            get { return this.generalSecurity; }
            set { this.generalSecurity = value; }
        }

        public List<GroupPolicyItem> OtherPolicy
        {
            get { return this.otherPolicy; }
        }

        #endregion
        
        #region Private fields

        private List<GroupPolicyItem> otherPolicy;
        private GroupPolicyItem generalDetails;
        private GroupPolicyItem generalLinks;
        private GroupPolicyItem generalSecurity;

        #endregion
    }
}
