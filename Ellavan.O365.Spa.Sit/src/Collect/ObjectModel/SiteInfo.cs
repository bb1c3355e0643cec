/*
 * Internal holder for many of the same kinds of settings as Site, but it keeps sharing capability
 * as a long, deny-add-and-customize as an int and lock state as a string rather than as enums. It
 * has no identity or base class; its only naming values are Url and Title. It also carries storage
 * usage, which Site does not.
 */
using System.Collections.Generic;

namespace Ellavan.O365.Spa.Sit.Collect.ObjectModel
{
    internal class SiteInfo
    {
        private string url;
        private string title;
        /// <summary>
        /// Kept as a long; this class does no mapping to the SharingCapability enum that Site uses.
        /// </summary>
        private long sharingCapability;
        private int denyAddAndCustomizePages;
        /// <summary>
        /// Free text; nothing here checks it against the LockStatus values that Site uses.
        /// </summary>
        private string lockState;
        private SiteType siteType;
        /// <summary>
        /// No Site property has this name.
        /// </summary>
        private long storageUsage;
        private List<string> sharingAllowedDomainList; // stores the list of allowed sharing domains. 
        private List<string> sharingBlockedDomainList; // stores the list of blocked sharing domains. 

        private SharingDomainRestrictionModes sharingDomainRestrictionMode; // stores the respective sharing domain restriction mode. 

        private string teamName;
        private string teamId;
        /// <summary>
        /// Named TeamDefaultChannel here but DefaultChannel on Site.
        /// </summary>
        private bool teamDefaultChannel;

        public string Url
        {
            get { return url; }
            set { url = value; }
        }

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        public long SharingCapability
        {
            get { return sharingCapability; }
            set { sharingCapability = value; }
        }

        public int DenyAddAndCustomizePages
        {
            get { return denyAddAndCustomizePages; }
            set { denyAddAndCustomizePages = value; }
        }

        public string LockState
        {
            get { return lockState; }
            set { lockState = value; }
        }

        public SiteType SiteType
        {
            get { return siteType; }
            set { siteType = value; }
        }

        public long StorageUsage
        {
            get { return storageUsage; }
            set { storageUsage = value; }
        }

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

        public bool TeamDefaultChannel
        {
            get => teamDefaultChannel;
            set => teamDefaultChannel = value;
        }
    }
}
