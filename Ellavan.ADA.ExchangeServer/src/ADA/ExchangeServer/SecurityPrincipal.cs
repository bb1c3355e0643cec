/*
 * Defines PSSecurityPrincipal, a data-contract record of one Exchange principal, and three ways to
 * produce it. PSSecurityPrincipalConverter maps an already-built PSRecipient or PSUser onto it.
 * PSSecurityPrincipalParser reads it straight from a PowerShell PSObject. None of the three sets
 * the cached SecurityIdentifier; it is derived from Sid on first read, with the same lazy rule
 * PSUser uses.
 */
using Ellavan.Common.Powershell.Extensions;
using System;
using System.Management.Automation;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Security.Principal;


namespace Ellavan.ADA.ExchangeServer
{
    [DataContract]
    public class PSSecurityPrincipal : PSExchangeObject
    {
        /// <summary>
        /// The string fields start as empty strings, so a principal created with new and only
        /// partly filled reports "" rather than null. An object initializer that assigns a null
        /// source value still overwrites this default with null.
        /// </summary>
        private string sid = string.Empty;
        private string displayName = string.Empty;
        private string type = string.Empty;
        private string userFriendlyName = string.Empty;
        private string name = string.Empty;
        private string distinguishedName = string.Empty;
        private string objectCategory = string.Empty;
        private string organizationId = string.Empty;
        private string originatingServer = string.Empty;
        private string recipientTypeDetails = string.Empty;
        private string userPrincipalName = string.Empty;
        private Guid exchangeObjectId;
        private Guid externalDirectoryObjectId;
        private bool isDirSynced;
        private SecurityIdentifier securityIdentifier;

        public PSSecurityPrincipal()
        {
        }

        [DataMember]
        public Guid ExchangeObjectId
        {
            get { return exchangeObjectId; }
            set { exchangeObjectId = value; }
        }

        [DataMember]
        public string Sid
        {
            get { return sid; }
            set { sid = value; }
        }

        [DataMember]
        public string DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }

        [DataMember]
        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        [DataMember]
        public string UserFriendlyName
        {
            get { return userFriendlyName; }
            set { userFriendlyName = value; }
        }

        [DataMember]
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        [DataMember]
        public string DistinguishedName
        {
            get { return distinguishedName; }
            set { distinguishedName = value; }
        }

        [DataMember]
        public string ObjectCategory
        {
            get { return objectCategory; }
            set { objectCategory = value; }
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
        public string RecipientTypeDetails
        {
            get { return recipientTypeDetails; }
            set { recipientTypeDetails = value; }
        }

        [DataMember]
        public string UserPrincipalName
        {
            get { return userPrincipalName; }
            set { userPrincipalName = value; }
        }

        [DataMember]
        public Guid ExternalDirectoryObjectId
        {
            get { return externalDirectoryObjectId; }
            set { externalDirectoryObjectId = value; }
        }

        [DataMember]
        public bool IsDirSynced
        {
            get { return isDirSynced; }
            set { isDirSynced = value; }
        }

        public SecurityIdentifier SecurityIdentifier
        {
            get
            {
                // This follows the same lazy rule as PSUser. The object is cached once built, null
                // is returned while Sid is empty, and an invalid Sid makes the constructor throw
                // here.
                if (securityIdentifier == null && !String.IsNullOrEmpty(Sid))
                {
                    securityIdentifier = new SecurityIdentifier(Sid);
                }

                return securityIdentifier;
            }
        }
    }

    public class PSSecurityPrincipalConverter
    {
        public static PSSecurityPrincipal Convert(PSRecipient recipient)
        {
            // PrimarySmtpAddress is copied into UserPrincipalName, and RecipientType becomes Type.
            // ObjectCategory, OrganizationId and OriginatingServer keep their empty-string
            // defaults, and ExternalDirectoryObjectId keeps the default Guid, because nothing is
            // assigned to them.
            var securityPrincipal = new PSSecurityPrincipal
            {
                Identity = recipient.Identity,
                DisplayName = recipient.DisplayName,
                DistinguishedName = recipient.DistinguishedName,
                ExchangeObjectId = recipient.ExchangeObjectId,
                Name = recipient.Name,
                RecipientTypeDetails = recipient.RecipientTypeDetails,
                Sid = recipient.Sid,
                Type = recipient.RecipientType,
                UserFriendlyName = string.Empty,
                UserPrincipalName = recipient.PrimarySmtpAddress,
                IsDirSynced = recipient.IsDirSynced
            };

            return securityPrincipal;
        }

        public static PSSecurityPrincipal Convert(PSUser user)
        {
            // Fills every PSSecurityPrincipal property from the user. RecipientType maps to Type,
            // and UserFriendlyName is set empty because PSUser has no such value. The user's
            // cached SecurityIdentifier is not carried over; the new object rebuilds it from Sid
            // when read.
            var securityPrincipal = new PSSecurityPrincipal
            {
                Identity = user.Identity,
                Name = user.Name,
                DisplayName = user.DisplayName,
                DistinguishedName = user.DistinguishedName,
                UserPrincipalName = user.UserPrincipalName,
                ObjectCategory = user.ObjectCategory,
                ExchangeObjectId = user.ExchangeObjectId,
                ExternalDirectoryObjectId = user.ExternalDirectoryObjectId,
                OrganizationId = user.OrganizationId,
                OriginatingServer = user.OriginatingServer,
                Type = user.RecipientType,
                RecipientTypeDetails = user.RecipientTypeDetails,
                Sid = user.Sid,
                UserFriendlyName = string.Empty,
                IsDirSynced = user.IsDirSynced
            };

            return securityPrincipal;
        }

    }

    public class PSSecurityPrincipalParser
    {
        public static PSSecurityPrincipal Parse(PSObject pso)
        {
            // Type is read from the RecipientType attribute. ExchangeObjectId is mandatory: a
            // missing or malformed value makes new Guid throw out of Parse. IsDirSynced is never
            // read, so it stays false for every parsed principal.
            PSSecurityPrincipal securityPrincipal = new PSSecurityPrincipal
            {
                Identity = pso.GetAttribute("Identity"),
                Sid = pso.GetAttribute("Sid"),
                DisplayName = pso.GetAttribute("DisplayName"),
                Type = pso.GetAttribute("RecipientType"),
                UserFriendlyName = pso.GetAttribute("UserFriendlyName"),
                Name = pso.GetAttribute("Name"),
                DistinguishedName = pso.GetAttribute("DistinguishedName"),
                ObjectCategory = pso.GetAttribute("ObjectCategory"),
                ExchangeObjectId = new Guid(pso.GetAttribute("ExchangeObjectId")),
                OrganizationId = pso.GetAttribute("OrganizationId"),
                OriginatingServer = pso.GetAttribute("OriginatingServer"),
                RecipientTypeDetails = pso.GetAttribute("RecipientTypeDetails")
          };

            // ExternalDirectoryObjectId is optional, unlike ExchangeObjectId. Null or empty text
            // leaves the default Guid. Any exception from reading or parsing the attribute is
            // caught and also leaves the default, so the principal is still returned.
            try
            {
                var tempIdAttrValue = pso.GetAttribute("ExternalDirectoryObjectId");
                if (!string.IsNullOrEmpty(tempIdAttrValue))
                {
                    securityPrincipal.ExternalDirectoryObjectId = new Guid(tempIdAttrValue);
                }
            }
            catch (Exception ex)
            {
                // The failure is recorded only as a trace entry. A caller sees the same default
                // Guid for a malformed value as for an absent one.
                Trace.TraceInformation("Can't parse ExternalDirectoryObjectId: " + ex.ToString());
            }

            return securityPrincipal;
        }
    }
}
