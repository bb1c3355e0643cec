/*
 * Web-level record on SiteContentObject that gathers principals, SharePoint groups, Level entries
 * and child web identities into collections created with the object.
 */
using System.Collections.Generic;

namespace Ellavan.O365.Spa.Sit.Collect.ObjectModel
{
    public class Web : SiteContentObject
    {
        private readonly ICollection<Principal> principals = new System.Collections.ObjectModel.Collection<Principal>();
        private readonly ICollection<SharePointGroup> sharePointGroups = new System.Collections.ObjectModel.Collection<SharePointGroup>();
        /// <summary>
        /// Holds identity strings of child webs rather than Web objects, so children must be looked
        /// up by identity.
        /// </summary>
        private readonly ICollection<string> childWebsIdentity = new System.Collections.ObjectModel.Collection<string>();
        private readonly ICollection<Level> levels = new System.Collections.ObjectModel.Collection<Level>();
        public Web(string identity)
            : base(identity)
        {
        }

        /// <summary>
        /// Getter-only: the collection cannot be replaced, only filled or cleared in place.
        /// </summary>
        public ICollection<Principal> Principals
        {
            get { return principals; }
        }

        public ICollection<SharePointGroup> SharePointGroups
        {
            get { return sharePointGroups; }
        }

        public ICollection<string> ChildWebsIdentity
        {
            get { return childWebsIdentity; }
        }

        public ICollection<Level> Levels
        {
            get { return levels; }
        }
    }
}
