/*
 * Describes a directory user as a data contract that maps Graph JSON property names onto C#
 * properties. It derives from GraphObject and implements IGraphUser. RelativePath supplies the
 * "users" path segment that the shared Graph object code works with. Most fields are kept as plain
 * strings, including times and flags, so no parsing or validation happens on load.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Ellavan.Common.AzureApi.Common;

namespace Ellavan.Common.AzureApi.GraphApi.Models
{
    [DataContract]
    public class User : GraphObject, IGraphUser
    {
        /// <summary>
        /// The C# name differs from the wire name; serialization uses "userPrincipalName", so
        /// renaming the property is safe but changing Name is not.
        /// </summary>
        [DataMember(Name = "userPrincipalName")]
        public string Upn { get; set; }

        [DataMember(Name = "displayName")]
        public string DisplayName { get; set; }

        /// <summary>
        /// Nullable so that a missing or null JSON value stays null instead of becoming false.
        /// </summary>
        [DataMember(Name = "accountEnabled")]
        public Nullable<bool> AccountEnabled { get; set; }

        [DataMember(Name = "city")]
        public string City { get; set; }

        [DataMember(Name = "companyName")]
        public string CompanyName { get; set; }

        [DataMember(Name = "country")]
        public string Country { get; set; }

        [DataMember(Name = "creationType")]
        public string CreationType { get; set; }

        [DataMember(Name = "department")]
        public string Department { get; set; }

        /// <summary>
        /// Nullable for the same reason as AccountEnabled: absent means unknown, not false.
        /// </summary>
        [DataMember(Name = "dirSyncEnabled")]
        public Nullable<bool> DirSyncEnabled { get; set; }

        [DataMember(Name = "facsimileTelephoneNumber")]
        public string FacsimileTelephoneNumber { get; set; }

        [DataMember(Name = "givenName")]
        public string GivenName { get; set; }

        [DataMember(Name = "immutableId")]
        public string ImmutableId { get; set; }

        /// <summary>
        /// Held as a string, not a bool, so any value the service sends is kept as received.
        /// </summary>
        [DataMember(Name = "isCompromised")]
        public string IsCompromised { get; set; }

        [DataMember(Name = "jobTitle")]
        public string JobTitle { get; set; }

        /// <summary>
        /// Kept as raw text; no date parsing happens here, so callers must parse it themselves.
        /// </summary>
        [DataMember(Name = "lastDirSyncTime")]
        public string LastDirSyncTime { get; set; }

        [DataMember(Name = "mail")]
        public string Mail { get; set; }

        [DataMember(Name = "mailNickname")]
        public string MailNickname { get; set; }

        [DataMember(Name = "mobile")]
        public string Mobile { get; set; }

        [DataMember(Name = "onPremisesSecurityIdentifier")]
        public string OnPremisesSecurityIdentifier { get; set; }

        [DataMember(Name = "passwordPolicies")]
        public string PasswordPolicies { get; set; }

        [DataMember(Name = "physicalDeliveryOfficeName")]
        public string PhysicalDeliveryOfficeName { get; set; }

        [DataMember(Name = "postalCode")]
        public string PostalCode { get; set; }

        [DataMember(Name = "preferredLanguage")]
        public string PreferredLanguage { get; set; }

        /// <summary>
        /// Stays null when the property is absent, so callers should check for null before
        /// enumerating.
        /// </summary>
        [DataMember(Name = "proxyAddresses")]
        public List<string> ProxyAddresses { get; set; }

        /// <summary>
        /// Raw timestamp text, like LastDirSyncTime.
        /// </summary>
        [DataMember(Name = "refreshTokensValidFromDateTime")]
        public string RefreshTokensValidFromDateTime { get; set; }

        [DataMember(Name = "sipProxyAddress")]
        public string SipProxyAddress { get; set; }

        [DataMember(Name = "state")]
        public string State { get; set; }

        [DataMember(Name = "streetAddress")]
        public string StreetAddress { get; set; }

        [DataMember(Name = "surname")]
        public string Surname { get; set; }

        [DataMember(Name = "telephoneNumber")]
        public string TelephoneNumber { get; set; }

        [DataMember(Name = "usageLocation")]
        public string UsageLocation { get; set; }
        
        [DataMember(Name = "userType")]
        public string UserType { get; set; }

        /// <summary>
        /// Has no DataMember attribute, so serializers that follow the DataContract opt-in model
        /// leave it out of reads and writes.
        /// </summary>
        public Nullable<bool> OnPremisesSyncEnabled { get; set; }

        /// <summary>
        /// The interpolated string has no holes and so is just "users".
        /// </summary>
        public override string RelativePath => $"users";
    }
}
