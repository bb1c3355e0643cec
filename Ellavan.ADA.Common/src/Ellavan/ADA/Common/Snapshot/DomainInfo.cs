/*
 * Mutable holder for the identity data of one domain, filled in through plain setters with no
 * validation.
 */
using System.Collections.Generic;
using System.Security.Principal;

namespace Ellavan.ADA.Common.Snapshot
{
    public class DomainInfo
    {
        private SecurityIdentifier sid;
        private bool isForestRootDomain;
        private string distinguishedName;
        private string fullyQualifiedDomainName;
        private string netBiosName;
        /// <summary>
        /// Starts as an empty list, so readers get a non-null list unless a caller assigns null
        /// through the setter.
        /// </summary>
        private List<string> upnSuffixes = new List<string>();

        public DomainInfo()
        {
        }

        public SecurityIdentifier Sid
        {
            get { return sid; }
            set { sid = value; }
        }

        public bool IsForestRootDomain
        {
            get { return isForestRootDomain; }
            set { isForestRootDomain = value; }
        }

        public string DistinguishedName
        {
            get { return distinguishedName; }
            set { distinguishedName = value; }
        }

        public string FullyQualifiedDomainName
        {
            get { return fullyQualifiedDomainName; }
            set { fullyQualifiedDomainName = value; }
        }

        public string NetBiosName
        {
            get { return netBiosName; }
            set { netBiosName = value; }
        }

        public List<string> UpnSuffixes
        {
            get { return upnSuffixes; }
            set { upnSuffixes = value; }
        }
    }
}
