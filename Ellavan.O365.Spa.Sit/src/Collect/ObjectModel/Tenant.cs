/*
 * Tenant-wide sharing settings built on SitObject, with the id taken from the identity by GetId.
 * Each of the two allow lists comes in two forms, a string field and a SharingAce collection, and
 * the class does not keep each pair in step. The domain lists, restriction mode, claim flags and
 * guest flag are plain settable values.
 */
using System.Collections.Generic;

namespace Ellavan.O365.Spa.Sit.Collect.ObjectModel
{
    public class Tenant : SitObject
    {
        /// <summary>
        /// Both ACE collections are created per instance and have no setter, so callers add entries
        /// in place and every reader sees the same object.
        /// </summary>
        private readonly ICollection<SharingAce> guestSharingGroupList = new System.Collections.ObjectModel.Collection<SharingAce>();
        private readonly ICollection<SharingAce> whoCanShareList = new System.Collections.ObjectModel.Collection<SharingAce>();

        private SharingCapability odbSharingCapability;
        private SharingCapability sharingCapability;
        /// <summary>
        /// Plain string set separately from GuestSharingGroupList; setting one does not change the
        /// other.
        /// </summary>
        private string guestSharingGroupAllowListInTenant;
        private string whoCanShareAllowListInTenant;
        /// <summary>
        /// Booleans default to false until set.
        /// </summary>
        private bool showAllUsersClaim;
        private bool showEveryoneClaim;
        private List<string> sharingAllowedDomainList; // stores the list of allowed sharing domains. 
        private List<string> sharingBlockedDomainList; // stores the list of blocked sharing domains. 
        private SharingDomainRestrictionModes sharingDomainRestrictionMode; // stores the respective sharing domain restriction mode. 

        private bool allowGuestsToAccessO365GroupContent;

        /// <summary>
        /// Identity must be non-null because the base constructor runs GetId on it; for "a:b" Id
        /// becomes "b".
        /// </summary>
        public Tenant(string identity)
            : base(identity)
        {
        }

        /// <summary>
        /// Held apart from SharingCapability, so the two may differ.
        /// </summary>
        public SharingCapability ODBSharingCapability
        {
            get { return odbSharingCapability; }
            set { odbSharingCapability = value; }
        }

        public SharingCapability SharingCapability
        {
            get { return sharingCapability; }
            set { sharingCapability = value; }
        }

        public string GuestSharingGroupAllowListInTenant
        {
            get { return guestSharingGroupAllowListInTenant; }
            set { guestSharingGroupAllowListInTenant = value; }
        }

        public string WhoCanShareAllowListInTenant
        {
            get { return whoCanShareAllowListInTenant; }
            set { whoCanShareAllowListInTenant = value; }
        }

        public ICollection<SharingAce> GuestSharingGroupList
        {
            get { return guestSharingGroupList; }
        }

        public ICollection<SharingAce> WhoCanShareList
        {
            get { return whoCanShareList; }
        }

        public bool ShowAllUsersClaim
        {
            get { return showAllUsersClaim; }
            set { showAllUsersClaim = value; }
        }

        public bool ShowEveryoneClaim
        {
            get { return showEveryoneClaim; }
            set { showEveryoneClaim = value; }
        }

        /// <summary>
        /// Null until assigned; holds whatever list reference is set, not a copy.
        /// </summary>
        public List<string> SharingAllowedDomainList
        {
            get => sharingAllowedDomainList;
            set => sharingAllowedDomainList = value;
        }

        public List<string> SharingBlockedDomainList
        {
            get => sharingBlockedDomainList;
            set => sharingBlockedDomainList = value;
        }

        public SharingDomainRestrictionModes SharingDomainRestrictionMode
        {
            get => sharingDomainRestrictionMode;
            set => sharingDomainRestrictionMode = value;
        }

        public bool AllowGuestsToAccessO365GroupContent
        {
            get => allowGuestsToAccessO365GroupContent;
            set => allowGuestsToAccessO365GroupContent = value;
        }
    }
}
