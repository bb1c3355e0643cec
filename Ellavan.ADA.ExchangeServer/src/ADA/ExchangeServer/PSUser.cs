/*
 * Holds one Exchange user as a data-contract object. Each property marked DataMember is a plain
 * get/set pair over a private field, so callers fill it through property setters, and serializers
 * round-trip exactly those members. SecurityIdentifier is the only property with logic: it is
 * built lazily from the Sid string and is not a data member. ToShortString gives a compact
 * one-line summary of the identifying values. PSSecurityPrincipalConverter.Convert copies these
 * properties into a PSSecurityPrincipal.
 */
using System;
using System.Management.Automation;
using System.Runtime.Serialization;
using System.Security.Principal;
using Ellavan.Common.Powershell.Extensions;

namespace Ellavan.ADA.ExchangeServer
{
    [DataContract]
    public class PSUser : PSExchangeObject
    {
        private string name;
        private string displayName;
        private string distinguishedName;
        private string samAccountName;
        private string userPrincipalName;
        private string objectCategory;
        private string id;
        private Guid exchangeObjectId;
        private Guid externalDirectoryObjectId;
        private string organizationId;
        private string originatingServer;
        private string recipientType;
        private string recipientTypeDetails;
        private bool isDirSynced;
        private string sid;
        /// <summary>
        /// Cache behind the SecurityIdentifier getter. It carries no DataMember, so it is not part
        /// of the contract and is rebuilt from Sid when first read.
        /// </summary>
        private SecurityIdentifier securityIdentifier;

        [DataMember]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [DataMember]
        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }

        [DataMember]
        public string DistinguishedName
        {
            get { return distinguishedName; }
            set { distinguishedName = value; }
        }

        [DataMember]
        public string SamAccountName
        {
            get { return samAccountName; }
            set { samAccountName = value; }
        }

        [DataMember]
        public string UserPrincipalName
        {
            get { return userPrincipalName; }
            set { userPrincipalName = value; }
        }

        [DataMember]
        public string ObjectCategory
        {
            get { return objectCategory; }
            set { objectCategory = value; }
        }

        [DataMember]
        public string Id
        {
            get { return id; }
            set { id = value; }
        }

        [DataMember]
        public Guid ExchangeObjectId
        {
            get { return exchangeObjectId; }
            set { exchangeObjectId = value; }
        }

        [DataMember]
        public Guid ExternalDirectoryObjectId
        {
            get { return externalDirectoryObjectId; }
            set { externalDirectoryObjectId = value; }
        }

        [DataMember]
        public string OrganizationId
        {
            get { return organizationId; }
            set { organizationId = value; }
        }

        [DataMember]
        public string OriginatingServer
        {
            get { return originatingServer; }
            set { originatingServer = value; }
        }

        [DataMember]
        public string RecipientType
        {
            get { return recipientType; }
            set { recipientType = value; }
        }

        [DataMember]
        public string RecipientTypeDetails
        {
            get { return recipientTypeDetails; }
            set { recipientTypeDetails = value; }
        }

        [DataMember]
        public bool IsDirSynced
        {
            get { return isDirSynced; }
            set { isDirSynced = value; }
        }

        [DataMember]
        public string Sid
        {
            get { return sid; }
            set { sid = value; }
        }

        public SecurityIdentifier SecurityIdentifier
        {
            get
            {
                // The SecurityIdentifier is built only once: after the first successful read, the
                // cached object is returned even if Sid changes later. While Sid is null or empty,
                // nothing is cached and null is returned, so a later read tries again. A Sid
                // string that is not valid SID text makes the SecurityIdentifier constructor throw
                // from this getter.
                if (securityIdentifier == null && !String.IsNullOrEmpty(Sid))
                {
                    securityIdentifier = new SecurityIdentifier(Sid);
                }

                return securityIdentifier;
            }
        }

        public string ToShortString()
        {
            // Joins two format calls into one line. For example, Name Bob with a Sid of
            // S-1-5-21-1-2-3-500 gives Name = "Bob"; ExchangeObjectId = <guid>;
            // ExternalDirectoryObjectId = <guid>; Sid = S-1-5-21-1-2-3-500. A null Name or Sid
            // prints as empty text rather than failing.
            return string.Format("Name = \"{0}\"; " + "ExchangeObjectId = {1}; ", Name, ExchangeObjectId) +
                   string.Format("ExternalDirectoryObjectId = {0}; Sid = {1}", ExternalDirectoryObjectId, Sid);
        }

    }
}
