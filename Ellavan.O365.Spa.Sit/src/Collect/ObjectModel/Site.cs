/*
 * Site-level record built on SitObject, whose id comes from the identity through the
 * single-argument base constructor. The other members are settable values for type, root web,
 * sharing, locking, domain restrictions and team details. Administrators has no setter, so callers
 * fill that collection in place.
 */
using System.Collections.Generic;

namespace Ellavan.O365.Spa.Sit.Collect.ObjectModel
{
    public class Site : SitObject
    {
        /// <summary>
        /// Created empty with the object and never replaced, so any reference taken from
        /// Administrators stays live.
        /// </summary>
        private readonly ICollection<Principal> administrators = new System.Collections.ObjectModel.Collection<Principal>();
        /// <summary>
        /// Enum fields start at their default (zero) value until assigned.
        /// </summary>
        private SiteType siteType;
        private string rootWeb;
        private SharingCapability sharingCapability;
        private DenyAddAndCustomizePages denyAddAndCustomizePages;
        private LockStatus lockStatus;
        private bool restrictLimitedAccessPermissions;

        private List<string> sharingAllowedDomainList; // stores the list of allowed sharing domains. 
        private List<string> sharingBlockedDomainList; // stores the list of blocked sharing domains. 

        private SharingDomainRestrictionModes sharingDomainRestrictionMode; // stores the respective sharing domain restriction mode. 

        private string teamName;
        private string teamId;
        private bool defaultChannel;

        /// <summary>
        /// Passes identity to the base constructor that derives Id with GetId, so identity must be
        /// non-null.
        /// </summary>
        public Site(string identity)
            : base(identity)
        {
        }

        public SiteType SiteType
        {
            get { return siteType; }
            set { siteType = value; }
        }

        public string RootWeb
        {
            get { return rootWeb; }
            set { rootWeb = value; }
        }

        public SharingCapability SharingCapability
        {
            get { return sharingCapability; }
            set { sharingCapability = value; }
        }

        public DenyAddAndCustomizePages DenyAddAndCustomizePages
        {
            get { return denyAddAndCustomizePages; }
            set { denyAddAndCustomizePages = value; }
        }

        public LockStatus LockStatus
        {
            get { return lockStatus; }
            set { lockStatus = value; }
        }

        public bool RestrictLimitedAccessPermissions
        {
            get { return restrictLimitedAccessPermissions; }
            set { restrictLimitedAccessPermissions = value; }
        }
        
        public ICollection<Principal> Administrators
        {
            get { return administrators; }
        }

        /// <summary>
        /// Null until assigned; the setter stores the caller's list reference, so later changes to
        /// that list show through here.
        /// </summary>
        public List<string> SharingAllowedDomainList
        {
            get { return sharingAllowedDomainList; }
            set { sharingAllowedDomainList = value; }
        }

        public List<string> SharingBlockedDomainList
        {
            get { return sharingBlockedDomainList; }
            set { sharingBlockedDomainList = value; }
        }

        public SharingDomainRestrictionModes SharingDomainRestrictionMode
        {
            get { return sharingDomainRestrictionMode; }
            set { sharingDomainRestrictionMode = value; }
        }

        public string TeamName
        {
            get => teamName;
            set => teamName = value;
        }

        public string TeamId
        {
            get => teamId;
            set => teamId = value;
        }

        public bool DefaultChannel
        {
            get => defaultChannel;
            set => defaultChannel = value;
        }
    }
}
